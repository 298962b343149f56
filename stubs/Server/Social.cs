// Game server stand-in: another player's profile, as the leaderboard's visit asks for it.
using System;
using System.Collections.Generic;
using Newtonsoft.Json.Linq;

namespace GameServer
{
	public partial class Server
	{
		/// <summary>
		/// The profile UserProfile reads: the games record, team, league record, stadium
		/// and coach building levels, and the hired coaches by id with their level and learned skills.
		/// </summary>
		[ScriptRequest("getPlayerProfile")]
		private static object GetPlayerProfile(Server s, Player p, Dictionary<string, object> args)
		{
			Player o = s.FindPlayer(Convert.ToInt64(args.GetValueOrDefault("playerId")));
			if (o == null)
				return Failure("no such player");
			Dictionary<string, object> coaches = new Dictionary<string, object>();
			foreach (JProperty c in ((JObject)s.Tuning.Get("coaches")).Properties())
			{
				Dictionary<string, object> coach = o.Map(c.Name);
				if (coach != null)
					coaches[c.Name] = new Dictionary<string, object> { { "level", coach["level"] }, { "skills", coach.GetValueOrDefault("skills") ?? new List<object>() } };
			}
			return Success(new Dictionary<string, object>
			{
				{ "name", o.Name }, { "level", o.Long("level") }, { "gamesPlayed", o.Long("gamesPlayed") }, { "gamesWon", o.Long("gamesWon") },
				{ "gamesDraw", o.Long("gamesDraw") }, { "gamesLose", o.Long("gamesLose") },
				{ "team", o["team"] }, { "league", o["league"] }, { "stadium", o.Long("stadium") }, { "coachBuilding", o.Long("coachBuilding") },
				{ "coaches", coaches }
			});
		}
	}
}
