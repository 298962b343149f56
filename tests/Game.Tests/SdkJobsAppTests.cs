using System;
using Playground;
using Playground.App;
using Playground.Transport;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

namespace Game.Tests
{
	// The connection's life as AppController leads it, from the Login scene to the main menu: a dropped session comes
	// back behind the popup, a long pause restarts the game through the Login scene.
	[Collection(ServerFixture.Name)]
	public class SdkJobsAppTests : IDisposable
	{
		public SdkJobsAppTests()
		{
			TestGame.Reset();
			TestGame.StartAtMainMenu();
		}

		public void Dispose()
		{
			TestGame.Stop();
		}

		[Fact]
		public void ADroppedSessionComesBackBehindThePopup()
		{
			long key = Manager.LocalPlayer.Key;
			GameObject popup = MainMenu.Instance.transform.Find("Popup").gameObject;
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
		public void APauseOfOverThreeMinutesRestartsThroughLoginToTheMainMenu()
		{
			long key = Manager.LocalPlayer.Key;
			EngineLoop.Pause(true);
			float step = EngineLoop.FixedStep;
			try {
				EngineLoop.FixedStep = 3 * 60 + 1;
				EngineLoop.Frame();
			} finally {
				EngineLoop.FixedStep = step;
			}
			EngineLoop.Pause(false);
			Assert.True(ServerFixture.RunUntil(() => SceneManager.GetActiveScene().name == "Login"), "no restart");
			Assert.True(ServerFixture.RunUntil(() => SceneManager.GetActiveScene().name == "MainMenu", 30), string.Join("\n", EngineLoop.Exceptions));
			Assert.Equal(key, Manager.LocalPlayer.Key);
			Assert.Equal(GameData.Instance.DBCoaches.Count, User.Instance.Coaches.Count);
			Assert.Empty(EngineLoop.Exceptions);
		}
	}
}
