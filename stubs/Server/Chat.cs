// Game server stand-in: the chat socket, in the frame layout of ChatSerialize/ChatDeserialize.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.WebSockets;
using System.Text;
using System.Threading;
using System.Threading.Channels;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Http;
using Playground;

namespace GameServer
{
	public partial class Server
	{
		private class ChatSession
		{
			public readonly Channel<byte[]> Out = Channel.CreateUnbounded<byte[]>();
			public long Key;
			public string Name;
			public bool LoggedIn;
		}

		private class ChatLine
		{
			public long Time;
			public long Expires;
			public long Key;
			public string Name;
			public string Text;
			public byte[] Data;
			public long To;
		}

		private class Room
		{
			public readonly List<ChatSession> Members = new List<ChatSession>();
			public readonly List<ChatLine> Lines = new List<ChatLine>();
		}

		private readonly Dictionary<string, Room> m_rooms = new Dictionary<string, Room>();
		private readonly Dictionary<string, List<ChatLine>> m_channels = new Dictionary<string, List<ChatLine>>();
		private readonly List<ChatLine> m_privateLines = new List<ChatLine>();
		private readonly List<ChatSession> m_chatSessions = new List<ChatSession>();

		private async Task ServeChat(HttpContext ctx)
		{
			WebSocket ws = await ctx.WebSockets.AcceptWebSocketAsync();
			ChatSession s = new ChatSession();
			Task writer = Task.Run(async () =>
			{
				await foreach (byte[] f in s.Out.Reader.ReadAllAsync())
				{
					if (ws.State != WebSocketState.Open)
						break;
					await ws.SendAsync(f, WebSocketMessageType.Binary, true, CancellationToken.None);
				}
			});
			lock (m_lock)
				m_chatSessions.Add(s);
			try
			{
				byte[] frame;
				while ((frame = await Receive(ws)) != null)
				{
					lock (m_lock)
						OnChatFrame(s, frame);
				}
			}
			catch (WebSocketException) { }
			lock (m_lock)
			{
				m_chatSessions.Remove(s);
				foreach (KeyValuePair<string, Room> r in m_rooms.Where(r => r.Value.Members.Contains(s)).ToList())
					LeaveRoom(s, r.Key, r.Value);
			}
			s.Out.Writer.TryComplete();
			await writer;
			if (ws.State == WebSocketState.Open)
				await ws.CloseAsync(WebSocketCloseStatus.NormalClosure, null, CancellationToken.None);
		}

		private void OnChatFrame(ChatSession s, byte[] frame)
		{
			if (frame.Length < ChatSerialize.HeaderSize)
				return;
			BinaryReader r = new BinaryReader(new MemoryStream(frame, ChatSerialize.HeaderSize - 2, frame.Length - ChatSerialize.HeaderSize + 2));
			ushort type = r.ReadUInt16();
			if (type == (ushort)ChatRspType.LOGIN)
			{
				ushort id = r.ReadUInt16();
				long gKey = r.ReadInt64(), pKey = r.ReadInt64();
				string name = ReadString(r);
				s.LoggedIn = gKey == GameKey && m_players.ContainsKey(pKey);
				s.Key = pKey;
				s.Name = name;
				Reply(s, type, id, s.LoggedIn, null);
				return;
			}
			if (!s.LoggedIn)
			{
				if (type < (ushort)ChatMsgType.PM && type != (ushort)ChatRspType.LOGOUT)
					Reply(s, type, r.ReadUInt16(), false, null);
				return;
			}
			long now = Now();
			switch (type)
			{
				case (ushort)ChatRspType.LOGOUT:
					s.LoggedIn = false;
					foreach (KeyValuePair<string, Room> e in m_rooms.Where(e => e.Value.Members.Contains(s)).ToList())
						LeaveRoom(s, e.Key, e.Value);
					break;
				case (ushort)ChatRspType.GET_PM:
				case (ushort)ChatRspType.GET_PM_FROM:
				{
					ushort id = r.ReadUInt16();
					long from = type == (ushort)ChatRspType.GET_PM_FROM ? r.ReadInt64() : 0;
					List<ChatLine> lines = Live(m_privateLines, now).Where(l => (l.Key == s.Key || l.To == s.Key) && (from == 0 || l.Key == from || l.To == from)).ToList();
					Reply(s, type, id, true, w =>
					{
						w.Write((ushort)lines.Count);
						foreach (ChatLine l in lines)
						{
							w.Write((byte)(l.Key == s.Key ? 1 : 0));
							WriteLine(w, l, l.Key == s.Key ? l.To : l.Key);
						}
					});
					break;
				}
				case (ushort)ChatRspType.ROOM_JOIN:
				{
					ushort id = r.ReadUInt16();
					string name = ReadString(r);
					Room room;
					if (!m_rooms.TryGetValue(name, out room))
						m_rooms[name] = room = new Room();
					if (!room.Members.Contains(s))
					{
						foreach (ChatSession m in room.Members)
							m.Out.Writer.TryWrite(ChatSerialize.Frame((ushort)ChatMsgType.ROOM_JOIN, w => { ChatSerialize.WriteString(w, name); w.Write(s.Key); ChatSerialize.WriteString(w, s.Name); }));
						room.Members.Add(s);
					}
					Reply(s, type, id, true, w => { WritePlayers(w, room.Members); WriteLines(w, Live(room.Lines, now)); });
					break;
				}
				case (ushort)ChatRspType.ROOM_LEAVE:
				{
					ushort id = r.ReadUInt16();
					string name = ReadString(r);
					Room room;
					bool ok = m_rooms.TryGetValue(name, out room) && room.Members.Contains(s);
					if (ok)
						LeaveRoom(s, name, room);
					Reply(s, type, id, ok, null);
					break;
				}
				case (ushort)ChatRspType.GET_RM:
				case (ushort)ChatRspType.ROOM_MEMBERS:
				{
					ushort id = r.ReadUInt16();
					Room room;
					bool ok = m_rooms.TryGetValue(ReadString(r), out room);
					Reply(s, type, id, ok, w =>
					{
						if (type == (ushort)ChatRspType.GET_RM)
							WriteLines(w, Live(room.Lines, now));
						else
							WritePlayers(w, room.Members);
					});
					break;
				}
				case (ushort)ChatRspType.GET_CM:
				case (ushort)ChatRspType.CHANNEL_MEMBERS:
				{
					// A channel is a group: its members are the group's members signed in to the chat.
					ushort id = r.ReadUInt16();
					string name = ReadString(r);
					Group g;
					bool ok = m_groups.TryGetValue(name, out g) && g.Members.Contains(s.Key);
					Reply(s, type, id, ok, w =>
					{
						if (type == (ushort)ChatRspType.GET_CM)
							WriteLines(w, Live(ChannelLines(name), now));
						else
							WritePlayers(w, m_chatSessions.Where(c => c.LoggedIn && g.Members.Contains(c.Key)).ToList());
					});
					break;
				}
				case (ushort)ChatMsgType.RM:
				case (ushort)ChatMsgType.CM:
				{
					string name = ReadString(r);
					ChatLine l = ReadLine(r, s, now);
					IEnumerable<ChatSession> to;
					Room room;
					Group g;
					if (type == (ushort)ChatMsgType.RM && m_rooms.TryGetValue(name, out room) && room.Members.Contains(s))
					{
						room.Lines.Add(l);
						to = room.Members;
					}
					else if (type == (ushort)ChatMsgType.CM && m_groups.TryGetValue(name, out g) && g.Members.Contains(s.Key))
					{
						ChannelLines(name).Add(l);
						to = m_chatSessions.Where(c => c.LoggedIn && g.Members.Contains(c.Key));
					}
					else
						break;
					byte[] push = ChatSerialize.Frame(type, w => { ChatSerialize.WriteString(w, name); WriteLine(w, l, l.Key); });
					foreach (ChatSession m in to)
						m.Out.Writer.TryWrite(push);
					break;
				}
				case (ushort)ChatMsgType.PM:
				{
					long toKey = r.ReadInt64();
					ChatLine l = ReadLine(r, s, now);
					l.To = toKey;
					if (!m_players.ContainsKey(toKey))
						break;
					m_privateLines.Add(l);
					foreach (ChatSession m in m_chatSessions.Where(c => c.LoggedIn && (c.Key == toKey || c.Key == s.Key)))
					{
						bool sent = m.Key == s.Key;
						m.Out.Writer.TryWrite(ChatSerialize.Frame(type, w => { w.Write((byte)(sent ? 1 : 0)); WriteLine(w, l, sent ? l.To : l.Key); }));
					}
					break;
				}
			}
		}

		private void LeaveRoom(ChatSession s, string name, Room room)
		{
			room.Members.Remove(s);
			foreach (ChatSession m in room.Members)
				m.Out.Writer.TryWrite(ChatSerialize.Frame((ushort)ChatMsgType.ROOM_LEAVE, w => { ChatSerialize.WriteString(w, name); w.Write(s.Key); ChatSerialize.WriteString(w, s.Name); }));
		}

		private List<ChatLine> ChannelLines(string name)
		{
			List<ChatLine> l;
			if (!m_channels.TryGetValue(name, out l))
				m_channels[name] = l = new List<ChatLine>();
			return l;
		}

		private static IEnumerable<ChatLine> Live(List<ChatLine> lines, long now)
		{
			lines.RemoveAll(l => l.Expires > 0 && l.Time + l.Expires * 1000 < now);
			return lines;
		}

		private static void Reply(ChatSession s, ushort type, ushort id, bool ok, Action<BinaryWriter> body)
		{
			s.Out.Writer.TryWrite(ChatSerialize.Frame(type, w =>
			{
				w.Write(id);
				w.Write((byte)(ok ? 1 : 0));
				if (ok && body != null)
					body(w);
			}));
		}

		private static ChatLine ReadLine(BinaryReader r, ChatSession s, long now)
		{
			ChatLine l = new ChatLine { Time = now, Key = s.Key, Name = s.Name, Text = ReadString(r) };
			l.Data = r.ReadBytes(r.ReadUInt16());
			l.Expires = r.ReadInt32();
			return l;
		}

		private string NameOf(long key)
		{
			Player p;
			return m_players.TryGetValue(key, out p) ? p.Name : string.Empty;
		}

		/// <summary>
		/// A NamedMessage; for a private message "who" is the other party.
		/// </summary>
		private void WriteLine(BinaryWriter w, ChatLine l, long who)
		{
			w.Write((ulong)l.Time);
			w.Write(who);
			ChatSerialize.WriteString(w, who == l.Key ? l.Name : NameOf(who));
			ChatSerialize.WriteString(w, l.Text);
			ChatSerialize.WriteBytes(w, l.Data);
		}

		private void WriteLines(BinaryWriter w, IEnumerable<ChatLine> lines)
		{
			List<ChatLine> list = lines.ToList();
			w.Write((ushort)list.Count);
			foreach (ChatLine l in list)
				WriteLine(w, l, l.Key);
		}

		private static void WritePlayers(BinaryWriter w, List<ChatSession> players)
		{
			w.Write((ushort)players.Count);
			foreach (ChatSession p in players)
			{
				w.Write(p.Key);
				ChatSerialize.WriteString(w, p.Name);
			}
		}

		private static string ReadString(BinaryReader r)
		{
			return Encoding.UTF8.GetString(r.ReadBytes(r.ReadUInt16()));
		}
	}
}
