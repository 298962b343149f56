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
		public SimulationTests()
		{
			if (Manager.IsOnline)
				Manager.Stop();
			EngineLoop.Reset();
			EngineLoop.DataPath = Path.Combine(Path.GetTempPath(), "sim-" + Guid.NewGuid().ToString("N"));
		}

		public void Dispose()
		{
			SceneBuilder.Detach();
			if (Manager.IsOnline)
				Manager.Stop();
			MatchController.Instance.Reset();
			EngineLoop.Reset();
		}

		// Runs a server request of MatchController and returns its error (null on success).
		private static string Request(Action<Action<string>> request)
		{
			string error = "no answer";
			bool done = false;
			request(e => { error = e; done = true; });
			Assert.True(ServerFixture.RunUntil(() => done));
			return error;
		}

		[Fact]
		public void AMatchScoresTheServersGoalsThroughHalfTimeAndEndsOnTheResults()
		{
			// A guest past the tutorial's first game signs in through the Login scene to the main menu.
			string name = ServerFixture.NewName();
			Assert.Equal(Error.NONE, ServerFixture.SignIn(name, "pw", true));
			Manager.LocalPlayer.ScriptMessage<string>("updateTutorial", "End");
			Assert.True(ServerFixture.RunUntil(() => Manager.LocalPlayer.Property("tutorial", "") == "End"));
			Manager.Stop();
			PlayerPrefs.SetString("userId", name);
			PlayerPrefs.SetString("pwd", "pw");
			SceneBuilder.Attach(SceneBuilder.FindDataDir());
			SceneManager.LoadScene("Login");
			Assert.True(ServerFixture.RunUntil(() => SceneManager.GetActiveScene().name == "MainMenu", 30));

			Assert.Null(Request(cb => MatchController.Instance.RequestChallenge(null, cb)));
			Assert.Null(Request(cb => MatchController.Instance.StartChallenge(cb)));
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
