// Game server stand-in: a player's state (info, props with the inventory, groups, areas, mail), kept in memory.
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;
using Playground;

namespace GameServer
{
	public class Player
	{
		public const string InventoryProp = "inventory";

		public long Key;
		public string Name = string.Empty;
		public string Token;
		public GameSession Session;
		public readonly Dictionary<string, object> Props = new Dictionary<string, object>();
		public readonly List<string> Groups = new List<string>();
		public readonly List<string> Areas = new List<string>();
		public readonly List<Server.Mail> Mails = new List<Server.Mail>();

		/// <summary>
		/// A prop, or null. Setting null removes it: the null is sent (as nil), which makes the client drop the key.
		/// </summary>
		public object this[string key]
		{
			get { object v; return Props.TryGetValue(key, out v) ? v : null; }
			set { Props[key] = value; }
		}

		public long Long(string key)
		{
			return this[key] == null ? 0 : Convert.ToInt64(this[key]);
		}

		public Dictionary<string, object> Map(string key)
		{
			return this[key] as Dictionary<string, object>;
		}

		public PayloadPlayer Payload()
		{
			return new PayloadPlayer
			{
				Base = new InfoPlayer { PKey = Key, Name = Name },
				Props = Tuning.Pack(Props),
				Profile = Tuning.Pack(Profile()),
				Groups = new List<string>(Groups),
				Areas = new List<string>(Areas)
			};
		}

		/// <summary>
		/// What other players see.
		/// </summary>
		public Dictionary<string, object> Profile()
		{
			Dictionary<string, object> league = Map("league");
			return new Dictionary<string, object>
			{
				{ "name", Name }, { "level", Long("level") }, { "xp", Long("xp") },
				{ "league", league != null ? league["name"] : null },
				{ "gamesPlayed", Long("gamesPlayed") }, { "gamesWon", Long("gamesWon") }
			};
		}

		#region Inventory

		// An item is a count, or for an item that recharges {count, max, next: ms of the next refill, interval: ms},
		// gaining one each interval until max (the layout Playground.Extension.Inventory reads).

		private Dictionary<string, object> Items
		{
			get
			{
				if (Map(InventoryProp) == null)
					this[InventoryProp] = new Dictionary<string, object>();
				return Map(InventoryProp);
			}
		}

		public long Count(string id)
		{
			object item;
			if (!Items.TryGetValue(id, out item) || item == null)
				return 0;
			Dictionary<string, object> r = item as Dictionary<string, object>;
			if (r == null)
				return Convert.ToInt64(item);
			Recharge(r);
			return Convert.ToInt64(r["count"]);
		}

		/// <summary>
		/// Adds (or with a negative n takes) n of an item; false, changing nothing, when there are not enough.
		/// </summary>
		public bool Add(string id, long n)
		{
			long count = Count(id);
			if (count + n < 0)
				return false;
			Dictionary<string, object> r = Items.ContainsKey(id) ? Items[id] as Dictionary<string, object> : null;
			if (r == null)
			{
				Items[id] = count + n;
				return true;
			}
			long max = Convert.ToInt64(r["max"]);
			if (count >= max && count + n < max)
				r["next"] = Server.Now() + Convert.ToInt64(r["interval"]);
			r["count"] = count + n;
			return true;
		}

		public void AddRecharging(string id, long count, long max, long interval)
		{
			Items[id] = new Dictionary<string, object> { { "count", count }, { "max", max }, { "next", 0L }, { "interval", interval } };
		}

		private static void Recharge(Dictionary<string, object> r)
		{
			long count = Convert.ToInt64(r["count"]), max = Convert.ToInt64(r["max"]);
			long next = Convert.ToInt64(r["next"]), interval = Convert.ToInt64(r["interval"]);
			long now = Server.Now();
			if (count >= max || interval <= 0 || now < next)
				return;
			long refills = 1 + (now - next) / interval;
			r["count"] = Math.Min(max, count + refills);
			r["next"] = next + refills * interval;
		}

		#endregion
	}

	public partial class Server
	{
		// What a new guest starts with.
		private const string StartFormation = "442";
		private const int StartSubs = 4;
		private const long StartCoins = 1000, StartFuryPoints = 50, StartCoachPoints = 10;
		private const long FreeBags = 2, FreeBagInterval = 4 * 3600 * 1000;
		private const string StartContract = "contract_5";
		private const long StartContracts = 2, StartContractGames = 5;

		private readonly Dictionary<long, Player> m_players = new Dictionary<long, Player>();
		private long m_nextPlayerKey = 100000;
		private long m_nextTeamPlayerId = 1;

		/// <summary>
		/// A player by key, or null.
		/// </summary>
		public Player FindPlayer(long key)
		{
			Player p;
			return m_players.TryGetValue(key, out p) ? p : null;
		}

		private Player NewPlayer()
		{
			Player p = new Player { Key = ++m_nextPlayerKey };
			m_players[p.Key] = p;
			p["team"] = NewTeam(StartFormation, "gold");
			p["league"] = NewLeagueRecord(FirstLeague());
			p["level"] = 1L;
			p["xp"] = 0L;
			p["gamesPlayed"] = 0L;
			p["gamesWon"] = 0L;
			p["stadium"] = 1L;
			p["stadium_bt"] = 0L;
			p["coachBuilding"] = 0L;
			p["coachBuilding_bt"] = 0L;
			p["coaches"] = new List<object>();
			p["tutorial"] = "FirstGame";
			p.Add("coins", StartCoins);
			p.Add("fury_points", StartFuryPoints);
			p.Add("coach_points", StartCoachPoints);
			p.AddRecharging("free_bag", FreeBags, FreeBags, FreeBagInterval);
			p.Add(StartContract, StartContracts);
			foreach (JProperty card in ((JObject)Tuning.Get("tactical_cards")).Properties())
			{
				if ((string)card.Value["league_unlock"] != FirstLeague())
					continue;
				p[card.Name] = new Dictionary<string, object> { { "level", 1L }, { "unlocked", true } };
				p.Add(card.Name, 1);
			}
			return p;
		}

		public string FirstLeague()
		{
			return ((JObject)Tuning.Get("leagues")).Properties().First(l => string.IsNullOrEmpty((string)l.Value["prevLeague"])).Name;
		}

		public static Dictionary<string, object> NewLeagueRecord(string league)
		{
			return new Dictionary<string, object>
			{
				{ "name", league }, { "history", string.Empty }, { "won", 0L }, { "draw", 0L }, { "lost", 0L },
				{ "goalsScored", 0L }, { "goalsConceded", 0L }
			};
		}

		/// <summary>
		/// A team drawn from player_db: for each pitch position a player of the rarity who can play there, then
		/// StartSubs more on the bench (pitch position 0; -1 is the reserve).
		/// </summary>
		public Dictionary<string, object> NewTeam(string formation, string rarity)
		{
			JToken form = Tuning.Get("formations_data").First(f => (string)f["id"] == formation);
			List<JToken> pool = Tuning.Get("player_db").Where(x => (string)x["category"] == rarity).OrderBy(x => m_random.Next()).ToList();
			Dictionary<string, object> players = new Dictionary<string, object>();
			JArray positions = (JArray)form["playerPositions"];
			for (int pitch = 1; pitch <= positions.Count + StartSubs; pitch++)
			{
				List<int> wanted = pitch <= positions.Count ? positions[pitch - 1]["pos"].Values<int>().ToList() : null;
				JToken db = pool.FirstOrDefault(x => wanted == null || BestPositions(x).Intersect(wanted).Any());
				if (db == null)
					continue;
				pool.Remove(db);
				long id = m_nextTeamPlayerId++;
				players[id.ToString()] = new Dictionary<string, object>
				{
					{ "playerID", id }, { "playerDbID", (long)db["playerID"] }, { "coinsSellValue", (long)db["sell_back_price_coins"] },
					{ "positionBoost", 0L }, { "pitchPosition", pitch <= positions.Count ? (long)pitch : 0L }, { "condition", 1.0 }, { "links", new List<object>() },
					{ "level", 1L }, { "upgrade_bt", 0L }, { "gamesLeft", StartContractGames }, { "gamesPlayed", 0L }, { "goalsScored", 0L }
				};
			}
			Dictionary<string, object> team = new Dictionary<string, object>
			{
				{ "formation", formation }, { "condition_lu", Now() }, { "playerList", players }
			};
			RateTeam(team);
			return team;
		}

		public static IEnumerable<int> BestPositions(JToken db)
		{
			return ((string)db["best_positions"] ?? string.Empty).Split(',', StringSplitOptions.RemoveEmptyEntries).Select(int.Parse);
		}

		/// <summary>
		/// Sets each player's rating (the mean of attack and defence, plus one a level above 1) and, on the pitch, the
		/// chemistry of each formation link (one for the same club, one for the same nation); the team's rating is
		/// its starters' mean and the links bonus a tenth of their chemistry.
		/// </summary>
		public void RateTeam(Dictionary<string, object> team)
		{
			JToken form = Tuning.Get("formations_data").First(f => (string)f["id"] == (string)team["formation"]);
			JArray links = (JArray)form["playerLinks"];
			Dictionary<string, object> players = (Dictionary<string, object>)team["playerList"];
			Dictionary<long, JToken> db = new Dictionary<long, JToken>();
			Dictionary<long, Dictionary<string, object>> atPitch = new Dictionary<long, Dictionary<string, object>>();
			foreach (Dictionary<string, object> pl in players.Values.Cast<Dictionary<string, object>>())
			{
				db[Convert.ToInt64(pl["playerID"])] = Tuning.Get("player_db").First(x => (long)x["playerID"] == Convert.ToInt64(pl["playerDbID"]));
				atPitch[Convert.ToInt64(pl["pitchPosition"])] = pl;
			}
			double sum = 0, chemistry = 0;
			int starters = 0;
			foreach (Dictionary<string, object> pl in players.Values.Cast<Dictionary<string, object>>())
			{
				JToken d = db[Convert.ToInt64(pl["playerID"])];
				double rating = Math.Round(((double)d["attack_power"] + (double)d["defense_power"]) / 2, 1) + Convert.ToInt64(pl["level"]) - 1 + Convert.ToInt64(pl["positionBoost"]);
				pl["teamRating"] = rating;
				pl["nextTeamRating"] = rating + 1;
				long pitch = Convert.ToInt64(pl["pitchPosition"]);
				List<object> chem = new List<object>();
				if (pitch >= 1 && pitch <= links.Count)
				{
					foreach (int other in links[(int)pitch - 1]["links"].Values<int>())
					{
						Dictionary<string, object> o;
						long c = 0;
						if (atPitch.TryGetValue(other, out o))
						{
							JToken od = db[Convert.ToInt64(o["playerID"])];
							c = ((string)od["club"] == (string)d["club"] ? 1 : 0) + ((string)od["nation"] == (string)d["nation"] ? 1 : 0);
						}
						chem.Add(c);
						chemistry += c;
					}
					sum += rating;
					starters++;
				}
				pl["links"] = chem;
			}
			team["rating"] = starters > 0 ? Math.Round(sum / starters, 1) : 0.0;
			team["linksBonus"] = chemistry / 10;
		}
	}
}
