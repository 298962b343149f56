using System;
using System.Linq;
using Assets.SimpleAndroidNotifications;
using GameServer;
using Playground.App;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Game.Tests
{
	// The club from the home screen: the stadium and coach building, opened by a tap on the island, their upgrades,
	// coaches and their skills, each through its panel's buttons and the server stand-in.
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

		[Fact]
		public void TheStadiumUpgradeEndsWhenTheServerClockPassesItThenTheNextLevelWantsAHigherXPLevel()
		{
			TestGame.StartAtMainMenu();
			HomePanel home = MainMenu.Instance.HomePanel;
			// Two fingers spread on the island view bring its camera toward the island, no nearer than its 50; pinched,
			// back no farther than where it started; the wheel over the view brings it in again.
			Transform camera = home.IslandController.Camera.transform;
			Vector2 centre = home.IslandController.GetComponent<RectTransform>().position;
			float start = camera.position.magnitude;
			Action<int, int> pinch = (from, to) =>
			{
				for (int gap = from; gap != to + Math.Sign(to - from) * 20; gap += Math.Sign(to - from) * 20)
				{
					EngineLoop.Touch(centre - new Vector2(gap, 0), centre + new Vector2(gap, 0));
					EngineLoop.Frame();
				}
				EngineLoop.Touch();
				EngineLoop.Frame();
			};
			pinch(20, 200);
			Assert.Equal(50f, camera.position.magnitude, 3);
			pinch(200, 20);
			Assert.Equal(start, camera.position.magnitude, 3);
			for (int i = 0; i < 5; i++)
			{
				EngineLoop.Scroll(centre, 1);
				EngineLoop.Frame();
			}
			Assert.Equal(50f, camera.position.magnitude, 3);
			TestGame.TapIsland("Stadium");
			Assert.True(home.StadiumPanel.gameObject.activeSelf);
			Assert.False(home.CoachBuildingPanel.gameObject.activeSelf);
			// The upgrade popup closes unconfirmed, then opens again and is confirmed.
			BuildingUpgradePopup popup = home.StadiumPanel.BuildingUpgradePopup;
			TestGame.Click(home.StadiumPanel.UpgradeButton);
			TestGame.Click(popup.transform.Find("CloseButton"));
			Assert.False(popup.gameObject.activeSelf);
			Assert.True(home.IslandController.Camera.enabled);
			TestGame.Click(home.StadiumPanel.UpgradeButton);
			TestGame.Click(popup.ConfirmButton);
			Assert.True(ServerFixture.RunUntil(() => User.Instance.Stadium.IsUpgrading));
			Assert.Equal(500, User.Instance.Coins);
			Assert.InRange(User.Instance.Stadium.UpgradeTimeLeft, 55, 60);
			Assert.True(Scheduled("StadiumNotificationId"));

			MoveClockOn(61);
			Assert.True(ServerFixture.RunUntil(() => User.Instance.Stadium.Level == 2));
			Assert.False(User.Instance.Stadium.IsUpgrading);
			Assert.False(Scheduled("StadiumNotificationId"));
			Assert.Equal(0.1f, User.Instance.Stadium.CoinsBonus);

			Assert.False(home.StadiumPanel.UpgradeButton.interactable);
			Assert.Equal("level required", TestGame.Request(cb => User.Instance.Stadium.Upgrade(cb)));

			// At that level the next upgrade runs out on the open panel too, and ends.
			Player p = ServerFixture.Start().FindPlayer(Manager.LocalPlayer.Key);
			p["level"] = 2L;
			p.Add("coins", 5000);
			Assert.Null(TestGame.Request(cb => User.Instance.Stadium.Upgrade(cb)));
			MoveClockOn(601);
			Assert.True(ServerFixture.RunUntil(() => User.Instance.Stadium.Level == 3), "the second upgrade did not end");
			Assert.Empty(EngineLoop.Exceptions);
		}

		[Fact]
		public void TheCoachBuildingIsHurriedACoachHiredAndHisSkillsLearnedHurriedOrRefused()
		{
			TestGame.StartAtMainMenu();
			HomePanel home = MainMenu.Instance.HomePanel;
			TestGame.TapIsland("CoachBuilding");
			CoachBuildingPanel panel = home.CoachBuildingPanel;
			Assert.True(panel.gameObject.activeSelf);
			Assert.False(home.StadiumPanel.gameObject.activeSelf);
			TestGame.Click(panel.UpgradeButton);
			TestGame.Click(panel.BuildingUpgradePopup.ConfirmButton);
			Assert.True(ServerFixture.RunUntil(() => User.Instance.CoachBuilding.IsUpgrading));
			Assert.True(Scheduled("CoachNotificationId"));

			// Building the first level is hurried free.
			TestGame.Click(panel.UpgradeButton);
			Assert.True(ServerFixture.RunUntil(() => User.Instance.CoachBuilding.IsBuilt));
			Assert.False(User.Instance.CoachBuilding.IsUpgrading);
			Assert.False(Scheduled("CoachNotificationId"));
			Assert.Equal(50, User.Instance.FP);

			CoachElement gk = panel.CoachElements.Find(x => x.Coach.ID == "coach_gk");
			TestGame.Click(gk);
			Assert.True(ServerFixture.RunUntil(() => gk.Coach.IsUnlocked && gk.Skills[0].isActiveAndEnabled));
			Assert.False(User.Instance.CoachBuilding.HasAvailableCoaches);

			// The first skill, for coach points, is hurried free; the second, for coins, for fury points after a
			// confirmation.
			SkillElement points = gk.Skills.Find(x => x.Skill.ID == "gk_skill1"), coins = gk.Skills.Find(x => x.Skill.ID == "gk_skill2");
			TestGame.Click(points.BuyButton.transform);
			Assert.True(ServerFixture.RunUntil(() => points.Skill.IsLearning));
			Assert.Equal(5, User.Instance.CP);
			Assert.True(Scheduled("gk_skill1NotificationId"));
			TestGame.Click(points.BuyButton.transform);
			Assert.True(ServerFixture.RunUntil(() => points.Skill.IsLearned));
			Assert.False(Scheduled("gk_skill1NotificationId"));
			// The coach's row, on the panel as first opened, shows the boost the skill gave.
			Assert.Equal("+2.00%", TestGame.Field<Text>(gk, "m_coachBoostText").text);

			TestGame.Click(coins.BuyButton.transform);
			Assert.True(ServerFixture.RunUntil(() => coins.Skill.IsLearning));
			Assert.Equal(500, User.Instance.Coins);
			TestGame.Click(coins.BuyButton.transform);
			TestGame.PressPopup();
			// Learned, it takes the coach to level 2, and his row on to that level's skills.
			Assert.True(ServerFixture.RunUntil(() => gk.Coach.SkillsLearned.Any(x => x.ID == "gk_skill2")));
			Assert.Equal(49, User.Instance.FP);
			Assert.Equal(2, gk.Coach.Level);
			Assert.Contains(gk.Skills, x => x.Skill.ID == "gk_skill4");
			Assert.Equal(0.04f, gk.Coach.Boost, 3);

			CoachSkill dear = gk.Coach.LevelSkills.Find(x => x.ID == "gk_skill4");
			Assert.Equal("not enough coins", TestGame.Request(cb => gk.Coach.LearnSkill(dear, cb)));
			TestGame.Click(panel.transform.Find("BackButton"));
			Assert.False(panel.gameObject.activeSelf);
			Assert.Empty(EngineLoop.Exceptions);
		}

		[Fact]
		public void TheLeaguePanelShowsThePromotionRewardsAndGoesBackHome()
		{
			TestGame.StartAtMainMenu();
			HomePanel home = MainMenu.Instance.HomePanel;
			TestGame.Click(home.LeagueButton);
			Transform panel = home.LeaguePanel.transform;
			Assert.True(panel.gameObject.activeSelf);
			Assert.False(home.gameObject.activeSelf);

			// One row a promotion, the highest first, and the play-offs'.
			TestGame.Click(panel.Find("Rewards"));
			LeagueRewardsPopup rewards = panel.Find("RewardsPopup").GetComponent<LeagueRewardsPopup>();
			Assert.True(rewards.gameObject.activeSelf);
			LeagueDBData.Promotion[] promotions = User.Instance.League.Promotions.Values.OrderBy(p => -p.minPoints).ToArray();
			Assert.Equal(promotions.Select(p => p.coinsReward.ToString()), new[] { "First", "Second", "Third" }.Select(r => panel.Find("RewardsPopup/" + r + "/Coins").GetComponent<Text>().text));
			Assert.Equal(User.Instance.League.PlayOffsData.xpReward.ToString(), panel.Find("RewardsPopup/PlayOffs/XP/Value").GetComponent<Text>().text);
			TestGame.Click(rewards.OkButton);
			Assert.True(EngineLoop.RunUntil(() => !rewards.gameObject.activeSelf, 30));

			TestGame.Click(panel.Find("Back"));
			Assert.False(panel.gameObject.activeSelf);
			Assert.True(home.gameObject.activeSelf);
			Assert.Empty(EngineLoop.Exceptions);
		}
	}
}
