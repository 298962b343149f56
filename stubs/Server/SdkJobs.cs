// Game server stand-in: guilds (groups of type "guild"), the game-wide announcement and the shutdown push.
using System.Collections.Generic;
using System.Linq;
using Playground;

namespace GameServer
{
	public partial class Server
	{
		private const string GuildType = "guild";

		private string m_announcement;

		/// <summary>
		/// The data of a group join's reply: a guild created with "public" false takes no one.
		/// </summary>
		private Dictionary<string, object> GroupJoin(Group g, Player p)
		{
			if (g.Type == GuildType && false.Equals(g.Props.GetValueOrDefault("public")))
				return Failure("the guild is private");
			Join(g, p);
			return Success(g.Profile());
		}

		/// <summary>
		/// A group script request: the guild's "info" for its members.
		/// </summary>
		private RspGroupRequest GroupRequest(GameSession s, ReqGroupRequest r)
		{
			Group g;
			if (!m_groups.TryGetValue(r.Name ?? string.Empty, out g))
				return Failed<RspGroupRequest>(Error.GROUP_DOES_NOT_EXISTS);
			Dictionary<string, object> args = Tuning.Unpack(r.Data) as Dictionary<string, object> ?? new Dictionary<string, object>();
			if (r.Type != GuildType || g.Type != GuildType || (string)args.GetValueOrDefault("cmd") != "info")
			{
				System.Console.WriteLine("[server] unknown group request " + r.Type);
				return Failed<RspGroupRequest>(Error.GENERIC);
			}
			object data = !g.Members.Contains(s.Player.Key) ? Failure("not a member") : Success(new Dictionary<string, object>
			{
				{ "name", g.Name }, { "displayName", g.Props.GetValueOrDefault("displayName") }, { "members", g.Members.ToList() }
			});
			return new RspGroupRequest { Name = g.Name, Group = g.Payload(), Type = r.Type, Data = Tuning.Pack(data) };
		}

		/// <summary>
		/// The player's guild by its command: "getGuildName" answers the name of the guild the player is in.
		/// </summary>
		[ScriptRequest("guild")]
		private static object Guild(Server server, Player player, Dictionary<string, object> args)
		{
			if ((string)args.GetValueOrDefault("cmd") != "getGuildName")
				return Failure("unknown command");
			Group g;
			string name = player.Groups.FirstOrDefault(n => server.m_groups.TryGetValue(n, out g) && g.Type == GuildType);
			return name != null ? Success(name) : Failure("not in a guild");
		}

		/// <summary>
		/// A game-wide announcement {text}: kept in the game's profile and told to every player online.
		/// </summary>
		[GameScript("announce")]
		private static object Announce(Server server, Player player, Dictionary<string, object> args)
		{
			server.m_announcement = args.GetValueOrDefault("text") as string;
			if (server.m_announcement == null)
				return Failure("no text");
			server.ToAllOnline(CommType.MSG_GAME_ANNOUNCEMENT, new MsgGameAnnouncement { Announcement = server.m_announcement });
			server.ToAllOnline(CommType.MSG_GAME_UPDATE, new MsgGameUpdate { Game = server.GamePayload() });
			return Success(server.m_announcement);
		}

		private void ToAllOnline(CommType type, Thrift.Protocol.TBase msg)
		{
			foreach (Player p in m_players.Values)
				if (p.Session != null)
					p.Session.Send(type, 0, msg);
		}
	}
}
