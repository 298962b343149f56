// Game server stand-in: the game socket (ServiceManager's frames, Thrift compact structs) and its requests.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.WebSockets;
using System.Threading;
using System.Threading.Channels;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Http;
using Newtonsoft.Json.Linq;
using Playground;
using Playground.Common;
using Playground.Transport;
using Thrift.Protocol;
using Thrift.Transport;

namespace GameServer
{
	/// <summary>
	/// One game-socket connection. Frames are sent in order by one writer.
	/// </summary>
	public class GameSession
	{
		private readonly Channel<byte[]> m_out = Channel.CreateUnbounded<byte[]>();
		public Player Player;
		public WebSocket Socket;

		public void Send(CommType type, ushort reqId, TBase body)
		{
			m_out.Writer.TryWrite(ServiceManager.WriteFrame((int)type, reqId, body));
		}

		public void Close()
		{
			m_out.Writer.TryComplete();
		}

		public async Task WriteLoop()
		{
			await foreach (byte[] frame in m_out.Reader.ReadAllAsync())
			{
				if (Socket.State != WebSocketState.Open)
					break;
				await Socket.SendAsync(frame, WebSocketMessageType.Binary, true, CancellationToken.None);
			}
			if (Socket.State == WebSocketState.Open)
				await Socket.CloseAsync(WebSocketCloseStatus.NormalClosure, null, CancellationToken.None);
		}
	}

	public partial class Server
	{
		private delegate void FrameHandler(GameSession s, byte[] frame, int offset, ushort reqId);

		private readonly Dictionary<int, FrameHandler> m_gameRequests = new Dictionary<int, FrameHandler>();

		private async Task ServeGame(HttpContext ctx)
		{
			string protocol = ctx.WebSockets.WebSocketRequestedProtocols.FirstOrDefault();
			GameSession s = new GameSession { Socket = await ctx.WebSockets.AcceptWebSocketAsync(protocol) };
			Task writer = s.WriteLoop();
			try
			{
				byte[] frame;
				while ((frame = await Receive(s.Socket)) != null)
				{
					lock (m_lock)
						OnFrame(s, frame);
				}
			}
			catch (WebSocketException) { }
			lock (m_lock)
			{
				if (s.Player != null && s.Player.Session == s)
					s.Player.Session = null;
			}
			s.Close();
			await writer;
		}

		/// <summary>
		/// One whole binary message, or null when the peer closed.
		/// </summary>
		public static async Task<byte[]> Receive(WebSocket ws)
		{
			byte[] buf = new byte[8192];
			System.IO.MemoryStream ms = new System.IO.MemoryStream();
			while (true)
			{
				WebSocketReceiveResult r = await ws.ReceiveAsync(buf, CancellationToken.None);
				if (r.MessageType == WebSocketMessageType.Close)
					return null;
				ms.Write(buf, 0, r.Count);
				if (r.EndOfMessage)
					return ms.ToArray();
			}
		}

		private void OnFrame(GameSession s, byte[] frame)
		{
			if (frame.Length < ServiceManager.HeaderSize)
				return;
			int type;
			ushort reqId;
			int offset = ServiceManager.ReadHeader(frame, out type, out reqId);
			FrameHandler h;
			if (m_gameRequests.TryGetValue(type, out h))
				h(s, frame, offset, reqId);
			else
				Console.WriteLine("[server] unknown game-socket message " + (CommType)type);
		}

		/// <summary>
		/// Registers the handler of a request. Its reply goes back as the next CommType (or rspType) with the
		/// request's id, only when the client waits for one (id not 0). Before login, and when the handler throws, the
		/// reply is an empty TRsp with an error in Results.
		/// </summary>
		private void On<TReq, TRsp>(CommType type, Func<GameSession, TReq, TRsp> handler, CommType rspType = 0, bool needsLogin = true)
			where TReq : TBase, new() where TRsp : ThriftStruct, new()
		{
			m_gameRequests[(int)type] = (s, frame, offset, reqId) =>
			{
				TReq req = TMemoryBuffer.DeSerialize<TReq>(new TCompactProtocol(new TMemoryBuffer(frame, offset)));
				TRsp rsp;
				if (needsLogin && s.Player == null)
					rsp = Failed<TRsp>(Error.PLAYER_LOGIN_FAILED);
				else
				{
					try { rsp = handler(s, req); }
					catch (Exception e)
					{
						Console.WriteLine("[server] " + type + " failed: " + e);
						rsp = Failed<TRsp>(Error.GENERIC);
					}
				}
				if (rsp != null && reqId != 0)
					s.Send(rspType != 0 ? rspType : type + 1, reqId, rsp);
			};
		}

		/// <summary>
		/// Registers a message: no reply.
		/// </summary>
		private void On<TReq>(CommType type, Action<GameSession, TReq> handler) where TReq : TBase, new()
		{
			On<TReq, RspSysInfo>(type, (s, req) => { handler(s, req); return null; });
		}

		public static TRsp Failed<TRsp>(Error err) where TRsp : ThriftStruct, new()
		{
			TRsp rsp = new TRsp();
			typeof(TRsp).GetField("Results").SetValue(rsp, err);
			return rsp;
		}

		private void RegisterGameRequests()
		{
			On<ReqSysInfo, RspSysInfo>(CommType.REQ_SYS_INFO, (s, r) => new RspSysInfo { Vsn = "stand-in 1" }, needsLogin: false);
			On<ReqSysClockSync, RspSysClockSync>(CommType.REQ_SYS_CLOCK_SYNC, (s, r) => new RspSysClockSync { Delta = Now() - r.Time }, needsLogin: false);

			On<ReqPlayerLogin, RspPlayerLogin>(CommType.REQ_PLAYER_LOGIN, Login, needsLogin: false);
			On<ReqPlayerLogout>(CommType.REQ_PLAYER_LOGOUT, (s, r) => { s.Player.Session = null; s.Player = null; });
			On<ReqPlayerProfile, RspPlayerProfile>(CommType.REQ_PLAYER_PROFILE, (s, r) =>
			{
				Player p;
				if (!m_players.TryGetValue(r.PKey, out p))
					return Failed<RspPlayerProfile>(Error.GENERIC);
				return new RspPlayerProfile { Data = Tuning.Pack(p.Profile()) };
			});
			On<ReqPlayerNameSet, RspPlayerNameSet>(CommType.REQ_PLAYER_NAME_SET, (s, r) =>
			{
				if (string.IsNullOrWhiteSpace(r.Name))
					return Failed<RspPlayerNameSet>(Error.GENERIC);
				s.Player.Name = r.Name.Trim();
				return new RspPlayerNameSet { Name = s.Player.Name };
			});
			On<ReqPlayerRequest, RspPlayerRequest>(CommType.REQ_PLAYER_REQUEST, (s, r) =>
			{
				ScriptHandler h;
				if (!m_scriptRequests.TryGetValue(r.Type ?? string.Empty, out h))
				{
					Console.WriteLine("[server] unknown script request " + r.Type);
					return Failed<RspPlayerRequest>(Error.GENERIC);
				}
				object data = h(this, s.Player, Tuning.Unpack(r.Data) as Dictionary<string, object> ?? new Dictionary<string, object>());
				return new RspPlayerRequest { Type = r.Type, Data = Tuning.Pack(data), Player = s.Player.Payload() };
			});
			On<ReqPlayerMessage>(CommType.REQ_PLAYER_MESSAGE, (s, r) =>
			{
				MessageHandler h;
				if (!m_scriptMessages.TryGetValue(r.Type ?? string.Empty, out h))
				{
					Console.WriteLine("[server] unknown script message " + r.Type);
					return;
				}
				h(this, s.Player, Tuning.Unpack(r.Data));
				// A message has no reply, so the changed props come as an update.
				s.Send(CommType.MSG_PLAYER_UPDATE, 0, new MsgPlayerUpdate { Player = s.Player.Payload() });
			});
			On<ReqBankPurchaseCurrency, RspBankPurchaseCurrency>(CommType.REQ_BANK_PURCHASE_CURRENCY, (s, r) =>
			{
				Error err = Purchase(s.Player, r.Item, r.Payload);
				return err != Error.NONE ? Failed<RspBankPurchaseCurrency>(err) : new RspBankPurchaseCurrency { Player = s.Player.Payload() };
			});

			On<ReqGameProfile, RspGameProfile>(CommType.REQ_GAME_PROFILE, (s, r) => new RspGameProfile { Game = GamePayload() });
			On<ReqGameRequest, RspGameRequest>(CommType.REQ_GAME_REQUEST, (s, r) =>
			{
				ScriptHandler h;
				if (!m_gameScripts.TryGetValue(r.Type ?? string.Empty, out h))
				{
					Console.WriteLine("[server] unknown game request " + r.Type);
					return Failed<RspGameRequest>(Error.GENERIC);
				}
				object data = h(this, s.Player, Tuning.Unpack(r.Data) as Dictionary<string, object> ?? new Dictionary<string, object>());
				return new RspGameRequest { Type = r.Type, Data = Tuning.Pack(data), Game = GamePayload() };
			});
			On<ReqGameMessage>(CommType.MSG_GAME_DISPATCH, (s, r) =>
			{
				ScriptHandler h;
				if (m_gameScripts.TryGetValue(r.Type ?? string.Empty, out h))
					h(this, s.Player, Tuning.Unpack(r.Data) as Dictionary<string, object> ?? new Dictionary<string, object>());
				else
					Console.WriteLine("[server] unknown game message " + r.Type);
			});

			RegisterGroupRequests();
			RegisterMailAndBoards();
		}

		private RspPlayerLogin Login(GameSession s, ReqPlayerLogin r)
		{
			Player p;
			if (r.GKey != GameKey || !m_players.TryGetValue(r.PKey, out p) || p.Token == null || p.Token != r.Token)
				return Failed<RspPlayerLogin>(Error.PLAYER_LOGIN_FAILED);
			if (p.Session != null && p.Session != s)
			{
				// Signed in again elsewhere: the older connection is told why and closed.
				p.Session.Send(CommType.MSG_SYS_ERROR, 0, new MsgSysError { Results = Error.NET_DISCONNECT_OTHER_DEVICE, Data = "signed in on another device" });
				p.Session.Player = null;
				p.Session.Close();
			}
			p.Session = s;
			s.Player = p;
			EndEvents();
			DirectTransfers(p);
			return new RspPlayerLogin { Time = Now(), Player = p.Payload(), Mailbox = MailboxInfo(p) };
		}

		private PayloadGame GamePayload()
		{
			return new PayloadGame { Base = new InfoGame { GKey = GameKey }, Profile = Tuning.Pack(new Dictionary<string, object> { { "players", (long)m_players.Count }, { "announcement", m_announcement } }) };
		}

		private readonly HashSet<string> m_transactions = new HashSet<string>();

		/// <summary>
		/// Credits a bank product when the store receipt names a transaction not seen before and this product's store
		/// id; anything else (an unpaid purchase has no such receipt) fails.
		/// </summary>
		private Error Purchase(Player p, string item, string receipt)
		{
			JToken product = Tuning.Get("bank")["currency"].FirstOrDefault(x => (string)x["name"] == item);
			JObject r;
			try { r = JObject.Parse(receipt ?? string.Empty); }
			catch (Exception) { return Error.GENERIC; }
			string transaction = (string)r["TransactionID"];
			if (product == null || string.IsNullOrEmpty(transaction) || m_transactions.Contains(transaction))
				return Error.GENERIC;
			if (!product["platform"].Children<JProperty>().Any(x => (string)x.Value["id"] == (string)r["Payload"]))
				return Error.GENERIC;
			m_transactions.Add(transaction);
			p.Add("fury_points", (long)product["amount"]);
			return Error.NONE;
		}
	}
}
