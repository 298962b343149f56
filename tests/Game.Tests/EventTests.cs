using System;
using System.Linq;
using GameHost;
using GameServer;
using Playground.App;
using Playground.Extension;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

namespace Game.Tests
{
	// Events: the events panel of the home screen joins an event, its matches count, and its prize is claimed at the end.
	[Collection(ServerFixture.Name)]
	public class EventTests : IDisposable
	{
		public EventTests() { TestGame.Reset(); }

		public void Dispose()
		{
			Server.ClockOffset = 0;
			TestGame.Stop();
		}

		// The panel's row of an event (or of a prize), as the home screen's events button shows them.
		private static EventElement Row(EventInstance ev)
		{
			return UnityEngine.Object.FindObjectsOfType<EventElement>().First(e => e.Event == ev && e.gameObject.activeInHierarchy);
		}

		// The home screen's events button opens the panel.
		private static void OpenPanel()
		{
			TestGame.Click(MainMenu.Instance.HomePanel.transform.Find("EventsButton"));
		}

		// The joined event's row, up to its match's prematch.
		private static void PlayFromRow(EventInstance ev)
		{
			TestGame.Click(Row(ev));
			Assert.True(ServerFixture.RunUntil(() => PrematchMenu.Instance != null), "no prematch");
			Assert.Same(ev, MatchController.Instance.Event);
		}

		// The same player opens the game again.
		private static void StartAgain()
		{
			TestGame.Stop();
			SceneBuilder.Attach(SceneBuilder.FindDataDir());
			SceneManager.LoadScene("Login");
			Assert.True(ServerFixture.RunUntil(() => SceneManager.GetActiveScene().name == "MainMenu", 30), "not in MainMenu");
		}

		// Clicks the row, then OK on the popup it opens.
		private static void JoinThroughPanel(EventInstance ev)
		{
			TestGame.Click(Row(ev));
			TestGame.PressPopup();
		}

		[Fact]
		public void JoinPlayTheMatchesAndClaimThePrize()
		{
			TestGame.StartAtMainMenu();
			EventInstance cup = EventsManager.Instance.Events["weekend_cup"];
			Assert.True(ServerFixture.RunUntil(() => cup.Icon != null, 5), "no icon");
			OpenPanel();
			int coins = User.Instance.Coins;
			JoinThroughPanel(cup);
			Assert.True(ServerFixture.RunUntil(() => cup.HasJoined && cup.NumPlayers > 0));
			Assert.Equal(coins - cup.Price, User.Instance.Coins);
			Assert.InRange(cup.Rank, 1, cup.NumPlayers);

			// An event match, from the joined event's row through the prematch and the match to the results, counts in
			// the event's games played.
			PlayFromRow(cup);
			TestGame.PlayMatch();
			UnityEngine.UI.Button continueButton = null;
			ResultsPanel.Instance.OnContinueButtonEnable = b => continueButton = b;
			Assert.True(ServerFixture.RunUntil(() => continueButton != null, 30), "no result");
			TestGame.Click(continueButton);
			Assert.True(ServerFixture.RunUntil(() => MainMenu.Instance != null), "not back in the main menu");
			OpenPanel();
			Assert.True(ServerFixture.RunUntil(() => cup.GamesPlayed == 1));

			// A match of the event is left unplayed and the week ends: the next start goes to the main menu, and the
			// prize for the player's rank has come; claiming it credits its items.
			PlayFromRow(cup);
			Server.ClockOffset = (long)(cup.EndDate - DateTime.UtcNow).TotalMilliseconds + 1000;
			StartAgain();
			Assert.Null(Manager.LocalPlayer.Property<object>("session", null));
			OpenPanel();
			EventInstance prize = EventsManager.Instance.Prizes.Values.Single();
			Assert.Equal(1, prize.GamesPlayed);
			EventDBData.PrizeItemDBData item = prize.Prize.items.Single();
			long before = Inventory.GetCount(item.id);
			TestGame.Click(Row(prize));
			Assert.True(ServerFixture.RunUntil(() => EventsManager.Instance.Prizes.Count == 0 && Inventory.GetCount(item.id) == before + item.value));
			Assert.Null(Manager.LocalPlayer.Property<object>("weekend_cup", null));
		}

		[Fact]
		public void AJoinIsRefusedByAnEntryFilter()
		{
			TestGame.StartAtMainMenu();
			EventInstance cup = EventsManager.Instance.Events["pro_cup"];
			int fp = User.Instance.FP;
			OpenPanel();
			JoinThroughPanel(cup);
			Assert.True(ServerFixture.RunUntil(() => TestGame.Shown() == "Pro Cup is not open to your tier"));
			TestGame.PressPopup();
			Assert.True(EngineLoop.RunUntil(() => TestGame.Shown() == null, 30));
			Assert.False(cup.HasJoined);
			Assert.Equal(fp, User.Instance.FP);
			Transform panel = MainMenu.Instance.HomePanel.transform.Find("EventsPanel");
			TestGame.Click(panel.Find("Close"));
			Assert.False(panel.gameObject.activeSelf);
		}
	}
}
