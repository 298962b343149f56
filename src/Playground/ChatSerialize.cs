// Chat-socket framing (one binary WebSocket message carries one frame; numbers little-endian; str = [u16 byte
// length][UTF-8]; bytes = [u16 length][data]):
//   [u16 frame length, header included][u16 0][16 bytes, zero][u16 chat type][body]
// Client -> server bodies, by chat type:
//   LOGIN [u16 reqId][i64 gKey][i64 pKey][str name]          LOGOUT, GET_PM [u16 reqId]
//   GET_PM_FROM [u16 reqId][i64 from pKey]
//   ROOM_JOIN, ROOM_LEAVE, GET_RM, ROOM_MEMBERS, GET_CM, CHANNEL_MEMBERS [u16 reqId][str room or channel]
//   RM, CM [str room or channel][str text][bytes data][i32 expires, seconds]
//   PM [i64 to pKey][str text][bytes data][i32 expires]
// Server -> client: a reply has its request's chat type and body [u16 reqId][u8 status, 1 = ok], then if ok:
//   GET_PM, GET_PM_FROM: PrivateMessages; GET_RM, GET_CM: NamedMessages; ROOM_MEMBERS, CHANNEL_MEMBERS: Players;
//   ROOM_JOIN: Players then NamedMessages; LOGIN, ROOM_LEAVE: nothing. LOGOUT has no reply.
// Pushes: PM [u8 1 if sent by this player][NamedMessage]; RM, CM [str room or channel][NamedMessage];
//   ROOM_JOIN, ROOM_LEAVE [str room][i64 pKey][str name].
// NamedMessage = [u64 time, ms since epoch][i64 pKey][str name][str text][bytes data]; for a private message the
// player is the other party. NamedMessages = [u16 count][NamedMessage...]; PrivateMessages = [u16 count]
// [u8 sent][NamedMessage]...; Players = [u16 count][i64 pKey][str name]...
using System.IO;
using System.Text;
using Playground.Utils;

namespace Playground
{
	public class ChatPlayer
	{
		public ChatPlayer(string name, long key)
		{
			Name = name;
			Key = key;
		}

		public string Name { get; private set; }
		public long Key { get; private set; }
	}

	public class ChatMsg
	{
		public ulong Time;
		public ChatPlayer Player;
		public string Text;
		public byte[] Data;
		public bool Sent;
	}

	public static class ChatSerialize
	{
		public const int HeaderSize = 22;

		public static byte[] Frame(ushort chatType, System.Action<BinaryWriter> body)
		{
			MemoryStream ms = new MemoryStream();
			BinaryWriter w = new BinaryWriter(ms);
			w.Write((ushort)0);
			w.Write((ushort)0);
			w.Write(new byte[16]);
			w.Write(chatType);
			body(w);
			byte[] frame = ms.ToArray();
			frame[0] = (byte)frame.Length;
			frame[1] = (byte)(frame.Length >> 8);
			return frame;
		}

		public static void WriteString(BinaryWriter w, string s)
		{
			byte[] b = Encoding.UTF8.GetBytes(s ?? string.Empty);
			w.Write((ushort)b.Length);
			w.Write(b);
		}

		public static void WriteBytes(BinaryWriter w, byte[] b)
		{
			b = b ?? new byte[0];
			w.Write((ushort)b.Length);
			w.Write(b);
		}

		public static byte[] Login(ushort reqId, long gKey, long pKey, string name)
		{
			return Frame((ushort)ChatRspType.LOGIN, w => { w.Write(reqId); w.Write(gKey); w.Write(pKey); WriteString(w, name); });
		}

		public static byte[] Logout(ushort reqId)
		{
			return Frame((ushort)ChatRspType.LOGOUT, w => w.Write(reqId));
		}

		public static byte[] RoomJoin(ushort reqId, string room) { return Named(ChatRspType.ROOM_JOIN, reqId, room); }
		public static byte[] RoomLeave(ushort reqId, string room) { return Named(ChatRspType.ROOM_LEAVE, reqId, room); }
		public static byte[] GetRoomMessages(ushort reqId, string room) { return Named(ChatRspType.GET_RM, reqId, room); }
		public static byte[] GetRoomMembers(ushort reqId, string room) { return Named(ChatRspType.ROOM_MEMBERS, reqId, room); }
		public static byte[] GetChannelMessages(ushort reqId, string channel) { return Named(ChatRspType.GET_CM, reqId, channel); }
		public static byte[] GetChannelMembers(ushort reqId, string channel) { return Named(ChatRspType.CHANNEL_MEMBERS, reqId, channel); }

		public static byte[] GetPrivateMessages(ushort reqId)
		{
			return Frame((ushort)ChatRspType.GET_PM, w => w.Write(reqId));
		}

		public static byte[] GetPrivateMessages(long from, ushort reqId)
		{
			return Frame((ushort)ChatRspType.GET_PM_FROM, w => { w.Write(reqId); w.Write(from); });
		}

		public static byte[] RoomMessage(string room, string msg, byte[] data, int expires)
		{
			return Frame((ushort)ChatMsgType.RM, w => { WriteString(w, room); WriteString(w, msg); WriteBytes(w, data); w.Write(expires); });
		}

		public static byte[] ChannelMessage(string channel, string msg, byte[] data, int expires)
		{
			return Frame((ushort)ChatMsgType.CM, w => { WriteString(w, channel); WriteString(w, msg); WriteBytes(w, data); w.Write(expires); });
		}

		public static byte[] PrivateMessage(long to, string msg, byte[] data, int expires)
		{
			return Frame((ushort)ChatMsgType.PM, w => { w.Write(to); WriteString(w, msg); WriteBytes(w, data); w.Write(expires); });
		}

		private static byte[] Named(ChatRspType type, ushort reqId, string name)
		{
			return Frame((ushort)type, w => { w.Write(reqId); WriteString(w, name); });
		}
	}

	public static class ChatDeserialize
	{
		public static ChatMsg NamedMessage(byte[] data, bool sent, ref int offset)
		{
			ChatMsg msg = new ChatMsg();
			msg.Sent = sent;
			msg.Time = (ulong)Convert.ToLong(data, offset);
			offset += 8;
			long key = Convert.ToLong(data, offset);
			offset += 8;
			msg.Player = new ChatPlayer(ReadString(data, ref offset), key);
			msg.Text = ReadString(data, ref offset);
			int len = Convert.ToUInt16(data, offset);
			offset += 2;
			msg.Data = new byte[len];
			System.Array.Copy(data, offset, msg.Data, 0, len);
			offset += len;
			return msg;
		}

		public static ChatMsg[] NamedMessages(byte[] data, ref int offset)
		{
			ChatMsg[] msgs = new ChatMsg[Count(data, ref offset)];
			for (int i = 0; i < msgs.Length; i++)
				msgs[i] = NamedMessage(data, false, ref offset);
			return msgs;
		}

		public static ChatMsg[] PrivateMessages(byte[] data, ref int offset)
		{
			ChatMsg[] msgs = new ChatMsg[Count(data, ref offset)];
			for (int i = 0; i < msgs.Length; i++) {
				bool sent = data[offset++] == 1;
				msgs[i] = NamedMessage(data, sent, ref offset);
			}
			return msgs;
		}

		public static ChatPlayer[] Players(byte[] data, ref int offset)
		{
			ChatPlayer[] players = new ChatPlayer[Count(data, ref offset)];
			for (int i = 0; i < players.Length; i++) {
				long key = Convert.ToLong(data, offset);
				offset += 8;
				players[i] = new ChatPlayer(ReadString(data, ref offset), key);
			}
			return players;
		}

		private static int Count(byte[] data, ref int offset)
		{
			int n = Convert.ToUInt16(data, offset);
			offset += 2;
			return n;
		}

		private static string ReadString(byte[] data, ref int offset)
		{
			int len = Convert.ToUInt16(data, offset);
			offset += 2;
			string s = Encoding.UTF8.GetString(data, offset, len);
			offset += len;
			return s;
		}
	}
}
