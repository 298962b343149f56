// Game server stand-in: the club's requests (stadium, coach building, coaches and their skills, tactical card crafting).
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace GameServer
{
	static class Club
	{
		#region Buildings

		// A building's level is the prop <key>, its upgrade's end (ms, server clock) <key>_bt, 0 when none runs.

		[ScriptRequest("upgradeStadium")]
		static object UpgradeStadium(Server s, Player p, Dictionary<string, object> args)
		{
			JToken next = s.Tuning.Get("stadiums")[(p.Long("stadium") + 1).ToString()];
			if (next != null && p.Long("level") < (long)next["unlockXPLevel"])
				return Server.Failure("level required");
			return Upgrade(p, "stadium", next);
		}

		[ScriptRequest("upgradeCoachBuilding")]
		static object UpgradeCoachBuilding(Server s, Player p, Dictionary<string, object> args)
		{
			JToken next = s.Tuning.Get("coachBuilding")[(p.Long("coachBuilding") + 1).ToString()];
			if (next != null && p.Long("stadium") < (long)next["min_stadium"])
				return Server.Failure("stadium level required");
			return Upgrade(p, "coachBuilding", next);
		}

		static object Upgrade(Player p, string key, JToken next)
		{
			if (p.Long(key + "_bt") > 0)
				return Server.Failure("already upgrading");
			if (next == null)
				return Server.Failure("maximum level reached");
			if (!p.Add("coins", -(long)next["buildCost"]))
				return Server.Failure("not enough coins");
			p[key + "_bt"] = Server.Now() + (long)next["buildTime"] * 1000;
			return Server.Success();
		}

		// Hurrying costs fury points for the minutes left; the first stadium upgrade and the coach building's
		// construction are free.
		[ScriptRequest("hurryStadiumUpgrade")]
		static object HurryStadiumUpgrade(Server s, Player p, Dictionary<string, object> args)
		{
			return Hurry(p, "stadium", p.Long("stadium") == 1);
		}

		[ScriptRequest("hurryCoachBuildingUpgrade")]
		static object HurryCoachBuildingUpgrade(Server s, Player p, Dictionary<string, object> args)
		{
			return Hurry(p, "coachBuilding", p.Long("coachBuilding") == 0);
		}

		static object Hurry(Player p, string key, bool free)
		{
			long end = p.Long(key + "_bt");
			if (end <= 0)
				return Server.Failure("not upgrading");
			long price = free ? 0 : FuryPointsPrice(end);
			if (!p.Add("fury_points", -price))
				return Server.Failure("not enough fury points");
			FinishBuilding(p, key);
			return Server.Success(new Dictionary<string, object> { { "price", price } });
		}

		[ScriptRequest("finishStadiumUpgrade")]
		static object FinishStadiumUpgrade(Server s, Player p, Dictionary<string, object> args)
		{
			return Finish(p, "stadium");
		}

		[ScriptRequest("finishCoachBuildingUpgrade")]
		static object FinishCoachBuildingUpgrade(Server s, Player p, Dictionary<string, object> args)
		{
			return Finish(p, "coachBuilding");
		}

		static object Finish(Player p, string key)
		{
			long end = p.Long(key + "_bt");
			if (end <= 0)
				return Server.Failure("not upgrading");
			if (Server.Now() < end)
				return Server.Failure("not finished");
			FinishBuilding(p, key);
			return Server.Success();
		}

		static void FinishBuilding(Player p, string key)
		{
			p[key] = p.Long(key) + 1;
			p[key + "_bt"] = 0L;
		}

		// The fury points for the whole minutes and seconds left until end, on the client's scale
		// (GameData.GetFuryPointsPrice).
		static long FuryPointsPrice(long end)
		{
			float time = Math.Max(0, (end - Server.Now()) / 1000) / 60f;
			float[] limits = { 60, 122, 247, 501, 1017, 2064, 4189, 8500, 17248, float.MaxValue };
			float[] rates = { .5f, .42f, .36f, .31f, .26f, .22f, .19f, .16f, .13f, .11f };
			if (time <= 0.5)
				return 1;
			int i = Array.FindIndex(limits, l => time <= l);
			return (long)Math.Round(rates[i] * time);
		}

		#endregion

		#region Coaches

		// A hired coach is the prop <coachId>: level, skills learned, boost (their sum), and while one is learned
		// currentSkill with its end skill_bt. Learning all skills of a level moves the coach to the next one.

		[ScriptRequest("hireCoach")]
		static object HireCoach(Server s, Player p, Dictionary<string, object> args)
		{
			string id = args["coachId"] as string;
			if (s.Tuning.Get("coaches")[id] == null)
				return Server.Failure("unknown coach");
			if (p[id] != null)
				return Server.Failure("coach already hired");
			List<object> coaches = (List<object>)p["coaches"];
			JToken building = s.Tuning.Get("coachBuilding")[p.Long("coachBuilding").ToString()];
			if (building == null || coaches.Count >= (long)building["numCoaches"])
				return Server.Failure("no free coach slot");
			Dictionary<string, object> coach = new Dictionary<string, object>
			{
				{ "level", 1L }, { "skills", new List<object>() }, { "boost", 0.0 }, { "skill_bt", 0L }
			};
			p[id] = coach;
			p["coaches"] = new List<object>(coaches) { id };
			return Server.Success(coach);
		}

		[ScriptRequest("learnCoachSkill")]
		static object LearnCoachSkill(Server s, Player p, Dictionary<string, object> args)
		{
			string id = args["coachId"] as string, skillId = args["skillId"] as string;
			Dictionary<string, object> coach = p.Map(id);
			if (coach == null)
				return Server.Failure("coach not hired");
			if (coach.ContainsKey("currentSkill"))
				return Server.Failure("already learning");
			JToken skill = s.Tuning.Get("coaches")[id][coach["level"].ToString()]["skills"][skillId];
			if (skill == null || ((List<object>)coach["skills"]).Contains(skillId))
				return Server.Failure("skill not available");
			bool points = (long)skill["coach_points"] > 0;
			if (!p.Add(points ? "coach_points" : "coins", -(long)skill[points ? "coach_points" : "coins"]))
				return Server.Failure(points ? "not enough coach points" : "not enough coins");
			coach["currentSkill"] = skillId;
			coach["skill_bt"] = Server.Now() + (long)skill["time"] * 1000;
			p[id] = coach;
			return Server.Success(coach);
		}

		// The first skill of the only coach is hurried free.
		[ScriptRequest("hurrySkillLearning")]
		static object HurrySkillLearning(Server s, Player p, Dictionary<string, object> args)
		{
			string id = args["coachId"] as string;
			Dictionary<string, object> coach = p.Map(id);
			if (coach == null || !coach.ContainsKey("currentSkill"))
				return Server.Failure("not learning");
			bool free = ((List<object>)p["coaches"]).Count == 1 && ((List<object>)coach["skills"]).Count == 0;
			long price = free ? 0 : FuryPointsPrice(Convert.ToInt64(coach["skill_bt"]));
			if (!p.Add("fury_points", -price))
				return Server.Failure("not enough fury points");
			LearnSkill(s, p, id, coach);
			return Server.Success(new Dictionary<string, object> { { "price", price }, { "coach", coach } });
		}

		[ScriptRequest("finishCoachSkill")]
		static object FinishCoachSkill(Server s, Player p, Dictionary<string, object> args)
		{
			string id = args["coachId"] as string;
			Dictionary<string, object> coach = p.Map(id);
			if (coach == null || !coach.ContainsKey("currentSkill"))
				return Server.Failure("not learning");
			if (Server.Now() < Convert.ToInt64(coach["skill_bt"]))
				return Server.Failure("not finished");
			LearnSkill(s, p, id, coach);
			return Server.Success(coach);
		}

		static void LearnSkill(Server s, Player p, string id, Dictionary<string, object> coach)
		{
			JToken levels = s.Tuning.Get("coaches")[id];
			JObject skills = (JObject)levels[coach["level"].ToString()]["skills"];
			List<object> learned = (List<object>)coach["skills"];
			learned.Add(coach["currentSkill"]);
			coach["boost"] = Convert.ToDouble(coach["boost"]) + (double)skills[(string)coach["currentSkill"]]["boost"];
			coach.Remove("currentSkill");
			coach["skill_bt"] = 0L;
			long next = Convert.ToInt64(coach["level"]) + 1;
			if (skills.Properties().All(x => learned.Contains(x.Name)) && levels[next.ToString()] != null)
				coach["level"] = next;
			p[id] = coach;
		}

		#endregion

		#region Cards

		// A card is the prop <cardId> {level, unlocked}, its duplicates the item <cardId>. Crafting takes the tier's
		// upgrade_quantity duplicates and upgrade_price coins of its level (a card not owned, level 0, those of
		// level 1) and raises the level; a card of a league the player has not reached is locked.
		[ScriptRequest("craftTacticalCard")]
		static object CraftTacticalCard(Server s, Player p, Dictionary<string, object> args)
		{
			string id = args["cardId"] as string;
			JToken card = s.Tuning.Get("tactical_cards")[id];
			if (card == null)
				return Server.Failure("unknown card");
			if (!LeagueReached(s, (string)p.Map("league")["name"], (string)card["league_unlock"]))
				return Server.Failure("card locked");
			Dictionary<string, object> state = p.Map(id);
			long level = state != null ? Convert.ToInt64(state["level"]) : 0;
			JToken tier = s.Tuning.Get("card_tiers")[(string)card["rarity"]]["levels"][(int)Math.Max(level, 1) - 1];
			long quantity = (long)tier["upgrade_quantity"], price = (long)tier["upgrade_price"];
			if (quantity <= 0)
				return Server.Failure("maximum level reached");
			if (p.Count(id) < quantity)
				return Server.Failure("not enough cards");
			if (!p.Add("coins", -price))
				return Server.Failure("not enough coins");
			p.Add(id, -quantity);
			p[id] = new Dictionary<string, object> { { "level", level + 1 }, { "unlocked", true } };
			return Server.Success();
		}

		// Whether league is unlock or comes after it (GameData.IsLeagueUnlocked).
		static bool LeagueReached(Server s, string league, string unlock)
		{
			JToken leagues = s.Tuning.Get("leagues");
			for (string l = league; !string.IsNullOrEmpty(l); l = (string)leagues[l]["prevLeague"])
				if (l == unlock)
					return true;
			return false;
		}

		#endregion
	}
}
