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
	/// The server stand-in, started once in process, and the SDK set up to use it. Tests that need the server join
	/// the collection ([Collection(ServerFixture.Name)]), which starts it before its first test and stops it after
	/// its last, so the ports are free for the rest of the run.
	/// </summary>
	public class ServerFixture : IDisposable
	{
		public const string Name = "Server";

		private static readonly object s_lock = new object();
		private static Server s_server;

		public ServerFixture()
		{
			Start();
		}

		public void Dispose()
		{
			if (Manager.IsOnline)
				Manager.Stop();
			lock (s_lock)
			{
				if (s_server != null)
					s_server.Stop();
				s_server = null;
			}
		}

		public static Server Start()
		{
			Server s;
			lock (s_lock)
			{
				if (s_server == null)
				{
					s_server = new Server();
					s_server.Start(Path.Combine(AppContext.BaseDirectory, "data"));
				}
				s = s_server;
			}
			Manager.ServerIP = Server.Address;
			Manager.GameID = "Game";
			Manager.StageID = "Test";
			Manager.AutoReconnect = false;
			Manager.Driver = new Playground.Example.MsgPackHandler();
			return s;
		}

		/// <summary>
		/// Stops the server (its players online hear that it shuts down) and starts a new one, with no accounts.
		/// </summary>
		public static void Restart()
		{
			lock (s_lock)
			{
				s_server.Stop();
				s_server = null;
			}
			Start();
		}

		/// <summary>
		/// Runs engine frames, paced a little so the SDK's timers keep near real time, until cond holds. The SDK's
		/// main-thread queue is set up again first, as an EngineLoop.Reset in another test destroys it.
		/// </summary>
		public static bool RunUntil(Func<bool> cond, double seconds = 10)
		{
			ThreadQueue.Initialize();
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
		/// Signs in through Manager.StartPlayground and returns the start callback's last error.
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
