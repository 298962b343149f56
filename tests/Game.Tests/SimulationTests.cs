using System;
using System.IO;
using System.Linq;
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
			// The exceptions from the Prematch scene on, counted before the builder makes it.
			int errors = -1;
			UnityEngine.Events.UnityAction<Scene, LoadSceneMode> loaded = (s, m) => errors = errors < 0 ? EngineLoop.Exceptions.Count : errors;
			SceneBuilder.Detach();
			SceneManager.sceneLoaded += loaded;
			SceneBuilder.Attach(SceneBuilder.FindDataDir());
			int xp = User.Instance.XP, coins = User.Instance.Coins;

			MainMenu.Instance.HomePanel.CreateChallenge();
			Assert.True(ServerFixture.RunUntil(() => PrematchMenu.Instance != null), "no prematch");
			PrematchMenu.Instance.Kickoff();

			TeamEntity home = null, away = null;
			bool halfTime = false, results = false;
			Assert.True(EngineLoop.RunUntil(() =>
			{
				if (home == null && Simulation.Instance != null && Simulation.Instance.HomeTeam != null)
				{
					home = Simulation.Instance.HomeTeam;
					away = Simulation.Instance.AwayTeam;
				}
				HalftimePopup popup = UnityEngine.Object.FindObjectOfType<HalftimePopup>();
				if (popup != null && !halfTime)
				{
					halfTime = true;
					popup.OnOkClicked();
				}
				if (ResultsPanel.Instance != null && ResultsPanel.Instance.OnContinueButtonEnable == null)
					ResultsPanel.Instance.OnContinueButtonEnable = b => results = true;
				return results;
			}, 60000), "no results " + SceneManager.GetActiveScene().name + " " + string.Join("\n", EngineLoop.Exceptions.Skip(errors).Take(4)));

			Assert.True(halfTime);
			Assert.Equal(errors, EngineLoop.Exceptions.Count);
			League league = User.Instance.League;
			Assert.Equal(home.Score, league.GoalsScored);
			Assert.Equal(away.Score, league.GoalsConceded);
			Assert.Equal(1, league.PlayedGames);
			Assert.Equal(home.Score > away.Score ? 1 : 0, league.Won);
			Assert.True(User.Instance.XP > xp && User.Instance.Coins > coins);
			Assert.Null(User.Instance.GetSessionData());

			SceneManager.sceneLoaded -= loaded;
			ResultsPanel.Instance.GoBackToPrematch();
			Assert.True(ServerFixture.RunUntil(() => MainMenu.Instance != null), "not back in the main menu");
		}
	}
}
