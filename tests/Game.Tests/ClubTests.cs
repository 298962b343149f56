using System;
using System.Linq;
using Assets.SimpleAndroidNotifications;
using GameServer;
using Playground.App;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
	// The club from the home screen: the stadium and coach building upgrades, coaches and their skills, each through
	// its panel's handler and the server stand-in.
	[Collection(ServerFixture.Name)]
	public class ClubTests : IDisposable
	{
		public ClubTests() { TestGame.Reset(); }

		public void Dispose()
		{
			Server.ClockOffset = 0;
			TestGame.Stop();
		}

		// Moves the server clock on and lets the client's clock follow it.
		private static void MoveClockOn(int seconds)
		{
			Server.ClockOffset += seconds * 1000L;
			long before = Manager.ServerNowUtc;
			Manager.ClockSync();
			Assert.True(ServerFixture.RunUntil(() => Manager.ServerNowUtc - before > seconds * 1000L - 5000));
		}

		private static bool Scheduled(string pref)
		{
			return PlayerPrefs.HasKey(pref) && NotificationManager.Scheduled.Any(n => n.id == PlayerPrefs.GetInt(pref));
		}

		// The exceptions thrown in the club's classes (the other screens of the scene are not these tests' concern).
		private static string ClubErrors()
		{
			return string.Join("\n", EngineLoop.Exceptions.Select(e => e.ToString()).Where(e => new[] { "Stadium", "Coach", "Skill", "BuildingUpgrade" }.Any(e.Contains)));
		}

		[Fact]
		public void TheStadiumUpgradeEndsWhenTheServerClockPassesItThenTheNextLevelWantsAHigherXPLevel()
		{
			TestGame.StartAtMainMenu();
			HomePanel home = MainMenu.Instance.HomePanel;
			home.OpenStadiumPanel();
			home.StadiumPanel.Upgrade();
			home.StadiumPanel.BuildingUpgradePopup.Confirm();
			Assert.True(ServerFixture.RunUntil(() => User.Instance.Stadium.IsUpgrading));
			Assert.Equal(0, User.Instance.Coins);
			Assert.InRange(User.Instance.Stadium.UpgradeTimeLeft, 55, 60);
			Assert.True(Scheduled("StadiumNotificationId"));

			MoveClockOn(61);
			Assert.True(ServerFixture.RunUntil(() => User.Instance.Stadium.Level == 2));
			Assert.False(User.Instance.Stadium.IsUpgrading);
			Assert.False(Scheduled("StadiumNotificationId"));
			Assert.Equal(0.1f, User.Instance.Stadium.CoinsBonus);

			Assert.Equal("level required", TestGame.Request(cb => User.Instance.Stadium.Upgrade(cb)));
			Assert.Equal("", ClubErrors());
		}
	}
}
