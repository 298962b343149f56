// Game server stand-in: the match requests (challenge, kick-off, second half, tactical cards, result) and the squad preview.
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace GameServer
{
	/// <summary>
	/// The match lives in the "session" prop as {challenge: {...}} until its result is taken. The goal timeline is
	/// drawn minute by minute: each side scores in a minute with the chance GoalsPerMatch / 90 times its share of
	/// the two ratings, raised by the cards it has active then. The challenge also keeps the chosen cards ("cards")
	/// and the cards played ("playedCards"), which the client does not read.
	/// </summary>
	public partial class Server
	{
		private const double GoalsPerMatch = 2.6;
		private const int OpponentCards = 3;
		// Goals this close after a card's minute are already under way on the pitch and are kept.
		private const int GoalLead = 3;
		// The play-offs: five games, promoted from nine points (as LeaguePanel shows them).
		private const int PlayOffGames = 5, PlayOffPoints = 9;

		private static Dictionary<string, object> Challenge(Player p)
		{
			Dictionary<string, object> session = p.Map("session");
			return session == null ? null : session["challenge"] as Dictionary<string, object>;
		}

		/// <summary>
		/// A new match: an opponent drawn from player_db, its players a level up for each league above the first,
		/// and the cards it will play. It replaces a saved match, which the client only leaves behind when it drops
		/// it (LoginMenu: its event has ended).
		/// </summary>
		[ScriptRequest("requestChallenge")]
		private static object RequestChallenge(Server s, Player p, Dictionary<string, object> args)
		{
			string eventId = args.GetValueOrDefault("eventId") as string;
			if (eventId != null)
			{
				Dictionary<string, object> joined = p.Map(eventId);
				JToken ev = s.Tuning.Get("events")[eventId];
				if (joined == null)
					return Failure("you have not joined this event");
				if (ev != null && Convert.ToInt64(joined.GetValueOrDefault("gamesPlayed")) >= (long)ev["matches"])
					return Failure("you have played all the event's matches");
			}
			string league = (string)p.Map("league")["name"];
			int rank = s.LeagueRank(league);
			JArray formations = (JArray)s.Tuning.Get("formations_data");
			Dictionary<string, object> opponent = s.NewTeam((string)formations[s.m_random.Next(formations.Count)]["id"], "gold");
			foreach (Dictionary<string, object> pl in ((Dictionary<string, object>)opponent["playerList"]).Values)
				pl["level"] = (long)Math.Max(1, 1 + rank + s.m_random.Next(-1, 2));
			s.RateTeam(opponent);
			List<string> pool = ((JObject)s.Tuning.Get("tactical_cards")).Properties()
				.Where(c => s.LeagueRank((string)c.Value["league_unlock"]) <= rank).Select(c => c.Name).OrderBy(c => s.m_random.Next()).ToList();
			Dictionary<string, object> anyPlayer = (Dictionary<string, object>)((Dictionary<string, object>)opponent["playerList"]).Values.First();
			JToken db = s.Tuning.Get("player_db").First(x => (long)x["playerID"] == Convert.ToInt64(anyPlayer["playerDbID"]));
			p["session"] = new Dictionary<string, object>
			{
				{ "challenge", new Dictionary<string, object>
				{
					{ "firstHalf", false }, { "secondHalf", false }, { "eventId", eventId }, { "opponentName", (string)db["club"] + " XI" },
					{ "started", false }, { "goals", null }, { "opponentUsedCardsHistory", pool.Take(OpponentCards).Cast<object>().ToList() },
					{ "opponent", opponent }, { "team", Copy(p["team"]) }, { "cards", new List<object>() }, { "playedCards", new List<object>() }
				} }
			};
			return Success();
		}

		/// <summary>
		/// Kick-off with the user's cards (comma-joined ids, each unlocked), kept as the recent ones; the whole
		/// timeline is drawn for the team as it is now.
		/// </summary>
		[ScriptRequest("startChallenge")]
		private static object StartChallenge(Server s, Player p, Dictionary<string, object> args)
		{
			Dictionary<string, object> c = Challenge(p);
			if (c == null || (bool)c["started"])
				return Failure("no match to start");
			List<object> cards = ((args.GetValueOrDefault("cards") as string) ?? string.Empty).Split(',', StringSplitOptions.RemoveEmptyEntries).Cast<object>().ToList();
			if (cards.Any(id => p.Map((string)id) == null || !true.Equals(p.Map((string)id)["unlocked"])))
				return Failure("card not unlocked");
			long history = (p.Long("usedCardsHistoryId") + 1) % 3;
			if (p["usedCardsHistoryId"] == null)
				history = 0;
			p["usedCardsHistory" + history] = cards;
			p["usedCardsHistoryId"] = history;
			c["cards"] = cards;
			c["team"] = Copy(p["team"]);
			c["started"] = true;
			c["firstHalf"] = true;
			c["goals"] = new List<object>();
			s.DrawGoals(p, c, 0, 90);
			return Success();
		}

		/// <summary>
		/// The second half is drawn again for the team after its half-time changes.
		/// </summary>
		[ScriptRequest("startSecondHalf")]
		private static object StartSecondHalf(Server s, Player p, Dictionary<string, object> args)
		{
			Dictionary<string, object> c = Challenge(p);
			if (c == null || !(bool)c["started"] || (bool)c["secondHalf"])
				return Failure("no first half to end");
			c["secondHalf"] = true;
			Dictionary<string, object> was = (Dictionary<string, object>)((Dictionary<string, object>)c["team"])["playerList"];
			c["team"] = Copy(p["team"]);
			Dictionary<string, object> now = (Dictionary<string, object>)((Dictionary<string, object>)c["team"])["playerList"];
			// The match finds a goal's scorer on the pitch: the goal of a player taken off goes to the one in his place.
			foreach (Dictionary<string, object> goal in ((List<object>)c["goals"]).Cast<Dictionary<string, object>>().Where(g => Convert.ToInt64(g["team"]) == 0))
			{
				Dictionary<string, object> scorer = now.GetValueOrDefault(goal["playerID"].ToString()) as Dictionary<string, object>;
				if (scorer != null && Convert.ToInt64(scorer["pitchPosition"]) > 0)
					continue;
				object pitch = ((Dictionary<string, object>)was[goal["playerID"].ToString()])["pitchPosition"];
				Dictionary<string, object> on = now.Values.Cast<Dictionary<string, object>>().FirstOrDefault(x => Convert.ToInt64(x["pitchPosition"]) == Convert.ToInt64(pitch));
				if (on != null)
					goal["playerID"] = on["playerID"];
			}
			s.DrawGoals(p, c, 45, 90);
			return Success();
		}

		/// <summary>
		/// A card of the side's own (team 0 the user, 1 the opponent), once a match: the goals after its minute are
		/// drawn again with it active.
		/// </summary>
		[ScriptRequest("playCard")]
		private static object PlayCard(Server s, Player p, Dictionary<string, object> args)
		{
			Dictionary<string, object> c = Challenge(p);
			long team = Convert.ToInt64(args.GetValueOrDefault("team", -1L));
			string cardId = args.GetValueOrDefault("cardId") as string;
			if (c == null || !(bool)c["started"])
				return Failure("no match on");
			List<object> own = (List<object>)c[team == 0 ? "cards" : "opponentUsedCardsHistory"];
			List<object> played = (List<object>)c["playedCards"];
			if (team < 0 || team > 1 || !own.Contains(cardId) || played.Cast<Dictionary<string, object>>().Any(x => Convert.ToInt64(x["team"]) == team && (string)x["cardId"] == cardId))
				return Failure("card not in hand");
			long minute = Convert.ToInt64(args.GetValueOrDefault("minute", 0L));
			played.Add(new Dictionary<string, object> { { "team", team }, { "cardId", cardId }, { "minute", minute } });
			s.DrawGoals(p, c, (int)minute + GoalLead, 90);
			return Success();
		}

		/// <summary>
		/// Ends the match: the rewards of the league (an event match: the event's league) for the result, the
		/// games counters, the players' games, goals and contracts, the league table and its change, or the
		/// event's games played.
		/// </summary>
		[ScriptRequest("getMatchResult")]
		private static object GetMatchResult(Server s, Player p, Dictionary<string, object> args)
		{
			Dictionary<string, object> c = Challenge(p);
			if (c == null || !(bool)c["started"])
				return Failure("no match played");
			List<Dictionary<string, object>> goals = ((List<object>)c["goals"]).Cast<Dictionary<string, object>>().ToList();
			int scored = goals.Count(g => Convert.ToInt64(g["team"]) == 0), conceded = goals.Count - scored;
			string result = scored > conceded ? "win" : scored == conceded ? "draw" : "loss";
			string eventId = c["eventId"] as string;
			Dictionary<string, object> record = p.Map("league");
			string league = (string)record["name"];
			JToken ev = eventId == null ? null : s.Tuning.Get("events")[eventId];
			JToken rewards = s.Tuning.Get("leagues")[ev != null ? (string)ev["eventTier"] : league]["matchRewards"][result];
			double boost = (double)s.Tuning.Get("stadiums")[p.Long("stadium").ToString()]["coinsBoost"];
			Dictionary<string, object> matchRewards = Reward((long)Math.Round((long)rewards["coins"] * (1 + boost)), (long)rewards["fp"], (long)rewards["xp"]);

			p["gamesPlayed"] = p.Long("gamesPlayed") + 1;
			string counter = result == "win" ? "gamesWon" : result == "draw" ? "gamesDraw" : "gamesLose";
			p[counter] = p.Long(counter) + 1;
			Dictionary<string, object> players = (Dictionary<string, object>)((Dictionary<string, object>)p["team"])["playerList"];
			foreach (Dictionary<string, object> pl in ((Dictionary<string, object>)((Dictionary<string, object>)c["team"])["playerList"]).Values)
			{
				Dictionary<string, object> own = players.GetValueOrDefault(pl["playerID"].ToString()) as Dictionary<string, object>;
				if (own == null || Convert.ToInt64(pl["pitchPosition"]) <= 0)
					continue;
				own["gamesPlayed"] = Convert.ToInt64(own["gamesPlayed"]) + 1;
				own["gamesLeft"] = Math.Max(0, Convert.ToInt64(own["gamesLeft"]) - 1);
				own["goalsScored"] = Convert.ToInt64(own["goalsScored"]) + goals.Count(g => Convert.ToInt64(g["team"]) == 0 && Convert.ToInt64(g["playerID"]) == Convert.ToInt64(pl["playerID"]));
			}

			string leagueResult = "noChange";
			string leagueId = league;
			Dictionary<string, object> leagueRewards = null;
			List<object> unlocked = new List<object>();
			if (eventId != null)
			{
				Dictionary<string, object> joined = p.Map(eventId);
				if (joined != null)
				{
					joined["gamesPlayed"] = Convert.ToInt64(joined.GetValueOrDefault("gamesPlayed")) + 1;
					// The event's ranking counts points as a league table does.
					joined["score"] = Convert.ToInt64(joined.GetValueOrDefault("score")) + (result == "win" ? 3 : result == "draw" ? 1 : 0);
				}
			}
			else
			{
				JToken data = s.Tuning.Get("leagues")[league];
				Dictionary<string, object> table = record.GetValueOrDefault("playOffs") as Dictionary<string, object> ?? record;
				string key = result == "win" ? "won" : result == "draw" ? "draw" : "lost";
				table[key] = Convert.ToInt64(table[key]) + 1;
				table["goalsScored"] = Convert.ToInt64(table["goalsScored"]) + scored;
				table["goalsConceded"] = Convert.ToInt64(table["goalsConceded"]) + conceded;
				if (table == record)
					record["history"] = (string)record["history"] + char.ToUpper(result[0]);
				long points = Convert.ToInt64(table["won"]) * 3 + Convert.ToInt64(table["draw"]);
				long games = Convert.ToInt64(table["won"]) + Convert.ToInt64(table["draw"]) + Convert.ToInt64(table["lost"]);
				JToken promotion = null;
				if (table != record && games >= PlayOffGames)
					promotion = points >= PlayOffPoints ? data["playOffs"] : null;
				else if (table == record && games >= (long)data["numGames"])
					promotion = ((JObject)data["promotions"]).Properties().Select(x => x.Value).OrderByDescending(x => (long)x["minPoints"]).FirstOrDefault(x => points >= (long)x["minPoints"]);
				if (promotion != null)
				{
					// Promoted (at the top, the league starts again) with the league's reward and its cards.
					leagueResult = "promotion";
					leagueId = string.IsNullOrEmpty((string)data["nextLeague"]) ? league : (string)data["nextLeague"];
					leagueRewards = Reward((long)promotion["coinsReward"], (long)promotion["fpReward"], (long)promotion["xpReward"]);
					p["league"] = NewLeagueRecord(leagueId);
					foreach (JProperty card in ((JObject)s.Tuning.Get("tactical_cards")).Properties().Where(x => (string)x.Value["league_unlock"] == leagueId))
					{
						if (p.Map(card.Name) != null && true.Equals(p.Map(card.Name)["unlocked"]))
							continue;
						p[card.Name] = new Dictionary<string, object> { { "level", 1L }, { "unlocked", true } };
						p.Add(card.Name, 1);
						unlocked.Add(card.Name);
					}
				}
				else if (table != record && games >= PlayOffGames)
					p["league"] = NewLeagueRecord(league);
				else if (table == record && games >= (long)data["numGames"])
				{
					if (points >= (long)data["playOffs"]["minPoints"])
					{
						leagueResult = "playOffs";
						record["playOffs"] = new Dictionary<string, object> { { "won", 0L }, { "draw", 0L }, { "lost", 0L }, { "goalsScored", 0L }, { "goalsConceded", 0L } };
					}
					else if (points < (long)data["relegation"] && !string.IsNullOrEmpty((string)data["prevLeague"]))
					{
						// Relegated: a league change without a reward, which the results screen tells as such.
						leagueResult = "promotion";
						leagueId = (string)data["prevLeague"];
						p["league"] = NewLeagueRecord(leagueId);
					}
					else
						p["league"] = NewLeagueRecord(league);
				}
			}

			long xp = p.Long("xp") + (long)matchRewards["xp"] + (leagueRewards == null ? 0 : (long)leagueRewards["xp"]);
			// A coach point for each xpCoachPointRatio xp, as the results screen counts them.
			long ratio = (long)s.Tuning.Get("info")["xpCoachPointRatio"];
			p.Add("coach_points", xp / ratio - p.Long("xp") / ratio);
			p["xp"] = xp;
			p["level"] = ((JObject)s.Tuning.Get("xpLevels")).Properties().Where(x => xp >= (long)x.Value["required"]).Max(x => (long)x.Value["level"]);
			foreach (Dictionary<string, object> r in new[] { matchRewards, leagueRewards }.Where(r => r != null))
			{
				p.Add("coins", (long)r["coins"]);
				p.Add("fury_points", (long)r["fp"]);
			}
			p["session"] = null;
			return Success(new Dictionary<string, object>
			{
				{ "matchRewards", matchRewards }, { "leagueRewards", leagueRewards }, { "leagueId", leagueId },
				{ "leagueResult", leagueResult }, { "unlockedCards", unlocked }, { "goals", goals.Cast<object>().ToList() }
			});
		}

		/// <summary>
		/// A preview of the team with a player (of the team or of the pending pack) at a pitch position in place of
		/// another, rated; nothing is kept. A player whose card is already in the squad is refused, as the client
		/// reads it ("playerDbID:" and the name).
		/// </summary>
		[ScriptRequest("simulateSub")]
		private static object SimulateSub(Server s, Player p, Dictionary<string, object> args)
		{
			Dictionary<string, object> team = (Dictionary<string, object>)Copy(p["team"]);
			Dictionary<string, object> players = (Dictionary<string, object>)team["playerList"];
			string inId = Convert.ToString(args.GetValueOrDefault("playerID")), outId = Convert.ToString(args.GetValueOrDefault("otherPlayerId"));
			List<Dictionary<string, object>> pack = ((List<object>)p["currentPack"] ?? new List<object>()).Cast<Dictionary<string, object>>().ToList();
			Dictionary<string, object> playerIn = players.GetValueOrDefault(inId) as Dictionary<string, object>
				?? pack.Where(x => x["playerID"].ToString() == inId).Select(x => (Dictionary<string, object>)Copy(x)).FirstOrDefault();
			// Taking out a pending player (a preview undone) leaves the team as it is.
			if (playerIn == null || !players.ContainsKey(outId) && !pack.Any(x => x["playerID"].ToString() == outId))
				return Failure("no such player");
			players.Remove(outId);
			Dictionary<string, object> same = players.Values.Cast<Dictionary<string, object>>().FirstOrDefault(x => x != playerIn && Convert.ToInt64(x["playerDbID"]) == Convert.ToInt64(playerIn["playerDbID"]));
			if (same != null)
				return Failure("playerDbID:" + (string)s.Tuning.Get("player_db").First(x => (long)x["playerID"] == Convert.ToInt64(same["playerDbID"]))["name"]);
			playerIn["pitchPosition"] = Convert.ToInt64(args.GetValueOrDefault("pitchPosition", 0L));
			players[inId] = playerIn;
			s.RateTeam(team);
			return Success(team);
		}

		/// <summary>
		/// Draws the goals of the minutes after `from` up to `to` again, keeping the earlier ones.
		/// </summary>
		private void DrawGoals(Player p, Dictionary<string, object> c, int from, int to)
		{
			Dictionary<string, object>[] teams = { (Dictionary<string, object>)c["team"], (Dictionary<string, object>)c["opponent"] };
			double[] rating = teams.Select(t => Convert.ToDouble(t["rating"]) + Convert.ToDouble(t["linksBonus"])).ToArray();
			List<object> goals = ((List<object>)c["goals"]).Where(g => Convert.ToInt64(((Dictionary<string, object>)g)["minute"]) <= from).ToList();
			List<Dictionary<string, object>> played = ((List<object>)c["playedCards"]).Cast<Dictionary<string, object>>().ToList();
			for (int minute = from + 1; minute <= to; minute++)
			{
				for (int side = 0; side < 2; side++)
				{
					double chance = GoalsPerMatch / 90 / (1 + Math.Exp((rating[1 - side] - rating[side]) / 5));
					foreach (Dictionary<string, object> card in played.Where(x => Convert.ToInt64(x["team"]) == side))
					{
						JToken data = Tuning.Get("tactical_cards")[(string)card["cardId"]];
						long start = Convert.ToInt64(card["minute"]);
						if (minute > start && minute <= start + (long)data["minutesActive"])
							chance *= 1 + (double)data["efficiency"] + CardInfluence(side == 0 ? p : null, data);
					}
					if (m_random.NextDouble() >= chance)
						continue;
					List<Dictionary<string, object>> scorers = ((Dictionary<string, object>)teams[side]["playerList"]).Values.Cast<Dictionary<string, object>>()
						.Where(x => Convert.ToInt64(x["pitchPosition"]) > 1).ToList();
					goals.Add(new Dictionary<string, object> { { "minute", (long)minute }, { "playerID", scorers[m_random.Next(scorers.Count)]["playerID"] }, { "team", (long)side } });
				}
			}
			c["goals"] = goals;
		}

		/// <summary>
		/// The card's influence at the user's level of it (the opponent plays level 1).
		/// </summary>
		private double CardInfluence(Player p, JToken card)
		{
			long level = p == null || p.Map((string)card["id"]) == null ? 1 : Convert.ToInt64(p.Map((string)card["id"])["level"]);
			return (double)Tuning.Get("card_tiers")[(string)card["rarity"]]["levels"][(int)level - 1]["influence"];
		}

		/// <summary>
		/// How many leagues lie below this one.
		/// </summary>
		private int LeagueRank(string league)
		{
			int rank = 0;
			for (string prev = (string)Tuning.Get("leagues")[league]["prevLeague"]; !string.IsNullOrEmpty(prev); prev = (string)Tuning.Get("leagues")[prev]["prevLeague"])
				rank++;
			return rank;
		}

		private static Dictionary<string, object> Reward(long coins, long fp, long xp)
		{
			return new Dictionary<string, object> { { "coins", coins }, { "fp", fp }, { "xp", xp } };
		}

		private static object Copy(object value)
		{
			Dictionary<string, object> map = value as Dictionary<string, object>;
			if (map != null)
				return map.ToDictionary(e => e.Key, e => Copy(e.Value));
			List<object> list = value as List<object>;
			return list != null ? list.Select(Copy).ToList() : value;
		}
	}
}
