using System;
using System.Collections.Generic;
using System.Linq;
using GameHost;
using Playground;
using Playground.App;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using Xunit;

namespace Game.Tests
{
	// A league match as the user plays it: the home panel asks for a challenge, Prematch kicks off, the host builds
	// "Simulation" and the match plays the server's goal timeline, Results takes the result, back to the main menu.
	// It is the season's last game, with the points for the play-offs.
	[Collection(ServerFixture.Name)]
	public class SimulationTests : IDisposable
	{
		public SimulationTests() { TestGame.Reset(); }

		public void Dispose() { TestGame.Stop(); }

		[Fact]
		public void AMatchScoresTheServersGoalsThroughHalfTimeAndEndsOnTheResults()
		{
			TestGame.StartAtMainMenu();
			// The exceptions from the Prematch scene on to the main menu again, counted before the builder makes Prematch.
			int errors = -1;
			UnityEngine.Events.UnityAction<Scene, LoadSceneMode> loaded = (s, m) => errors = errors < 0 ? EngineLoop.Exceptions.Count : errors;
			SceneBuilder.Detach();
			SceneManager.sceneLoaded += loaded;
			SceneBuilder.Attach(SceneBuilder.FindDataDir());
			int xp = User.Instance.XP, coins = User.Instance.Coins;
			MatchTests.SetLeague("amateur", 4, 2, 3);

			// The league panel's play button (HomePanel.CreateChallenge).
			TestGame.ToPrematch();
			// The user picks a card: the card selector opens the popup, a tap on a card shows it, once shown its button
			// puts it in a slot, and confirm.
			PrematchMenu menu = PrematchMenu.Instance;
			TestGame.Click(menu.CardSelector.transform);
			CardSelectionPopup cards = menu.CardSelectionPopup;
			TestGame.Click(cards.Cards[0]);
			EngineLoop.Run(10);
			TestGame.Click(cards.CardInfoPanel.Button);
			EngineLoop.Frame();
			TestGame.Click(cards.ConfirmButton);
			TacticalCard card = MatchController.Instance.GetUserCard(0);
			Assert.Equal(cards.Cards[0].TacticalCard, card);
			// The team panel: another formation from the formation popup.
			Team team = MatchController.Instance.Team;
			TestGame.Click(menu.transform.Find("TeamButton"));
			TeamPanel teamPanel = UnityEngine.Object.FindObjectOfType<TeamPanel>();
			TestGame.Click(teamPanel.transform.Find("FormationButton"));
			FormationElement formation = UnityEngine.Object.FindObjectsOfType<FormationElement>().First(x => x.Data.ID != team.Formation.ID);
			TestGame.Click(formation);
			TestGame.Click(UnityEngine.Object.FindObjectOfType<FormationPopup>().OkButton);
			Assert.True(ServerFixture.RunUntil(() => team.Formation.ID == formation.Data.ID), "no formation change");
			TestGame.Click(teamPanel.transform.parent.Find("Close"));
			// The overlay's rows show the main players in pitch order again.
			Assert.Equal(team.Players.Values.Where(x => x.IsMain).OrderBy(x => x.PitchPosition).Select(x => x.Name),
				TestGame.Field<List<PrematchOverlayListElement>>(TestGame.Field<PrematchOverlayPanel>(menu, "m_overlayPanel"), "m_homePlayers")
					.Select(x => TestGame.Field<UnityEngine.UI.Text>(x, "m_name").text));
			TestGame.Click(menu.KickoffButton);
			Assert.True(ServerFixture.RunUntil(() => Simulation.Instance != null), "no kick-off");

			// The match: the card dragged from its slot onto the pitch after ten minutes, on to half time.
			TeamEntity home = null, away = null;
			HalftimePopup halfTime = null;
			bool dragged = false;
			Assert.True(EngineLoop.RunUntil(() =>
			{
				if (home == null && Simulation.Instance != null && Simulation.Instance.HomeTeam != null)
				{
					home = Simulation.Instance.HomeTeam;
					away = Simulation.Instance.AwayTeam;
				}
				if (home != null && !dragged && Simulation.Instance.GameMinutes >= 10 && !Simulation.Instance.IsPaused)
				{
					dragged = true;
					GameHUD.Instance.PlayerCards[0].OnBeginDrag(new PointerEventData(EventSystem.current));
					UnityEngine.Object.FindObjectOfType<CardDropHandler>().OnDrop(new PointerEventData(EventSystem.current));
				}
				return (halfTime = UnityEngine.Object.FindObjectOfType<HalftimePopup>()) != null;
			}, 40000), "no half time");
			// The server took the user's card.
			List<object> played = (List<object>)((Dictionary<string, object>)ServerFixture.Start().FindPlayer(Manager.LocalPlayer.Key).Map("session")["challenge"])["playedCards"];
			Assert.Contains(played.Cast<Dictionary<string, object>>(), x => (long)x["team"] == 0 && (string)x["cardId"] == card.ID);
			// Team management: a tap on a substitute, the card's sub button, a tap on the forward he replaces, continue.
			TestGame.Click(halfTime.CancelButton);
			teamPanel = UnityEngine.Object.FindObjectOfType<SimTeamPanel>().GetComponentInChildren<TeamPanel>();
			PlayerInstance sub = teamPanel.PlayerElements.First(x => x.PlayerInstance.IsSub).PlayerInstance;
			PlayerInstance starter = team.GetPlayerFromPitchosition(11);
			TestGame.Click(teamPanel.PlayerElements.Find(x => x.PlayerInstance == sub));
			EngineLoop.Run(10);
			TestGame.Click(teamPanel.PlayerCardPopup.CardPanel.SubButton);
			TestGame.Click(teamPanel.PlayerElements.Find(x => x.PlayerInstance == starter));
			Assert.True(ServerFixture.RunUntil(() => team.GetPlayerFromPitchosition(11) == sub && teamPanel.AllowInteraction), "no substitution");
			TestGame.Click(UnityEngine.Object.FindObjectOfType<SimTeamPanel>().transform.Find("Continue"));

			Assert.True(EngineLoop.RunUntil(() => ResultsPanel.Instance != null, 40000), "no full time");
			UnityEngine.UI.Button continueButton = null;
			ResultsPanel.Instance.OnContinueButtonEnable = b => continueButton = b;
			// The play-offs are reached: the league panel tells so until the user closes it.
			LeagueChangePanel leagueChange = null;
			Assert.True(ServerFixture.RunUntil(() => (leagueChange = UnityEngine.Object.FindObjectOfType<LeagueChangePanel>()) != null, 30), "no league change");
			EngineLoop.Run(10);
			Assert.Null(continueButton);
			TestGame.Click(leagueChange.transform.Find("Close"));
			Assert.True(ServerFixture.RunUntil(() => continueButton != null), "no results");

			League league = User.Instance.League;
			Assert.Equal(home.Score, league.GoalsScored);
			Assert.Equal(away.Score, league.GoalsConceded);
			Assert.Equal(10, league.PlayedGames);
			Assert.Equal(home.Score > away.Score ? 5 : 4, league.Won);
			Assert.NotNull(league.PlayOffs);
			Assert.True(User.Instance.XP > xp && User.Instance.Coins > coins);
			Assert.Null(User.Instance.GetSessionData());

			TestGame.Click(continueButton);
			Assert.True(ServerFixture.RunUntil(() => MainMenu.Instance != null), "not back in the main menu");
			TestGame.Click(MainMenu.Instance.HomePanel.LeagueButton);
			EngineLoop.Run(5);
			Assert.Equal("10/10", TestGame.Field<UnityEngine.UI.Text>(MainMenu.Instance.HomePanel.LeaguePanel, "m_gamesPlayed").text);
			// The next prematch starts with the card used last in its first slot, and no longer in the grid.
			TestGame.Click(MainMenu.Instance.HomePanel.LeaguePanel.PlayButton);
			Assert.True(ServerFixture.RunUntil(() => PrematchMenu.Instance != null), "no second prematch");
			TestGame.Click(PrematchMenu.Instance.CardSelector.transform);
			cards = PrematchMenu.Instance.CardSelectionPopup;
			Assert.Equal(card.ID, cards.SelectedCards[0].TacticalCard.ID);
			Assert.False(cards.Cards.Find(x => x.TacticalCard.ID == card.ID).gameObject.activeSelf);
			SceneManager.sceneLoaded -= loaded;
			Assert.True(errors == EngineLoop.Exceptions.Count, string.Join("\n", EngineLoop.Exceptions.Skip(errors)));
		}
	}
}
