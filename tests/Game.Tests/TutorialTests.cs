using System;
using System.Linq;
using GameHost;
using Playground.App;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

namespace Game.Tests
{
	// The tutorial as the server stand-in records it: a new guest's first game in Simulation and the team name in
	// MainMenu, then the steps after it, each led in its own scene, to the end.
	[Collection(ServerFixture.Name)]
	public class TutorialTests : IDisposable
	{
		public TutorialTests() { TestGame.Reset(); }

		public void Dispose() { TestGame.Stop(); }

		static string Step() { return Manager.LocalPlayer.Property("tutorial", ""); }

		// The step the server stand-in has recorded (its props come back with the next message).
		static void AssertStep(string step) { Assert.True(ServerFixture.RunUntil(() => Step() == step), Step()); }

		[Fact]
		public void ANewGuestPlaysTheFirstGameThenNamesTheTeam()
		{
			SceneBuilder.Attach(SceneBuilder.FindDataDir());
			SceneManager.LoadScene("Login");
			TutorialDialog dialog = null;
			Assert.True(ServerFixture.RunUntil(() => Simulation.Instance != null && (dialog = TutorialManager.Instance.Dialog).gameObject.activeSelf && Time.timeScale == 0, 30), "no frozen first game");
			Assert.Equal("FirstGame", Step());
			EngineLoop.Run(5);
			Assert.Equal(47, (int)Simulation.Instance.GameMinutes);

			// A tap on the dialog shows the card; dropping it resumes the match.
			EngineLoop.Tap();
			EngineLoop.Frame();
			CardElement card = GameHUD.Instance.PlayerCards[0];
			card.OnBeginDrag(new PointerEventData(EventSystem.current));
			UnityEngine.Object.FindObjectOfType<CardDropHandler>().OnDrop(new PointerEventData(EventSystem.current));
			Assert.Equal(1f, Time.timeScale);
			Assert.True(EngineLoop.RunUntil(() => SceneManager.GetActiveScene().name == "MainMenu", 40000), "no main menu");
			Assert.True(ServerFixture.RunUntil(() => Step() == "TeamScreen" && dialog.gameObject.activeSelf));

			// The name popup: an empty name is ignored, a name is set on the server and the tutorial moves on.
			Transform confirm = dialog.transform.Find("NamePopup/Confirm");
			TestGame.Click(confirm);
			dialog.transform.Find("NamePopup/Name").GetComponent<InputField>().text = "Rovers";
			TestGame.Click(confirm);
			Assert.True(ServerFixture.RunUntil(() => Step() == "LeagueGame1"), Step());
			Assert.Equal("Rovers", Manager.LocalPlayer.Name);
			Assert.True(User.Instance.HasName);
			Assert.True(EngineLoop.Exceptions.Count == 0, string.Join("\n----\n", EngineLoop.Exceptions.Select(e => e.ToString())));
		}

		// The player waits until the tutorial's dialog lets taps through to this object only.
		static void WaitForPointer(Component target)
		{
			Assert.True(ServerFixture.RunUntil(() => UIManager.Instance.InputTarget == target.transform), "not pointed at " + target.name);
		}

		// Then taps it.
		static void Press(Component target)
		{
			WaitForPointer(target);
			TestGame.Click(target);
		}

		// A league game as its step leads it: the league button, the play button, the prematch, the match and the
		// results' continue button; in the first one the superstar card is used and the next card dragged to its slot.
		static void LeagueGame(bool cards)
		{
			WaitForPointer(MainMenu.Instance.HomePanel.LeagueButton);
			TestGame.ToPrematch();
			PrematchMenu menu = PrematchMenu.Instance;
			if (cards)
			{
				CardSelectionPopup popup = menu.CardSelectionPopup;
				Press(menu.CardSelector.transform);
				CardElement star = popup.Cards.Find(x => x.TacticalCard.ID == "super_star1");
				Press(star);
				// Use, tapped at once while the card's info scales in: the input holds it until the tutorial points at it.
				Assert.NotSame(popup.CardInfoPanel.Button.transform, UIManager.Instance.InputTarget);
				EngineLoop.Tap();
				TestGame.Click(popup.CardInfoPanel.Button);
				// The tap plays nothing else: the card info's upgrade panel waits for a craft (no exception two seconds on).
				EngineLoop.Run(60);
				CardElement next = popup.Cards.Find(x => x.TacticalCard.ID != "super_star1");
				WaitForPointer(next);
				TestGame.Drag(next, next.transform);
				popup.GetFirstFreeSlot().OnDrop(new PointerEventData(EventSystem.current));
				Press(popup.ConfirmButton);
				Assert.Equal(2, MatchController.Instance.UserCards.Count);
			}
			WaitForPointer(menu.KickoffButton);
			TestGame.PlayMatch();
			// The server's result, then the dialog that points at the continue button.
			Assert.True(ServerFixture.RunUntil(() => TutorialManager.Instance.Dialog.gameObject.activeSelf, 30), "no results");
			TestGame.Click(ResultsPanel.Instance.transform.Find("Bottom/Continue"));
			Assert.True(ServerFixture.RunUntil(() => MainMenu.Instance != null));
		}

		// A guest at this step in the main menu, once the step has begun (its dialog shows).
		static void StartAt(string step)
		{
			TestGame.StartAtMainMenu(step);
			Assert.True(ServerFixture.RunUntil(() => TutorialManager.Instance.Dialog.gameObject.activeSelf));
		}

		// Taps (the dialog, the bag's items) until the step changes.
		static void TapUntilStepLeaves(string step)
		{
			for (int i = 0; i < 40 && Step() == step; i++)
			{
				EngineLoop.Tap();
				ServerFixture.RunUntil(() => Step() != step, 0.3);
			}
		}

		[Fact]
		public void TheStepsAfterTheNameRunFromTheirScenesToTheEnd()
		{
			StartAt("LeagueGame1");
			LeagueGame(true);
			AssertStep("StadiumUpgrade");

			// The stadium: opened by a tap on the island, upgraded, hurried.
			HomePanel home = MainMenu.Instance.HomePanel;
			WaitForPointer(home.IslandClickableArea);
			TestGame.TapIsland("Stadium");
			Press(home.StadiumPanel.UpgradeButton);
			Press(home.StadiumPanel.BuildingUpgradePopup.ConfirmButton);
			Assert.True(ServerFixture.RunUntil(() => User.Instance.Stadium.IsUpgrading));
			Press(home.StadiumPanel.UpgradeButton);
			Assert.True(ServerFixture.RunUntil(() => User.Instance.Stadium.Level == 2));
			TapUntilStepLeaves("StadiumUpgrade");
			AssertStep("PlayerPackPurchase");

			// The free starter pack, bought in the player market, brings two players the squad lacks: the first goes on
			// the pitch in place of the pointed player, the second to the reserves.
			Press(home.PlayerMarketButton.transform);
			Press(home.PlayerMarket.PlayerPackPanel.PlayerPackElements.Find(x => x.PlayerPackData.ID == "starter"));
			Button add = MainMenu.Instance.PlayerSelectorPopup.CurrentCardPanel.AddToTeamButton;
			Press(add);
			// The jersey the tutorial points at.
			TeamElementPlayer pointed = null;
			Assert.True(ServerFixture.RunUntil(() => UIManager.Instance.InputTarget != null && (pointed = UIManager.Instance.InputTarget.GetComponent<TeamElementPlayer>()) != null), "no jersey pointed at");
			TestGame.Click(pointed);
			TeamPanel team = MainMenu.Instance.TeamPanel.MainPanel;
			Assert.True(ServerFixture.RunUntil(() => team.AllowInteraction));
			Press(team.TeamElementAddPlayer.ConfirmButton);
			Assert.True(ServerFixture.RunUntil(() => User.Instance.GetPendingPlayers().Count == 1));
			Press(add);
			Press(MainMenu.Instance.TeamPanel.ReservePanel.GetFreeSlot());
			Assert.True(ServerFixture.RunUntil(() => Step() == "LeagueGame2"));

			LeagueGame(false);
			AssertStep("CoachUpgrade");

			// The coach building: built and hurried, the midfield coach hired, his coins skill learned and hurried.
			home = MainMenu.Instance.HomePanel;
			CoachBuildingPanel coaches = home.CoachBuildingPanel;
			WaitForPointer(home.IslandClickableArea);
			TestGame.TapIsland("CoachBuilding");
			Press(coaches.UpgradeButton);
			Press(coaches.BuildingUpgradePopup.ConfirmButton);
			Assert.True(ServerFixture.RunUntil(() => User.Instance.CoachBuilding.IsUpgrading));
			Press(coaches.UpgradeButton);
			Assert.True(ServerFixture.RunUntil(() => User.Instance.CoachBuilding.IsBuilt));
			Press(coaches.CoachToggle);
			CoachElement coach = coaches.CoachElements.Find(x => x.Coach.ID == "coach_mid");
			Press(coach);
			Assert.True(ServerFixture.RunUntil(() => coach.Coach.IsUnlocked));
			SkillElement skill = coach.Skills.Find(x => x.Skill.Currency == Currency.coins);
			WaitForPointer(skill);
			TestGame.Click(skill.BuyButton.transform);
			Assert.True(ServerFixture.RunUntil(() => skill.Skill.IsLearning));
			TestGame.Click(skill.BuyButton.transform);
			Assert.True(ServerFixture.RunUntil(() => skill.Skill.IsLearned));
			TapUntilStepLeaves("CoachUpgrade");
			AssertStep("Freebag");

			// The free bag: opened, its items tapped through, then the last dialog.
			Press(home.FreeBagButton.transform);
			TapUntilStepLeaves("Freebag");
			AssertStep("End");
			Assert.True(EngineLoop.Exceptions.Count == 0, string.Join("\n----\n", EngineLoop.Exceptions.Select(e => e.ToString())));
		}
	}
}
