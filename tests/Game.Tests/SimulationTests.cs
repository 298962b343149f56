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
	// A league match: the host builds "Simulation" from its data and the match plays the server's goal timeline.
	[Collection(ServerFixture.Name)]
	public class SimulationTests : IDisposable
	{
		public SimulationTests() { TestGame.Reset(); }

		public void Dispose() { TestGame.Stop(); }

		[Fact]
		public void AMatchScoresTheServersGoalsThroughHalfTimeAndEndsOnTheResults()
		{
			TestGame.StartAtMainMenu();

			Assert.Null(TestGame.Request(cb => MatchController.Instance.RequestChallenge(null, cb)));
			Assert.Null(TestGame.Request(cb => MatchController.Instance.StartChallenge(cb)));
			SceneManager.LoadScene("Simulation");

			TeamEntity home = null, away = null;
			bool halfTime = false;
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
				return SceneManager.GetActiveScene().name == "Results";
			}, 40000), "no full time");

			Assert.True(halfTime);
			Assert.Empty(EngineLoop.Exceptions);
			Assert.Equal(MatchController.Instance.Goals.Count(g => g.team == 0), home.Score);
			Assert.Equal(MatchController.Instance.Goals.Count(g => g.team == 1), away.Score);
		}
	}
}
