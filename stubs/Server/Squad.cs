// Game server stand-in: the squad's requests (line-up, reserves, formation, selling, contracts, condition, upgrades, player packs, transfers).
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace GameServer
{
	public partial class Server
	{
		private const int DirectTransferCount = 3;
		private const long Day = 24 * 3600 * 1000;

		// The fury points price of hurrying: minutes left up to each limit cost the rate after it per minute.
		private static readonly double[] s_hurryLimits = { 60, 122, 247, 501, 1017, 2064, 4189, 8500, 17248 };
		private static readonly double[] s_hurryRates = { .5, .42, .36, .31, .26, .22, .19, .16, .13, .11 };

		private static Dictionary<string, object> Squad(Player p)
		{
			return (Dictionary<string, object>)p.Map("team")["playerList"];
		}

		private static List<object> Pending(Player p, string key = "currentPack")
		{
			if (!(p[key] is List<object>))
				p[key] = new List<object>();
			return (List<object>)p[key];
		}

		private static Dictionary<string, object> InSquad(Player p, object id)
		{
			object pl;
			return id != null && Squad(p).TryGetValue(Convert.ToInt64(id).ToString(), out pl) ? (Dictionary<string, object>)pl : null;
		}

		private static Dictionary<string, object> InList(List<object> list, object id)
		{
			return id == null ? null : list.Cast<Dictionary<string, object>>().FirstOrDefault(x => Convert.ToInt64(x["playerID"]) == Convert.ToInt64(id));
		}

		private static long Pitch(Dictionary<string, object> pl) { return Convert.ToInt64(pl["pitchPosition"]); }

		private static bool Upgrading(Dictionary<string, object> pl) { return Convert.ToInt64(pl["upgrade_bt"]) > 0; }

		private JToken Db(Dictionary<string, object> pl)
		{
			return Tuning.Get("player_db").First(x => (long)x["playerID"] == Convert.ToInt64(pl["playerDbID"]));
		}

		/// <summary>
		/// Reserve places: the stadium's maxPlayers plus the slots bought.
		/// </summary>
		private long ReserveSlots(Player p)
		{
			return (long)Tuning.Get("stadiums").Children<JProperty>().First(x => (long)x.Value["level"] == p.Long("stadium")).Value["maxPlayers"] + p.Long("extraSlots");
		}

		private Dictionary<string, object> NewSquadPlayer(JToken db)
		{
			return new Dictionary<string, object>
			{
				{ "playerID", m_nextTeamPlayerId++ }, { "playerDbID", (long)db["playerID"] }, { "coinsSellValue", (long)db["sell_back_price_coins"] },
				{ "teamRating", Math.Round(((double)db["attack_power"] + (double)db["defense_power"]) / 2, 1) }, { "positionBoost", 0L },
				{ "pitchPosition", -1L }, { "condition", 1.0 }, { "links", new List<object>() }, { "level", 1L }, { "upgrade_bt", 0L },
				{ "gamesLeft", StartContractGames }, { "gamesPlayed", 0L }, { "goalsScored", 0L }
			};
		}

		/// <summary>
		/// Player in (of the squad or of the pending pack) goes to pitchPosition (-1 the reserves, 0 the bench, 1-11 the
		/// pitch); the other player takes the place player in leaves. One from the pack leaves no place: the other one
		/// then goes to the reserves when one is free, else out of the squad, as it does when replaced in the reserves.
		/// The "playerDbID:" refusal names a player already in the match squad.
		/// </summary>
		[ScriptRequest("modifyPlayer")]
		private static object ModifyPlayer(Server s, Player p, Dictionary<string, object> args)
		{
			Dictionary<string, object> list = Squad(p);
			long pitch = Convert.ToInt64(args.GetValueOrDefault("pitchPosition", 0L));
			object otherId = args.GetValueOrDefault("otherPlayerId");
			Dictionary<string, object> pin = InSquad(p, args.GetValueOrDefault("playerID")), other = InSquad(p, otherId);
			bool pending = pin == null;
			if (pending)
				pin = InList(Pending(p), args.GetValueOrDefault("playerID"));
			if (pin == null || (otherId != null && other == null) || pitch < -1 || pitch > 11)
				return Failure("Unknown player");
			bool full = list.Values.Count(x => Pitch((Dictionary<string, object>)x) < 0) >= s.ReserveSlots(p);
			if (pending && other == null && pitch < 0 && full)
				return Failure("Your squad is full");
			if (pitch >= 0 && (pending || Pitch(pin) < 0))
			{
				Dictionary<string, object> twin = list.Values.Cast<Dictionary<string, object>>()
					.FirstOrDefault(x => x != pin && x != other && Pitch(x) >= 0 && x["playerDbID"].Equals(pin["playerDbID"]));
				if (twin != null)
					return Failure("playerDbID:" + (string)s.Db(twin)["name"]);
			}
			if (other != null && pending && (pitch < 0 || full))
				list.Remove(other["playerID"].ToString());
			else if (other != null)
				other["pitchPosition"] = pending ? -1L : Pitch(pin);
			pin["pitchPosition"] = pitch;
			if (pending)
			{
				Pending(p).Remove(pin);
				list[pin["playerID"].ToString()] = pin;
			}
			s.RateTeam(p.Map("team"));
			return Success(new Dictionary<string, object> { { "team", p.Map("team") } });
		}

		[ScriptRequest("switchFormation")]
		private static object SwitchFormation(Server s, Player p, Dictionary<string, object> args)
		{
			string formation = args.GetValueOrDefault("formation") as string;
			if (!s.Tuning.Get("formations_data").Any(f => (string)f["id"] == formation))
				return Failure("Unknown formation");
			p.Map("team")["formation"] = formation;
			s.RateTeam(p.Map("team"));
			return Success(p.Map("team"));
		}

		/// <summary>
		/// A reserve not upgrading, or a pending player, is sold for its coins value.
		/// </summary>
		[ScriptRequest("sellPlayer")]
		private static object SellPlayer(Server s, Player p, Dictionary<string, object> args)
		{
			Dictionary<string, object> pl = InSquad(p, args.GetValueOrDefault("playerId"));
			if (pl != null && (Pitch(pl) >= 0 || Upgrading(pl)))
				return Failure("Only a reserve player can be sold");
			if (pl != null)
				Squad(p).Remove(pl["playerID"].ToString());
			else if ((pl = InList(Pending(p), args.GetValueOrDefault("playerId"))) != null)
				Pending(p).Remove(pl);
			else
				return Failure("Unknown player");
			p.Add("coins", Convert.ToInt64(pl["coinsSellValue"]));
			s.RateTeam(p.Map("team"));
			return Success();
		}

		[ScriptRequest("useContract")]
		private static object UseContract(Server s, Player p, Dictionary<string, object> args)
		{
			Dictionary<string, object> pl = InSquad(p, args.GetValueOrDefault("playerId"));
			string contract = args.GetValueOrDefault("contractId") as string;
			JToken games = contract == null ? null : s.Tuning.Get("contracts")[contract];
			if (pl == null || games == null)
				return Failure("Unknown player or contract");
			if (!p.Add(contract, -1))
				return Failure("You have no such contract");
			pl["gamesLeft"] = Convert.ToInt64(pl["gamesLeft"]) + (long)games["numGames"];
			return Success(pl);
		}

		/// <summary>
		/// Raises a player's condition to the one asked for, at the tuning's conditionPrice fury points a percent.
		/// </summary>
		[ScriptRequest("updatePlayerCondition")]
		private static object UpdatePlayerCondition(Server s, Player p, Dictionary<string, object> args)
		{
			Dictionary<string, object> pl = InSquad(p, args.GetValueOrDefault("playerId"));
			if (pl == null)
				return Failure("Unknown player");
			double condition = Math.Min(1, Convert.ToDouble(args.GetValueOrDefault("condition", 0.0))), now = Convert.ToDouble(pl["condition"]);
			long price = (long)Math.Ceiling(Math.Round((condition - now) * 100, 3) * (double)s.Tuning.Get("info")["conditionPrice"]);
			if (condition <= now)
				return Failure("The condition is already higher");
			if (!p.Add("fury_points", -price))
				return Failure("Not enough fury points");
			pl["condition"] = condition;
			return Success(new Dictionary<string, object> { { "player", pl } });
		}

		/// <summary>
		/// Every player recovers conditionRateValue a minute since the team's condition_lu, which moves on.
		/// </summary>
		[ScriptMessage("updatePlayersCondition")]
		private static void UpdatePlayersCondition(Server s, Player p, object args)
		{
			Dictionary<string, object> team = p.Map("team");
			long now = Now();
			double minutes = (now - Convert.ToInt64(team["condition_lu"])) / 60000.0;
			foreach (Dictionary<string, object> pl in Squad(p).Values)
				pl["condition"] = Math.Min(1, Convert.ToDouble(pl["condition"]) + minutes * (double)s.Tuning.Get("info")["conditionRateValue"]);
			team["condition_lu"] = now;
		}

		/// <summary>
		/// Starts a level upgrade, paid in coins, taking a copy of the same player at the same level; a copy from the
		/// match squad leaves its place to the upgraded player.
		/// </summary>
		[ScriptRequest("upgradePlayerLevel")]
		private static object UpgradePlayerLevel(Server s, Player p, Dictionary<string, object> args)
		{
			Dictionary<string, object> pl = InSquad(p, args.GetValueOrDefault("playerID"));
			if (pl == null || Upgrading(pl))
				return Failure("This player can't be upgraded now");
			JToken upgrade = s.Tuning.Get("player_upgrades")[(string)s.Db(pl)["category"]][pl["level"].ToString()];
			Dictionary<string, object> copy = Squad(p).Values.Cast<Dictionary<string, object>>()
				.Where(x => x != pl && x["playerDbID"].Equals(pl["playerDbID"]) && x["level"].Equals(pl["level"]) && !Upgrading(x))
				.OrderBy(x => Pitch(x) >= 0).FirstOrDefault();
			if (upgrade == null || copy == null)
				return Failure("An upgrade needs another copy of the player at the same level");
			if (!p.Add("coins", -(long)upgrade["upgradeCost"]))
				return Failure("Not enough coins");
			Squad(p).Remove(copy["playerID"].ToString());
			if (Pitch(copy) >= 0)
				pl["pitchPosition"] = Pitch(copy);
			pl["upgrade_bt"] = Now() + (long)upgrade["upgradeTime"] * 1000;
			s.RateTeam(p.Map("team"));
			return Success(p.Map("team"));
		}

		private void LevelUp(Dictionary<string, object> pl, Player p)
		{
			pl["level"] = Convert.ToInt64(pl["level"]) + 1;
			pl["upgrade_bt"] = 0L;
			RateTeam(p.Map("team"));
		}

		[ScriptRequest("finalizeUpgradePlayer")]
		private static object FinalizeUpgradePlayer(Server s, Player p, Dictionary<string, object> args)
		{
			Dictionary<string, object> pl = InSquad(p, args.GetValueOrDefault("playerID"));
			if (pl == null || !Upgrading(pl) || Convert.ToInt64(pl["upgrade_bt"]) > Now())
				return Failure("The upgrade is not finished");
			s.LevelUp(pl, p);
			return Success(p.Map("team"));
		}

		/// <summary>
		/// Finishes an upgrade at once, for fury points by the minutes left.
		/// </summary>
		[ScriptRequest("hurryPlayerUpgrade")]
		private static object HurryPlayerUpgrade(Server s, Player p, Dictionary<string, object> args)
		{
			Dictionary<string, object> pl = InSquad(p, args.GetValueOrDefault("playerID"));
			if (pl == null || !Upgrading(pl))
				return Failure("This player is not upgrading");
			float minutes = Math.Max(0, Convert.ToInt64(pl["upgrade_bt"]) - Now()) / 1000 / 60f;
			int band = s_hurryLimits.Count(x => minutes > x);
			long price = minutes <= 0.5 ? 1 : (long)Math.Round((float)s_hurryRates[band] * minutes);
			if (!p.Add("fury_points", -price))
				return Failure("Not enough fury points");
			s.LevelUp(pl, p);
			return Success(new Dictionary<string, object> { { "price", price }, { "team", p.Map("team") } });
		}

		/// <summary>
		/// Draws the pack's players: per rarity of its categories as many players, each of them of the rare category
		/// instead at rareChance. They wait in currentPack.
		/// </summary>
		[ScriptRequest("buyPlayerPack")]
		private static object BuyPlayerPack(Server s, Player p, Dictionary<string, object> args)
		{
			string id = args.GetValueOrDefault("packId") as string;
			JToken pack = id == null ? null : s.Tuning.Get("player_packs")[id];
			if (pack == null)
				return Failure("Unknown pack");
			if (!p.Add((string)pack["currency"], -(long)pack["price"]))
				return Failure("Not enough " + ((string)pack["currency"]).Replace('_', ' '));
			foreach (JProperty category in ((JObject)pack["categories"]).Properties())
			{
				for (int i = 0; i < (int)category.Value; i++)
				{
					string rarity = s.m_random.NextDouble() < (double)pack["rareChance"] ? (string)pack["rareCategory"] : category.Name;
					List<JToken> pool = s.Tuning.Get("player_db").Where(x => (string)x["category"] == rarity).ToList();
					Pending(p).Add(s.NewSquadPlayer(pool[s.m_random.Next(pool.Count)]));
				}
			}
			return Success();
		}

		/// <summary>
		/// The day's players offered for fury points, drawn anew at the first sign-in of each UTC day; a bought one
		/// moves to currentPack.
		/// </summary>
		public void DirectTransfers(Player p)
		{
			if (p["currentDirectTransfers"] != null && p.Long("transfers_lu") / Day == Now() / Day)
				return;
			p["currentDirectTransfers"] = Tuning.Get("player_db").OrderBy(x => m_random.Next()).Take(DirectTransferCount).Select(NewSquadPlayer).Cast<object>().ToList();
			p["transfers_lu"] = Now();
		}

		[ScriptRequest("buyDirectTransfer")]
		private static object BuyDirectTransfer(Server s, Player p, Dictionary<string, object> args)
		{
			Dictionary<string, object> pl = InList(Pending(p, "currentDirectTransfers"), args.GetValueOrDefault("playerId"));
			if (pl == null)
				return Failure("This player is no longer on offer");
			if (!p.Add("fury_points", -(long)s.Db(pl)["fp_price"]))
				return Failure("Not enough fury points");
			Pending(p, "currentDirectTransfers").Remove(pl);
			Pending(p).Add(pl);
			p["transfers_lu"] = Now();
			return Success();
		}
	}
}
