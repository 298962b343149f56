using System;
using System.IO;
using GameHost;
using Playground;
using Playground.App;
using Playground.Transport;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

namespace Game.Tests
{
	// The connection's life as AppController leads it: a dropped session comes back behind the popup, a long pause
	// restarts the game.
	[Collection(ServerFixture.Name)]
	public class SdkJobsAppTests : IDisposable
	{
		// A game scene with what AppController's sign-in, reconnect and restart reach; the "Login" it loads on
		// restart is left empty.
		const string Scene = "{ \"AppController\": { \"AppController\": { \"deviceProdServerAddress\": \"127.0.0.1\", \"gameId\": \"Game\", \"prodStageId\": \"Test\" } },"
			+ " \"ChatManager\": { \"ChatManager\": {} },"
			+ " \"Canvas\": { \"UIManager\": { \"m_popup\": \"Popup\" }, \"children\": { \"Popup\": { \"Popup\": {} } } } }";

		readonly string mDir = Path.Combine(Path.GetTempPath(), "sdkjobs-" + Guid.NewGuid().ToString("N"));

		public SdkJobsAppTests()
		{
			if (Manager.IsOnline)
				Manager.Stop();
			EngineLoop.Reset();
			EngineLoop.DataPath = Path.Combine(mDir, "device");
			Directory.CreateDirectory(mDir);
			File.WriteAllText(Path.Combine(mDir, "MainMenu.json"), Scene);
			SceneBuilder.Attach(mDir);
			SceneManager.LoadScene("MainMenu");
			UnityEngine.Object.FindObjectOfType<AppController>().Connect();
			Assert.True(ServerFixture.RunUntil(() => Manager.IsOnline), "not signed in");
		}

		public void Dispose()
		{
			SceneBuilder.Detach();
			if (Manager.IsOnline)
				Manager.Stop();
			MatchController.Instance.Reset();
			EngineLoop.Reset();
		}

		[Fact]
		public void ADroppedSessionComesBackBehindThePopup()
		{
			long key = Manager.LocalPlayer.Key;
			GameObject popup = GameObject.Find("Popup");
			popup.SetActive(false);
			// The server drops this session: the same player signs in on another connection.
			var other = new ServiceManager(new BestWebsocket { Address = Manager.ServerIP, Port = 8089 });
			try {
				var player = new Playground.Protocol.Player(other);
				other.Launch(err => player.RequestLogin(Manager.Instance.GKey, Manager.Instance.PKey, Manager.Instance.Token, null));
				Assert.True(ServerFixture.RunUntil(() => Time.timeScale == 0 && popup.activeSelf), "no reconnect popup");
				Assert.True(ServerFixture.RunUntil(() => Manager.IsOnline && Time.timeScale == 1 && !popup.activeSelf), "not back");
				Assert.Equal(key, Manager.LocalPlayer.Key);
				Assert.Empty(EngineLoop.Exceptions);
			} finally {
				other.Shutdown();
			}
		}

		[Fact]
		public void APauseOfOverThreeMinutesRestartsAtLogin()
		{
			EngineLoop.Pause(true);
			float step = EngineLoop.FixedStep;
			try {
				EngineLoop.FixedStep = 3 * 60 + 1;
				EngineLoop.Frame();
			} finally {
				EngineLoop.FixedStep = step;
			}
			EngineLoop.Pause(false);
			Assert.True(ServerFixture.RunUntil(() => SceneManager.GetActiveScene().name == "Login" && UnityEngine.Object.FindObjectOfType<AppController>() == null), "no restart");
			Assert.Equal(Manager.States.INIT, Manager.Instance.State);
		}
	}
}
