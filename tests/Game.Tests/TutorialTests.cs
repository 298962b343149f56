using System;
using System.Linq;
using MsgPack;
using Playground.App;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

namespace Game.Tests
{
	[Collection(ServerFixture.Name)]
	public class TutorialTests : IDisposable
	{
		public TutorialTests() { TestGame.Reset(); }

		public void Dispose() { TestGame.Stop(); }

		[Fact]
		public void TheMainMenuStartsWithoutErrors()
		{
			TestGame.StartAtMainMenu();
			EngineLoop.Run(30);
			Assert.True(EngineLoop.Exceptions.Count == 0, string.Join("\n----\n", EngineLoop.Exceptions.Select(e => e.ToString())));
		}

		[Fact]
		public void TheProfileSceneStartsWithoutErrors()
		{
			TestGame.StartAtMainMenu();
			MessagePackObjectDictionary dic = new MessagePackObjectDictionary();
			dic.Add("name", "X"); dic.Add("level", 1); dic.Add("gamesPlayed", 1); dic.Add("gamesWon", 1); dic.Add("gamesDraw", 0); dic.Add("gamesLose", 0);
			dic.Add("team", MessagePackObject.FromObject(Manager.LocalPlayer.Property<System.Collections.Specialized.HybridDictionary>("team", null)));
			dic.Add("league", MessagePackObject.FromObject(Manager.LocalPlayer.Property<System.Collections.Specialized.HybridDictionary>("league", null)));
			dic.Add("stadium", 1); dic.Add("coachBuilding", 0); dic.Add("coaches", new MessagePackObject(new MessagePackObjectDictionary()));
			int before = EngineLoop.Exceptions.Count;
			MainMenu.Instance.VisitUserProfile(new UserProfile(dic));
			EngineLoop.Run(30);
			Assert.Equal("PlayerProfile", SceneManager.GetActiveScene().name);
			Assert.True(EngineLoop.Exceptions.Count == before, string.Join("\n----\n", EngineLoop.Exceptions.Select(e => e.ToString())));
		}
	}
}
