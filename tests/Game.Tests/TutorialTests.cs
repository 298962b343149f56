using System;
using System.Collections.Specialized;
using System.Linq;
using GameHost;
using MsgPack;
using Playground.App;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

namespace Game.Tests
{
	// The tutorial from a new guest's start: the first game in Simulation, then the team name in MainMenu.
	[Collection(ServerFixture.Name)]
	public class TutorialTests : IDisposable
	{
		public TutorialTests() { TestGame.Reset(); }

		public void Dispose() { TestGame.Stop(); }

		static string Step() { return Manager.LocalPlayer.Property("tutorial", ""); }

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

		[Fact]
		public void AVisitedProfileOpensItsScene()
		{
			TestGame.StartAtMainMenu();
			MessagePackObjectDictionary dic = new MessagePackObjectDictionary();
			foreach (string key in new[] { "level", "gamesPlayed", "gamesWon", "gamesDraw", "gamesLose", "stadium", "coachBuilding" })
				dic.Add(key, 1);
			dic.Add("name", "Visited");
			dic.Add("team", MessagePackObject.FromObject(Manager.LocalPlayer.Property<HybridDictionary>("team", null)));
			dic.Add("league", MessagePackObject.FromObject(Manager.LocalPlayer.Property<HybridDictionary>("league", null)));
			dic.Add("coaches", new MessagePackObject(new MessagePackObjectDictionary()));
			MainMenu.Instance.VisitUserProfile(new UserProfile(dic));
			EngineLoop.Run(30);
			Assert.Equal("PlayerProfile", SceneManager.GetActiveScene().name);
			Assert.True(EngineLoop.Exceptions.Count == 0, string.Join("\n----\n", EngineLoop.Exceptions.Select(e => e.ToString())));
		}
	}
}
