// Game server stand-in: groups (create, join, leave, profile, listeners, messages, invites) and areas.
using System.Collections.Generic;
using System.Linq;
using Playground;

namespace GameServer
{
	public partial class Server
	{
		private class Group
		{
			public string Name;
			public string Type;
			public readonly List<long> Members = new List<long>();
			public Dictionary<string, object> Props = new Dictionary<string, object>();
			public readonly HashSet<GameSession> Listeners = new HashSet<GameSession>();

			public PayloadGroup Payload()
			{
				return new PayloadGroup
				{
					Base = new InfoGroup { Name = Name, Members = new List<long>(Members), Status = "open", Type = Type, Mode = GroupMode.OPEN },
					Props = Tuning.Pack(Props),
					Type = Type,
					Profile = Tuning.Pack(Profile())
				};
			}

			public Dictionary<string, object> Profile()
			{
				return new Dictionary<string, object> { { "name", Name }, { "type", Type }, { "members", (long)Members.Count } };
			}
		}

		private class Area
		{
			public string Name;
			public readonly SortedDictionary<int, List<AreaEntity>> Layers = new SortedDictionary<int, List<AreaEntity>>();
			public readonly HashSet<GameSession> Listeners = new HashSet<GameSession>();

			public List<AreaEntity> Layer(int layer)
			{
				List<AreaEntity> l;
				if (!Layers.TryGetValue(layer, out l))
					Layers[layer] = l = new List<AreaEntity>();
				return l;
			}

			public PayloadArea Payload()
			{
				List<List<AreaEntity>> incoming = new List<List<AreaEntity>>();
				for (int i = 0; Layers.Count > 0 && i <= Layers.Keys.Max(); i++)
					incoming.Add(new List<AreaEntity>(Layer(i)));
				return new PayloadArea { Base = new InfoArea { Name = Name }, Incoming = incoming };
			}
		}

		private readonly Dictionary<string, Group> m_groups = new Dictionary<string, Group>();
		private readonly Dictionary<string, Area> m_areas = new Dictionary<string, Area>();

		private void RegisterGroupRequests()
		{
			On<ReqGroupCreate, RspGroupCreate>(CommType.REQ_GROUP_CREATE, (s, r) =>
			{
				if (string.IsNullOrEmpty(r.Name) || m_groups.ContainsKey(r.Name))
					return Failed<RspGroupCreate>(Error.GENERIC);
				Group g = new Group { Name = r.Name, Type = r.Type, Props = Tuning.Unpack(r.Data) as Dictionary<string, object> ?? new Dictionary<string, object>() };
				m_groups[g.Name] = g;
				Join(g, s.Player);
				return new RspGroupCreate { Name = g.Name, Player = s.Player.Payload() };
			});
			On<ReqPlayerGroupJoin, RspPlayerGroupJoin>(CommType.REQ_PLAYER_GROUP_JOIN, (s, r) =>
			{
				Group g;
				if (!m_groups.TryGetValue(r.Name ?? string.Empty, out g))
					return Failed<RspPlayerGroupJoin>(Error.GROUP_DOES_NOT_EXISTS);
				return new RspPlayerGroupJoin { Name = g.Name, Data = Tuning.Pack(GroupJoin(g, s.Player)), Player = s.Player.Payload() };
			});
			On<ReqPlayerGroupLeave, RspPlayerGroupLeave>(CommType.REQ_PLAYER_GROUP_LEAVE, (s, r) =>
			{
				Group g;
				if (!m_groups.TryGetValue(r.Name ?? string.Empty, out g) || !g.Members.Contains(s.Player.Key))
					return Failed<RspPlayerGroupLeave>(Error.GROUP_DOES_NOT_EXISTS);
				g.Members.Remove(s.Player.Key);
				s.Player.Groups.Remove(g.Name);
				GroupChanged(g, CommType.MSG_PLAYER_GROUP_LEFT, s.Player);
				return new RspPlayerGroupLeave { Name = g.Name, Player = s.Player.Payload() };
			});
			On<ReqGroupProfile, RspGroupProfile>(CommType.REQ_GROUP_PROFILE, (s, r) =>
			{
				Group g;
				return m_groups.TryGetValue(r.Name ?? string.Empty, out g) ? new RspGroupProfile { Data = Tuning.Pack(g.Profile()) } : Failed<RspGroupProfile>(Error.GROUP_DOES_NOT_EXISTS);
			});
			On<ReqGroupSync, RspGroupSync>(CommType.REQ_GROUP_SYNC, (s, r) =>
			{
				Group g;
				return m_groups.TryGetValue(r.Name ?? string.Empty, out g) ? new RspGroupSync { Name = g.Name, Group = g.Payload() } : Failed<RspGroupSync>(Error.GROUP_DOES_NOT_EXISTS);
			});
			On<ReqGroupListenerRegister, RspGroupListenerRegister>(CommType.REQ_GROUP_LISTENER_REGISTER, (s, r) =>
			{
				Group g;
				if (!m_groups.TryGetValue(r.Name ?? string.Empty, out g))
					return Failed<RspGroupListenerRegister>(Error.GROUP_DOES_NOT_EXISTS);
				g.Listeners.Add(s);
				return new RspGroupListenerRegister { Name = g.Name, Group = g.Payload() };
			});
			On<ReqGroupListenerRegister, RspGroupListenerUnregister>(CommType.REQ_GROUP_LISTENER_UNREGISTER, (s, r) =>
			{
				Group g;
				if (!m_groups.TryGetValue(r.Name ?? string.Empty, out g))
					return Failed<RspGroupListenerUnregister>(Error.GROUP_DOES_NOT_EXISTS);
				g.Listeners.Remove(s);
				return new RspGroupListenerUnregister { Name = g.Name };
			});
			On<ReqGroupRequest, RspGroupRequest>(CommType.REQ_GROUP_REQUEST, GroupRequest);
			On<ReqGroupMessage>(CommType.MSG_GROUP_DISPATCH, (s, r) =>
			{
				Group g;
				if (m_groups.TryGetValue(r.Name ?? string.Empty, out g) && g.Members.Contains(s.Player.Key))
					foreach (GameSession l in g.Listeners)
						l.Send(CommType.MSG_GROUP_DISPATCH, 0, new MsgGroupDispatch { Name = g.Name, Type = r.Type, Data = r.Data });
			});
			On<ReqGroupInvite, RspGroupInvite>(CommType.MSG_GROUP_INVITE, (s, r) =>
			{
				Group g;
				Player to;
				if (!m_groups.TryGetValue(r.Name ?? string.Empty, out g))
					return Failed<RspGroupInvite>(Error.GROUP_DOES_NOT_EXISTS);
				if (!m_players.TryGetValue(r.PKey, out to))
					return Failed<RspGroupInvite>(Error.GENERIC);
				// The invitee hears it as a player dispatch "groupInvite" {group, from, data}.
				if (to.Session != null)
					to.Session.Send(CommType.MSG_PLAYER_DISPATCH, 0, new MsgPlayerDispatch { Type = "groupInvite", Data = Tuning.Pack(new Dictionary<string, object> { { "group", g.Name }, { "from", s.Player.Key }, { "data", Tuning.Unpack(r.Data) } }) });
				return new RspGroupInvite();
			}, CommType.RSP_GROUP_INVITE);

			On<ReqAreas, RspAreas>(CommType.REQ_AREAS, (s, r) => new RspAreas { Areas = m_areas.Keys.ToList() });
			On<ReqAreaListenerRegister, RspAreaListenerRegister>(CommType.REQ_AREA_LISTENER_REGISTER, (s, r) =>
			{
				Area a = FindArea(r.Name);
				a.Listeners.Add(s);
				return new RspAreaListenerRegister { Area = a.Payload() };
			});
			On<ReqAreaListenerUnregister, RspAreaListenerUnregister>(CommType.REQ_AREA_LISTENER_UNREGISTER, (s, r) =>
			{
				FindArea(r.Name).Listeners.Remove(s);
				return new RspAreaListenerUnregister();
			});
			On<ReqAreaListenerUpdate, RspAreaListenerUpdate>(CommType.REQ_AREA_LISTENER_UPDATE, (s, r) => new RspAreaListenerUpdate());
			On<ReqAreaSync, RspAreaSync>(CommType.REQ_AREA_SYNC, (s, r) => new RspAreaSync { Area = FindArea(r.Name).Payload() });
			On<ReqAreaEnter, RspAreaEnter>(CommType.REQ_AREA_ENTER, (s, r) =>
			{
				Area a = FindArea(r.Name);
				AreaEntity e = new AreaEntity { Key = s.Player.Key, Loc = r.Loc, Props = r.Data };
				a.Layer(r.Layer).RemoveAll(x => x.Key == e.Key);
				a.Layer(r.Layer).Add(e);
				if (!s.Player.Areas.Contains(a.Name))
					s.Player.Areas.Add(a.Name);
				foreach (GameSession l in a.Listeners)
					l.Send(CommType.MSG_AREA_ENTITY_ENTER, 0, new MsgAreaEntityEnter { Name = a.Name, Layer = r.Layer, Data = e });
				return new RspAreaEnter { Player = s.Player.Payload() };
			});
			On<ReqAreaExit, RspAreaExit>(CommType.REQ_AREA_EXIT, (s, r) =>
			{
				Area a = FindArea(r.Name);
				AreaEntity e = a.Layer(r.Layer).FirstOrDefault(x => x.Key == s.Player.Key);
				if (e == null)
					return Failed<RspAreaExit>(Error.INVALID_STATE);
				a.Layer(r.Layer).Remove(e);
				if (!a.Layers.Values.Any(l => l.Any(x => x.Key == s.Player.Key)))
					s.Player.Areas.Remove(a.Name);
				foreach (GameSession l in a.Listeners)
					l.Send(CommType.MSG_AREA_ENTITY_EXIT, 0, new MsgAreaEntityExit { Name = a.Name, Layer = r.Layer, Data = e });
				return new RspAreaExit { Player = s.Player.Payload() };
			});
			On<ReqAreaMove, RspAreaMove>(CommType.REQ_AREA_MOVE, (s, r) =>
			{
				Area a = FindArea(r.Name);
				AreaEntity e = a.Layer(r.Layer).FirstOrDefault(x => x.Key == s.Player.Key);
				if (e == null)
					return Failed<RspAreaMove>(Error.INVALID_STATE);
				byte[] src = e.Loc;
				e.Loc = r.Loc;
				foreach (GameSession l in a.Listeners)
					l.Send(CommType.MSG_AREA_ENTITY_MOVE, 0, new MsgAreaEntityMove { Name = a.Name, Layer = r.Layer, Data = e, SrcLoc = src });
				return new RspAreaMove { Player = s.Player.Payload() };
			});
			On<ReqAreaRequest, RspAreaRequest>(CommType.REQ_AREA_REQUEST, (s, r) =>
			{
				System.Console.WriteLine("[server] unknown area request " + r.Type);
				return Failed<RspAreaRequest>(Error.GENERIC);
			});
			On<ReqAreaMessage>(CommType.REQ_AREA_MESSAGE, (s, r) =>
			{
				Area a = FindArea(r.Name);
				foreach (GameSession l in a.Listeners)
					l.Send(CommType.MSG_AREA_DISPATCH, 0, new MsgAreaDispatch { Name = a.Name, Type = r.Type, Data = r.Data });
			});
		}

		private void Join(Group g, Player p)
		{
			if (g.Members.Contains(p.Key))
				return;
			g.Members.Add(p.Key);
			p.Groups.Add(g.Name);
			GroupChanged(g, CommType.MSG_PLAYER_GROUP_JOINED, p);
		}

		/// <summary>
		/// The other online members hear who joined or left; the listeners get the group as it is now.
		/// </summary>
		private void GroupChanged(Group g, CommType memberPush, Player who)
		{
			foreach (long key in g.Members)
			{
				Player m;
				if (key != who.Key && m_players.TryGetValue(key, out m) && m.Session != null)
				{
					if (memberPush == CommType.MSG_PLAYER_GROUP_JOINED)
						m.Session.Send(memberPush, 0, new MsgPlayerGroupJoined { Name = g.Name, PKey = who.Key });
					else
						m.Session.Send(memberPush, 0, new MsgPlayerGroupLeft { Name = g.Name, PKey = who.Key });
				}
			}
			foreach (GameSession l in g.Listeners)
				l.Send(CommType.MSG_GROUP_UPDATE, 0, new MsgGroupUpdate { Name = g.Name, Group = g.Payload() });
		}

		/// <summary>
		/// Areas come into being when first named.
		/// </summary>
		private Area FindArea(string name)
		{
			Area a;
			if (!m_areas.TryGetValue(name ?? string.Empty, out a))
				m_areas[name ?? string.Empty] = a = new Area { Name = name ?? string.Empty };
			return a;
		}
	}
}
