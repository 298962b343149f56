using System;
using System.IO;
using System.Reflection;
using GameHost;
using Playground;
using Playground.App;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

namespace Game.Tests
{
	// The game as the host runs it, for the job tests (with [Collection(ServerFixture.Name)]): a clean engine and
	// device before each test, and a player signed in through the Login scene.
	public static class TestGame
	{
		public static void Reset()
		{
			Stop();
			EngineLoop.DataPath = Path.Combine(Path.GetTempPath(), "game-" + Guid.NewGuid().ToString("N"));
		}

		public static void Stop()
		{
			SceneBuilder.Detach();
			if (Manager.IsOnline)
				Manager.Stop();
			MatchController.Instance.Reset();
			TeamPanel.OnPlayerAddedToTeam = null; // a tutorial step of an earlier game may still wait on this static
			EngineLoop.Reset();
		}

		// A guest past the tutorial signs in through the Login scene and reaches the main menu; returns its name.
		public static string StartAtMainMenu(string tutorial = "End")
		{
			string name = ServerFixture.NewName();
			Assert.Equal(Error.NONE, ServerFixture.SignIn(name, "pw", true));
			Manager.LocalPlayer.ScriptMessage<string>("updateTutorial", tutorial);
			Assert.True(ServerFixture.RunUntil(() => Manager.LocalPlayer.Property("tutorial", "") == tutorial));
			Manager.Stop();
			PlayerPrefs.SetString("userId", name);
			PlayerPrefs.SetString("pwd", "pw");
			SceneBuilder.Attach(SceneBuilder.FindDataDir());
			SceneManager.LoadScene("Login");
			Assert.True(ServerFixture.RunUntil(() => SceneManager.GetActiveScene().name == "MainMenu", 30), "not in MainMenu");
			return name;
		}

		// A tap on a button, which does nothing unless it is active and interactable.
		public static void Click(Component button)
		{
			button.GetComponent<Button>().OnPointerClick(null);
		}

		// A tap on the OK (or Cancel) button of the popup that shows.
		public static void PressPopup(bool ok = true)
		{
			Popup popup = UnityEngine.Object.FindObjectOfType<Popup>();
			Assert.NotNull(popup);
			Click(ok ? popup.OkButton : popup.CancelButton);
		}

		// The text of the popup that shows, null when none shows.
		public static string Shown()
		{
			Popup popup = UnityEngine.Object.FindObjectOfType<Popup>();
			return popup != null ? ((Text)typeof(BasePopup).GetField("m_content", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(popup)).text : null;
		}

		// Runs one of the game's server calls that answers an error string (null on success) and returns it.
		public static string Request(Action<Action<string>> request)
		{
			string error = "no answer";
			bool done = false;
			request(e => { error = e; done = true; });
			Assert.True(ServerFixture.RunUntil(() => done), "no answer");
			return error;
		}
	}
}
