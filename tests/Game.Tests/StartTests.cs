using System;
using GameHost;
using Playground;
using Playground.App;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

namespace Game.Tests
{
	// The start: the host's Login scene signs in, downloads and loads the tuning data and opens the next scene.
	[Collection(ServerFixture.Name)]
	public class StartTests : IDisposable
	{
		public StartTests()
		{
			TestGame.Reset();
		}

		public void Dispose()
		{
			TestGame.Stop();
		}

		// Loads "Login" as the host does and runs it until the game leaves it; returns the saved guest name.
		private static string Start()
		{
			// The exceptions of the Login scene, counted before the builder makes the next scene.
			int loginErrors = -1;
			UnityEngine.Events.UnityAction<Scene, LoadSceneMode> left = (s, m) => loginErrors = EngineLoop.Exceptions.Count;
			SceneManager.sceneLoaded += left;
			SceneBuilder.Attach(SceneBuilder.FindDataDir());
			SceneManager.LoadScene("Login");
			loginErrors = -1;
			Slider progress = GameObject.Find("Progress").GetComponent<Slider>();
			float shown = 0;
			Assert.True(ServerFixture.RunUntil(() =>
			{
				shown = progress ? progress.value : shown;
				return SceneManager.GetActiveScene().name != "Login";
			}, 30), "still in Login");
			SceneManager.sceneLoaded -= left;
			Assert.Equal(0, loginErrors);
			Assert.True(Manager.IsOnline);
			Assert.Equal(1f, shown);
			Assert.Equal("FirstGame", Manager.LocalPlayer.Property("tutorial", "None"));
			Assert.Equal(11, MatchController.Instance.Team.Players.Count);
			Assert.Equal("Simulation", SceneManager.GetActiveScene().name);
			return PlayerPrefs.GetString("userId");
		}

		[Fact]
		public void ANewGuestReachesTheFirstGameAndSignsInAgainWithTheSavedCredentials()
		{
			string guest = Start();
			Assert.StartsWith("GuestUser-", guest);
			// The first game's tutorial dialog shows its text, not its id.
			TutorialDialog dialog = TutorialManager.Instance.Dialog;
			Assert.True(ServerFixture.RunUntil(() => dialog.gameObject.activeSelf, 30));
			string text = TestGame.Field<Text>(dialog, "m_text").text;
			Assert.NotEmpty(text);
			Assert.DoesNotContain("ID_", text);
			long key = Manager.LocalPlayer.Key;
			TestGame.Stop();
			Assert.Equal(guest, Start());
			Assert.Equal(key, Manager.LocalPlayer.Key);
		}

		[Fact]
		public void AWrongSavedPasswordMakesANewGuest()
		{
			string name = ServerFixture.NewName(), password = "SomePassword";
			Assert.Equal(Error.NONE, ServerFixture.SignIn(name, password, true));
			Manager.Stop();
			PlayerPrefs.SetString("userId", name);
			PlayerPrefs.SetString("pwd", "wrong");
			PlayerPrefs.Save();
			string guest = Start();
			Assert.NotEqual(name, guest);
			// The new guest's saved password is its own, not the other account's.
			Assert.NotEqual(password, PlayerPrefs.GetString("pwd"));
			Assert.NotEqual("wrong", PlayerPrefs.GetString("pwd"));
		}
	}
}
