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
			Button confirm = dialog.transform.Find("NamePopup/Confirm").GetComponent<Button>();
			confirm.onClick.Invoke();
			dialog.transform.Find("NamePopup/Name").GetComponent<InputField>().text = "Rovers";
			confirm.onClick.Invoke();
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

		// A league game as its step leads it: the league button, the play button, the prematch, the match and the
		// results' continue button; in the first one the superstar card is used and the next card dragged to its slot.
		static void LeagueGame(bool cards)
		{
			MainMenu.Instance.HomePanel.OpenLeaguePanel();
			TestGame.Click(MainMenu.Instance.HomePanel.LeaguePanel.PlayButton);
			Assert.True(ServerFixture.RunUntil(() => PrematchMenu.Instance != null), "no prematch");
			PrematchMenu menu = PrematchMenu.Instance;
			if (cards)
			{
				CardSelectionPopup popup = menu.CardSelectionPopup;
				WaitForPointer(menu.CardSelector.transform);
				TestGame.Click(menu.CardSelector.transform);
				CardElement star = popup.Cards.Find(x => x.TacticalCard.ID == "super_star1");
				WaitForPointer(star);
				TestGame.Click(star);
				// The use button, once the card's info has scaled in.
				WaitForPointer(popup.CardInfoPanel.Button);
				TestGame.Click(popup.CardInfoPanel.Button);
				CardElement next = popup.Cards.Find(x => x.TacticalCard.ID != "super_star1");
				WaitForPointer(next);
				next.OnBeginDrag(new PointerEventData(EventSystem.current));
				popup.GetFirstFreeSlot().OnDrop(new PointerEventData(EventSystem.current));
				WaitForPointer(popup.ConfirmButton);
				TestGame.Click(popup.ConfirmButton);
				Assert.Equal(2, MatchController.Instance.UserCards.Count);
			}
			WaitForPointer(menu.KickoffButton);
			TestGame.Click(menu.KickoffButton);
			Assert.True(ServerFixture.RunUntil(() => Simulation.Instance != null), "no kick-off");
			bool pressed = false;
			Assert.True(EngineLoop.RunUntil(() =>
			{
				HalftimePopup halfTime = UnityEngine.Object.FindObjectOfType<HalftimePopup>();
				if (halfTime != null && !pressed)
				{
					TestGame.Click(halfTime.OkButton);
					pressed = true;
				}
				return ResultsPanel.Instance != null;
			}, 200000), "no full time " + SceneManager.GetActiveScene().name + " " + string.Join("\n", EngineLoop.Exceptions.Take(3)));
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

			// The stadium: opened from the island, upgraded, hurried.
			HomePanel home = MainMenu.Instance.HomePanel;
			home.OpenStadiumPanel();
			home.StadiumPanel.Upgrade();
			home.StadiumPanel.BuildingUpgradePopup.Confirm();
			Assert.True(ServerFixture.RunUntil(() => User.Instance.Stadium.IsUpgrading));
			home.StadiumPanel.Upgrade();
			Assert.True(ServerFixture.RunUntil(() => User.Instance.Stadium.Level == 2));
			TapUntilStepLeaves("StadiumUpgrade");
			AssertStep("PlayerPackPurchase");

			// The free starter pack, bought in the player market, brings two players the squad lacks: the first goes on
			// the pitch in place of the pointed player, the second to the reserves.
			home.OpenPlayerMarket();
			home.PlayerMarket.PlayerPackPanel.PlayerPackElements.Find(x => x.PlayerPackData.ID == "starter").OnClick();
			Assert.True(ServerFixture.RunUntil(() => MainMenu.Instance.PlayerSelectorPopup.gameObject.activeSelf, 30));
			EngineLoop.Run(2);
			TeamPanel team = MainMenu.Instance.TeamPanel.MainPanel;
			MainMenu.Instance.PlayerSelectorPopup.CurrentCardPanel.OnAddToTeamClicked();
			TeamElementPlayer pointed = null;
			Assert.True(ServerFixture.RunUntil(() => (pointed = team.PlayerElements.Find(x => x.m_onClick.GetInvocationList().Length == 2)) != null));
			pointed.OnClicked();
			Assert.True(ServerFixture.RunUntil(() => team.AllowInteraction));
			team.TeamElementAddPlayer.ConfirmButton.onClick.Invoke();
			Assert.True(ServerFixture.RunUntil(() => User.Instance.GetPendingPlayers().Count == 1));
			MainMenu.Instance.PlayerSelectorPopup.CurrentCardPanel.OnAddToTeamClicked();
			MainMenu.Instance.TeamPanel.ReservePanel.GetFreeSlot().OnClick();
			Assert.True(ServerFixture.RunUntil(() => Step() == "LeagueGame2"));

			LeagueGame(false);
			AssertStep("CoachUpgrade");

			// The coach building: built and hurried, the midfield coach hired, his coins skill learned and hurried.
			home = MainMenu.Instance.HomePanel;
			CoachBuildingPanel coaches = home.CoachBuildingPanel;
			home.OpenCoachBuildingPanel();
			coaches.Upgrade();
			coaches.BuildingUpgradePopup.Confirm();
			Assert.True(ServerFixture.RunUntil(() => User.Instance.CoachBuilding.IsUpgrading));
			coaches.Upgrade();
			Assert.True(ServerFixture.RunUntil(() => User.Instance.CoachBuilding.IsBuilt));
			coaches.CoachToggle.isOn = true;
			CoachElement coach = coaches.CoachElements.Find(x => x.Coach.ID == "coach_mid");
			coach.UnlockCoach();
			Assert.True(ServerFixture.RunUntil(() => coach.Coach.IsUnlocked));
			SkillElement skill = coach.Skills.Find(x => x.Skill.Currency == Currency.coins);
			skill.LearnSkill();
			Assert.True(ServerFixture.RunUntil(() => skill.Skill.IsLearning));
			skill.LearnSkill();
			Assert.True(ServerFixture.RunUntil(() => skill.Skill.IsLearned));
			TapUntilStepLeaves("CoachUpgrade");
			AssertStep("Freebag");

			// The free bag: opened, its items tapped through, then the last dialog.
			home.FreeBagButton.GetComponent<HomeFreeBagElement>().OpenFreeBag();
			TapUntilStepLeaves("Freebag");
			AssertStep("End");
			Assert.True(EngineLoop.Exceptions.Count == 0, string.Join("\n----\n", EngineLoop.Exceptions.Select(e => e.ToString())));
		}
	}
}
