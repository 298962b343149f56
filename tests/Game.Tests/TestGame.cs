using System;
using System.IO;
using System.Linq;
using System.Reflection;
using GameHost;
using Playground;
using Playground.App;
using UnityEngine;
using UnityEngine.EventSystems;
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

		// A tap on a button (or a toggle), which does nothing unless it is active and interactable; the player waits
		// until the game's input (its UIManager's raycast filter, which the tutorial narrows) lets it through.
		public static void Click(Component button)
		{
			Assert.True(ServerFixture.RunUntil(() => LetsThrough(button.transform)), "input held from " + button.name);
			Button b = button.GetComponent<Button>();
			if (b != null)
				b.OnPointerClick(null);
			else
				button.GetComponent<Toggle>().OnPointerClick(null);
		}

		// As UIManager.IsRaycastLocationValid: with no input target the input's switch, else only the target and what
		// lies on it.
		static bool LetsThrough(Transform t)
		{
			UIManager input = UIManager.Instance;
			if (input == null || !Under(t, input.transform))
				return true;
			return input.InputTarget == null ? input.EnableInput : Under(t, input.InputTarget);
		}

		static bool Under(Transform t, Transform parent)
		{
			for (; t != null; t = t.parent)
				if (t == parent)
					return true;
			return false;
		}

		// Taps the home screen's island view where its camera shows the building with this tag.
		public static void TapIsland(string tag)
		{
			IslandController island = MainMenu.Instance.HomePanel.IslandController;
			RectTransform view = island.GetComponent<RectTransform>();
			Vector3 v = island.Camera.WorldToViewportPoint(GameObject.FindWithTag(tag).transform.position);
			EngineLoop.Tap(new Vector2(view.position.x + (v.x - 0.5f) * view.sizeDelta.x, view.position.y + (v.y - 0.5f) * view.sizeDelta.y));
			EngineLoop.Run(2);
		}

		// Begins the drag of this object, whose dragged part is this transform, and moves the finger to two points of the
		// screen: each time the dragged part is seen under it, through the scene's camera or, on an overlay canvas, at its
		// own position. The finger lifts; the test drops.
		public static void Drag(IDragHandler handler, Transform dragged, bool overlay = false)
		{
			PointerEventData finger = new PointerEventData(EventSystem.current);
			((IBeginDragHandler)handler).OnBeginDrag(finger);
			foreach (Vector2 at in new[] { new Vector2(400, 200), new Vector2(640, 400) })
			{
				EngineLoop.Touch(at);
				finger.position = at;
				handler.OnDrag(finger);
				Vector3 seen = overlay ? dragged.position : Camera.main.WorldToScreenPoint(dragged.position);
				Assert.Equal(at, new Vector2((float)Math.Round(seen.x), (float)Math.Round(seen.y)));
			}
			EngineLoop.Touch();
		}

		// The home screen's league button, then the league panel's play button: the challenge, up to the prematch.
		public static void ToPrematch()
		{
			HomePanel home = MainMenu.Instance.HomePanel;
			Click(home.LeagueButton);
			EngineLoop.Frame();
			Click(home.LeaguePanel.PlayButton);
			Assert.True(ServerFixture.RunUntil(() => PrematchMenu.Instance != null), "no prematch");
		}

		// The prematch's kick-off button, then the match, with OK on the half-time popup, until the results show.
		public static void PlayMatch()
		{
			Click(PrematchMenu.Instance.KickoffButton);
			Assert.True(ServerFixture.RunUntil(() => Simulation.Instance != null), "no kick-off");
			Assert.True(RunPastHalfTime(() => ResultsPanel.Instance != null, 200000), "no full time " + SceneManager.GetActiveScene().name + " " + string.Join("\n", EngineLoop.Exceptions.Take(3)));
		}

		// Runs the match's frames until the condition holds, with OK pressed on the half-time popup when it shows.
		public static bool RunPastHalfTime(Func<bool> condition, int frames)
		{
			bool pressed = false;
			return EngineLoop.RunUntil(() =>
			{
				HalftimePopup halfTime = UnityEngine.Object.FindObjectOfType<HalftimePopup>();
				if (halfTime != null && !pressed)
				{
					Click(halfTime.OkButton);
					pressed = true;
				}
				return condition();
			}, frames);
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
			return popup != null ? Field<Text>(popup, "m_content").text : null;
		}

		// A component's private field, declared on its class or a base class.
		public static T Field<T>(object o, string name)
		{
			Type t = o.GetType();
			while (t.GetField(name, BindingFlags.NonPublic | BindingFlags.Instance) == null)
				t = t.BaseType;
			return (T)t.GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(o);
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
