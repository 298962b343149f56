using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Security;
using System.Net.Sockets;
using System.Net.WebSockets;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using MsgPack;
using Playground;
using Playground.App;
using Playground.Transport;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
	// Manager's session states against a small in-process backend on 127.0.0.1: sign-in over HTTPS (443) and the game
	// socket (8089) answering login, game sync and clock sync.
	public class SdkManagerTests : IPlaygroundDelegate, IDisposable
	{
		readonly List<string> mEvents = new List<string>();
		readonly CancellationTokenSource mStop = new CancellationTokenSource();
		readonly TcpListener mHttps = new TcpListener(IPAddress.Loopback, 443);
		readonly HttpListener mWs = new HttpListener();
		volatile WebSocket mSocket;
		int mLogins;

		public void OnPlaygroundReady() { mEvents.Add("ready"); }
		public void OnPlaygroundDisconnect(Error err) { mEvents.Add("disconnect:" + err); }
		public void OnPlaygroundError(Error err) { mEvents.Add("error:" + err); }
		public void OnPlaygroundShutdown(Error err) { mEvents.Add("shutdown:" + err); }

		public SdkManagerTests()
		{
			EngineLoop.Reset();
			ThreadQueue.Initialize();
			var rsa = RSA.Create(2048);
			var cert = new CertificateRequest("CN=127.0.0.1", rsa, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1)
				.CreateSelfSigned(DateTimeOffset.UtcNow.AddDays(-1), DateTimeOffset.UtcNow.AddDays(1));
			mHttps.Start();
			Task.Run(() => ServeHttps(cert));
			mWs.Prefixes.Add("http://127.0.0.1:8089/fe/game/");
			mWs.Start();
			Task.Run(ServeGame);
		}

		public void Dispose()
		{
			mStop.Cancel();
			mHttps.Stop();
			mWs.Close();
		}

		async Task ServeHttps(X509Certificate2 cert)
		{
			while (!mStop.IsCancellationRequested) {
				using (TcpClient client = await mHttps.AcceptTcpClientAsync())
				using (var ssl = new SslStream(client.GetStream())) {
					await ssl.AuthenticateAsServerAsync(cert);
					var head = new StringBuilder();
					while (!head.ToString().EndsWith("\r\n\r\n"))
						head.Append((char)ssl.ReadByte());
					int length = 0;
					foreach (string line in head.ToString().Split("\r\n"))
						if (line.StartsWith("Content-Length:", StringComparison.OrdinalIgnoreCase))
							length = int.Parse(line.Substring(15).Trim());
					await ssl.ReadExactlyAsync(new byte[length]);
					byte[] body = Encoding.UTF8.GetBytes("tok,127.0.0.1,5,7," + ServiceManager.ProtocolVersion + ",0,none");
					await ssl.WriteAsync(Encoding.ASCII.GetBytes("HTTP/1.1 200 OK\r\nContent-Length: " + body.Length + "\r\nConnection: close\r\n\r\n"));
					await ssl.WriteAsync(body);
				}
			}
		}

		async Task ServeGame()
		{
			while (!mStop.IsCancellationRequested) {
				HttpListenerContext ctx = await mWs.GetContextAsync();
				WebSocket ws = (await ctx.AcceptWebSocketAsync(null)).WebSocket;
				mSocket = ws;
				var buffer = new byte[65536];
				while (ws.State == WebSocketState.Open) {
					WebSocketReceiveResult r;
					try { r = await ws.ReceiveAsync(new ArraySegment<byte>(buffer), CancellationToken.None); } catch (WebSocketException) { break; }
					if (r.MessageType == WebSocketMessageType.Close)
						break;
					int type;
					ushort id;
					ServiceManager.ReadHeader(buffer, out type, out id);
					Thrift.Protocol.TBase reply = null;
					if (type == (int)CommType.REQ_PLAYER_LOGIN) {
						mLogins++;
						var props = new MessagePackObjectDictionary { { "level", 2 } };
						reply = new RspPlayerLogin { Time = Playground.Utils.Convert.NetTime(), Player = new PayloadPlayer {
							Base = new InfoPlayer { PKey = 7, Name = "Ann" }, Props = Packing.Pack(new MessagePackObject(props)) } };
					} else if (type == (int)CommType.REQ_GAME_PROFILE) {
						reply = new RspGameProfile { Game = new PayloadGame { Base = new InfoGame { GKey = 5 } } };
					} else if (type == (int)CommType.REQ_SYS_CLOCK_SYNC) {
						reply = new RspSysClockSync();
					}
					if (reply != null)
						await ws.SendAsync(new ArraySegment<byte>(ServiceManager.WriteFrame(type + 1, id, reply)), WebSocketMessageType.Binary, true, CancellationToken.None);
				}
			}
		}

		static bool Pump(Func<bool> done)
		{
			for (int i = 0; i < 2000 && !done(); i++) {
				EngineLoop.Frame();
				Thread.Sleep(2);
			}
			return done();
		}

		[Fact]
		public void StartGoesOnlineADropGoesOfflineAndStopGoesBackToInit()
		{
			Manager.ServerIP = "127.0.0.1";
			Manager.GameID = "game";
			Manager.StageID = "stage";
			Manager.AutoReconnect = false;
			Manager.Driver = new Playground.Example.MsgPackHandler();
			Manager.Instance.Register(this);
			try {
				var results = new List<Error>();
				Manager.StartPlayground("GuestUser-1", "secret", true, err => results.Add(err));
				Assert.Equal(Manager.States.CONNECTING, Manager.Instance.State);
				Assert.True(Pump(() => results.Count > 0));
				Assert.Equal(new[] { Error.NONE }, results);
				Assert.Equal(Manager.States.ONLINE, Manager.Instance.State);
				Assert.Equal(7, Manager.LocalPlayer.Key);
				Assert.Equal(2L, Manager.LocalPlayer.Property<long>("level", 0));
				Assert.Equal(5, Manager.LocalGame.Info.GKey);

				mSocket.CloseAsync(WebSocketCloseStatus.NormalClosure, "bye", CancellationToken.None);
				Assert.True(Pump(() => Manager.Instance.State == Manager.States.OFFLINE));
				Assert.Contains("disconnect:NET_CONN_DISCONNECT", mEvents);

				results.Clear();
				Manager.Reconnect(err => results.Add(err));
				Assert.True(Pump(() => results.Count > 0));
				Assert.Equal(new[] { Error.NONE }, results);
				Assert.Equal(2, mLogins);

				Manager.Stop();
				Assert.Equal(Manager.States.INIT, Manager.Instance.State);
				Assert.Null(Manager.LocalPlayer);
				Assert.Equal(new[] { "ready", "disconnect:NET_CONN_DISCONNECT", "ready", "shutdown:NONE" }, mEvents);
			} finally {
				Manager.Instance.Unregister(this);
				Manager.Stop();
			}
		}
	}
}
