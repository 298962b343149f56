// Game server stand-in: the events of the "events" tuning: joining, rank and size, the end with its prizes, claiming.
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace GameServer
{
	/// <summary>
	/// A player who joined an event holds the prop &lt;eventId&gt; {gamesPlayed, score, startTime, endTime} for the event's
	/// current cycle. When the cycle has ended the entries are ranked (score, then games played, then who joined
	/// first) and each becomes a record in the player's "event_prizes", with the prize of its rank to claim.
	/// </summary>
	public partial class Server
	{
		private const int EventWinnersShown = 3;

		/// <summary>
		/// The event's current cycle {join, start, end} in ms, reckoned from the tuning as the client's EventInstance
		/// does: a one-off event, or one whose first start is ahead, keeps its catalogue dates; a repeating one moves
		/// on by joinDelay + delay + duration once a cycle is over, while repeats remain.
		/// </summary>
		public static long[] EventWindow(JToken ev, long now)
		{
			long join = (long)ev["joinTime"], joinDelay = (long)ev["joinDelay"], duration = (long)ev["duration"];
			long repeat = (long)ev["repeatCount"];
			if (repeat != 0 && join + joinDelay <= now)
			{
				long cycle = joinDelay + (long)ev["delay"] + duration;
				long count = (now - join) / cycle;
				if (repeat != -1)
					count = Math.Min(count, repeat);
				join += cycle * count;
				if (now - join > joinDelay + duration && (repeat == -1 || count < repeat))
					join += cycle;
			}
			return new[] { join, join + joinDelay, join + joinDelay + duration };
		}

		/// <summary>
		/// Pays the entry price once the event's join has opened and before its end, if there is room and the
		/// player passes every entry filter.
		/// </summary>
		[ScriptRequest("joinEvent")]
		private static object JoinEvent(Server s, Player p, Dictionary<string, object> args)
		{
			s.EndEvents();
			string id = args.GetValueOrDefault("eventId") as string ?? string.Empty;
			JToken ev = s.Tuning.Get("events")[id];
			if (ev == null)
				return Failure("no event " + id);
			if (p.Map(id) != null)
				return Failure("you have already joined " + (string)ev["title"]);
			long now = Now();
			long[] window = EventWindow(ev, now);
			if (now < window[0] || now >= window[2])
				return Failure((string)ev["title"] + " is not open");
			if (s.EventField(id, window[2]).Count >= (long)ev["maxPlayers"])
				return Failure((string)ev["title"] + " is full");
			foreach (JToken filter in ev["entryFilters"])
			{
				double value = s.FilterValue(p, (string)filter["type"]);
				if (value < (double)filter["min"] || value > (double)filter["max"])
					return Failure((string)ev["title"] + " is not open to your " + ((string)filter["type"]).Replace('_', ' '));
			}
			if (!p.Add((string)ev["currency"], -(long)ev["entryPrice"]))
				return Failure("not enough " + (string)ev["currency"]);
			p[id] = new Dictionary<string, object> { { "gamesPlayed", 0L }, { "score", 0L }, { "startTime", window[1] }, { "endTime", window[2] } };
			return Success(new Dictionary<string, object> { { "gamesPlayed", 0L } });
		}

		/// <summary>
		/// The player's rank in the event and the number of players in it; an entry whose event has ended gives its
		/// final rank and is then turned into its prize record.
		/// </summary>
		[ScriptRequest("getEventInfo")]
		private static object GetEventInfo(Server s, Player p, Dictionary<string, object> args)
		{
			string id = args.GetValueOrDefault("eventId") as string ?? string.Empty;
			Dictionary<string, object> entry = p.Map(id);
			if (entry == null)
				return Failure("you have not joined " + id);
			List<Player> field = s.EventField(id, Convert.ToInt64(entry["endTime"]));
			s.EndEvents();
			return Success(new Dictionary<string, object> { { "rank", (long)field.IndexOf(p) + 1 }, { "size", (long)field.Count } });
		}

		/// <summary>
		/// Credits the items of a prize record (by its key in "event_prizes") and removes the record.
		/// </summary>
		[ScriptRequest("claimEventPrize")]
		private static object ClaimEventPrize(Server s, Player p, Dictionary<string, object> args)
		{
			s.EndEvents();
			string key = args.GetValueOrDefault("eventId") as string ?? string.Empty;
			Dictionary<string, object> prizes = p.Map("event_prizes");
			Dictionary<string, object> record = prizes != null ? prizes.GetValueOrDefault(key) as Dictionary<string, object> : null;
			if (record == null)
				return Failure("no prize " + key);
			Dictionary<string, object> prize = record["prize"] as Dictionary<string, object>;
			if (prize != null)
				foreach (Dictionary<string, object> item in ((List<object>)prize["items"]).Cast<Dictionary<string, object>>())
					p.Add((string)item["id"], Convert.ToInt64(item["value"]));
			prizes.Remove(key);
			return Success();
		}

		/// <summary>
		/// The players of one cycle of an event (the one ending at endTime), best first.
		/// </summary>
		private List<Player> EventField(string id, long endTime)
		{
			return m_players.Values.Where(x => x.Map(id) != null && Convert.ToInt64(x.Map(id)["endTime"]) == endTime)
				.OrderByDescending(x => Convert.ToInt64(x.Map(id)["score"])).ThenByDescending(x => Convert.ToInt64(x.Map(id)["gamesPlayed"]))
				.ThenBy(x => x.Key).ToList();
		}

		/// <summary>
		/// Ends every entry whose cycle is over: its player gets the prize record and loses the entry, and a match of
		/// that event still in the player's session is dropped.
		/// </summary>
		public void EndEvents()
		{
			long now = Now();
			foreach (JProperty ev in ((JObject)Tuning.Get("events")).Properties())
			{
				string id = ev.Name;
				foreach (long endTime in m_players.Values.Where(x => x.Map(id) != null).Select(x => Convert.ToInt64(x.Map(id)["endTime"])).Where(t => t <= now).Distinct().ToList())
				{
					List<Player> field = EventField(id, endTime);
					List<object> winners = field.Take(EventWinnersShown).Select(x => (object)EventPlayer(x, id, field)).ToList();
					foreach (Player p in field)
					{
						long rank = field.IndexOf(p) + 1;
						JToken prize = ev.Value["prizes"].FirstOrDefault(x => (long)x["minRank"] <= rank && rank <= (long)x["maxRank"]);
						Dictionary<string, object> entry = p.Map(id);
						Dictionary<string, object> prizes = p.Map("event_prizes") ?? new Dictionary<string, object>();
						prizes[id + "_" + endTime] = new Dictionary<string, object>
						{
							{ "id", id }, { "title", (string)ev.Value["title"] }, { "gamesPlayed", entry["gamesPlayed"] },
							{ "matches", (long)ev.Value["matches"] }, { "startTime", entry["startTime"] }, { "endTime", endTime },
							{ "prize", prize != null ? Tuning.Plain(prize) : null }, { "winners", winners },
							{ "playerRank", EventPlayer(p, id, field) }, { "numPlayers", (long)field.Count },
							{ "eventTier", (string)ev.Value["eventTier"] }
						};
						p["event_prizes"] = prizes;
						p[id] = null;
						Dictionary<string, object> challenge = p.Map("session") != null ? p.Map("session").GetValueOrDefault("challenge") as Dictionary<string, object> : null;
						if (challenge != null && challenge.GetValueOrDefault("eventId") as string == id)
							p["session"] = null;
					}
				}
			}
		}

		private static Dictionary<string, object> EventPlayer(Player p, string id, List<Player> field)
		{
			return new Dictionary<string, object> { { "name", p.Name }, { "score", p.Map(id)["score"] }, { "rank", (long)field.IndexOf(p) + 1 } };
		}

		/// <summary>
		/// What an entry filter compares with its min and max: the league's place from the first league (1 on), the
		/// tier (the PlayerStatus of the xp level), the most starters of one nation, the xp level, the lowest rating
		/// of a starter.
		/// </summary>
		private double FilterValue(Player p, string type)
		{
			Dictionary<string, object> players = (Dictionary<string, object>)p.Map("team")["playerList"];
			List<Dictionary<string, object>> starters = players.Values.Cast<Dictionary<string, object>>()
				.Where(x => Convert.ToInt64(x["pitchPosition"]) >= 1 && Convert.ToInt64(x["pitchPosition"]) <= 11).ToList();
			switch (type)
			{
				case "league":
					return LeagueRank((string)p.Map("league")["name"]) + 1;
				case "tier":
					return (int)Enum.Parse<PlayerStatus>((string)Tuning.Get("xpLevels")[p.Long("level").ToString()]["status"]);
				case "nation":
					return starters.GroupBy(x => (string)Tuning.Get("player_db").First(d => (long)d["playerID"] == Convert.ToInt64(x["playerDbID"]))["nation"]).Max(g => g.Count());
				case "xp_level":
					return p.Long("level");
				default:
					return starters.Min(x => Convert.ToDouble(x["teamRating"]));
			}
		}
	}
}
