using System;
using System.Linq;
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
			Assert.True(MainMenu.Instance.HomePanel.gameObject.activeSelf);
			foreach (NavBarTab tab in new[] { NavBarTab.Team, NavBarTab.Shop, NavBarTab.Inventory, NavBarTab.Home })
			{
				MainMenu.Instance.TogglePanel(tab);
				EngineLoop.Run(30);
				Console.Error.WriteLine("TAB " + tab + " team=" + MainMenu.Instance.TeamPanel.gameObject.activeSelf + " home=" + MainMenu.Instance.HomePanel.gameObject.activeSelf + " shop=" + MainMenu.Instance.ShopPanel.gameObject.activeSelf + " ex=" + EngineLoop.Exceptions.Count);
			}
			Assert.True(EngineLoop.Exceptions.Count == 0, string.Join("\n----\n", EngineLoop.Exceptions.Select(e => e.ToString())));
		}
	}
}
