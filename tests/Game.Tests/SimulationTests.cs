using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using GameHost;
using Playground;
using Playground.App;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

namespace Game.Tests
{
	// A league match as the user plays it: the home panel asks for a challenge, Prematch kicks off, the host builds
	// "Simulation" and the match plays the server's goal timeline, Results takes the result, back to the main menu.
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

			// The league panel's play button (HomePanel.CreateChallenge).
			MainMenu.Instance.HomePanel.OpenLeaguePanel();
			EngineLoop.Frame();
			MainMenu.Instance.HomePanel.LeaguePanel.PlayButton.onClick.Invoke();
			Assert.True(ServerFixture.RunUntil(() => PrematchMenu.Instance != null), "no prematch");
			// The user picks a card in the card selection popup: opens a slot, taps a card, uses it, confirms.
			PrematchMenu.Instance.AddCard(null);
			CardSelectionPopup cards = PrematchMenu.Instance.CardSelectionPopup;
			cards.Cards[0].onClicked(cards.Cards[0]);
			cards.CardInfoPanel.OnButtonClicked();
			EngineLoop.Frame();
			cards.ConfirmCards();
			TacticalCard card = MatchController.Instance.GetUserCard(0);
			Assert.Equal(cards.Cards[0].TacticalCard, card);
			PrematchMenu.Instance.OpenTeamPanel();
			EngineLoop.Frame();
			PrematchMenu.Instance.CloseTeamPanel();
			PrematchMenu.Instance.Kickoff();

			TeamEntity home = null, away = null;
			bool halfTime = false, results = false, cardPlayed = false, subbed = false;
			Assert.True(EngineLoop.RunUntil(() =>
			{
				if (home == null && Simulation.Instance != null && Simulation.Instance.HomeTeam != null)
				{
					home = Simulation.Instance.HomeTeam;
					away = Simulation.Instance.AwayTeam;
				}
				if (home != null && Simulation.Instance != null && GameHUD.Instance.PlayerCards[0].gameObject.activeSelf && Simulation.Instance.GameMinutes >= 10 && !Simulation.Instance.IsPaused)
					GameHUD.Instance.PlayCard(0, card);
				HalftimePopup popup = UnityEngine.Object.FindObjectOfType<HalftimePopup>();
				if (popup != null && !halfTime)
				{
					halfTime = true;
					// The server took the user's card.
					List<object> played = (List<object>)((Dictionary<string, object>)ServerFixture.Start().FindPlayer(Manager.LocalPlayer.Key).Map("session")["challenge"])["playedCards"];
					cardPlayed = played.Cast<Dictionary<string, object>>().Any(x => (long)x["team"] == 0 && (string)x["cardId"] == card.ID);
					// Team management: a substitute comes on for a forward, then continue.
					popup.OnCancelClicked();
					Team team = MatchController.Instance.Team;
					PlayerInstance starter = team.Players.Values.First(x => x.PitchPosition == 11);
					team.SubstitutePlayer(team.Players.Values.First(x => x.PitchPosition == 0), 11, starter, false, e =>
					{
						subbed = e == null && team.GetPlayerFromPitchosition(11) != starter;
						UnityEngine.Object.FindObjectOfType<SimTeamPanel>().OnContinueClick();
					});
				}
				return ResultsPanel.Instance != null;
			}, 40000), "no full time");
			ResultsPanel.Instance.OnContinueButtonEnable = b => results = true;
			Assert.True(ServerFixture.RunUntil(() => results), "no results");

			Assert.True(halfTime && cardPlayed && subbed);
			League league = User.Instance.League;
			Assert.Equal(home.Score, league.GoalsScored);
			Assert.Equal(away.Score, league.GoalsConceded);
			Assert.Equal(1, league.PlayedGames);
			Assert.Equal(home.Score > away.Score ? 1 : 0, league.Won);
			Assert.True(User.Instance.XP > xp && User.Instance.Coins > coins);
			Assert.Null(User.Instance.GetSessionData());

			ResultsPanel.Instance.GoBackToPrematch();
			Assert.True(ServerFixture.RunUntil(() => MainMenu.Instance != null), "not back in the main menu");
			MainMenu.Instance.HomePanel.OpenLeaguePanel();
			EngineLoop.Run(5);
			Assert.Equal("1/10", ((UnityEngine.UI.Text)typeof(LeaguePanel).GetField("m_gamesPlayed", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(MainMenu.Instance.HomePanel.LeaguePanel)).text);
			SceneManager.sceneLoaded -= loaded;
			Assert.True(errors == EngineLoop.Exceptions.Count, string.Join("\n", EngineLoop.Exceptions.Skip(errors)));
		}
	}
}
