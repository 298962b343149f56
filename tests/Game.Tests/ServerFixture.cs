using System;
using System.IO;
using System.Threading;
using GameServer;
using Playground;
using Playground.App;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
	/// <summary>
	/// The server stand-in, started once in process for the whole run, and the SDK set up to use it. Tests that need
	/// the server take it as a collection fixture ([Collection(ServerFixture.Name)]) or call ServerFixture.Start().
	/// </summary>
	public class ServerFixture
	{
		public const string Name = "Server";

		private static readonly Lazy<Server> s_server = new Lazy<Server>(() =>
		{
			Server s = new Server();
			s.Start(Path.Combine(AppContext.BaseDirectory, "data"));
			return s;
		});

		public ServerFixture()
		{
			Start();
		}

		public static Server Start()
		{
			Server s = s_server.Value;
			Manager.ServerIP = Server.Address;
			Manager.GameID = "Game";
			Manager.StageID = "Test";
			Manager.AutoReconnect = false;
			Manager.Driver = new Playground.Example.MsgPackHandler();
			return s;
		}

		/// <summary>
		/// Runs engine frames, paced a little so the SDK's timers keep near real time, until cond holds.
		/// </summary>
		public static bool RunUntil(Func<bool> cond, double seconds = 10)
		{
			DateTime end = DateTime.UtcNow.AddSeconds(seconds);
			while (!cond())
			{
				if (DateTime.UtcNow > end)
					return false;
				EngineLoop.Frame();
				Thread.Sleep(5);
			}
			return true;
		}

		/// <summary>
		/// Signs in through Manager.StartPlayground and returns the start callback's last error (the callback may
		/// hear NONE from the disconnect before the real error).
		/// </summary>
		public static Error SignIn(string name, string pass, bool create)
		{
			if (Manager.IsOnline)
				Manager.Stop();
			bool done = false;
			Error result = Error.GENERIC;
			Manager.StartPlayground(name, pass, create, err => { result = err; done = true; });
			Assert.True(RunUntil(() => done && (Manager.IsOnline || Manager.Instance.State != Manager.States.CONNECTING)), "no answer to the sign-in");
			EngineLoop.Frame();
			return result;
		}

		public static string NewName()
		{
			return "GuestUser-" + Guid.NewGuid().ToString("N");
		}
	}

	[CollectionDefinition(ServerFixture.Name)]
	public class ServerCollection : ICollectionFixture<ServerFixture>
	{
	}
}
