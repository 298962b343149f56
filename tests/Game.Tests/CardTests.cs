/*
 * Drives the game's inventory tab through the client while the server fixture answers behind it.
 * Each test starts at the main menu, gives items on the server through Give, clicks rows and
 * buttons with TestGame, and waits with RunUntil for the client to show the server's answer. xUnit
 * builds a new instance for each test, so the constructor's reset and Dispose's stop bracket every
 * test. The shared collection keeps these tests from running alongside the others that use the
 * same server.
 */
using System;
using System.Linq;
using GameServer;
using Playground.App;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Game.Tests
{
	// The inventory tab: the tactical cards with their level and lock, crafting one through its info panel, and the
	// contracts.
	[Collection(ServerFixture.Name)]
	public class CardTests : IDisposable
	{
		public CardTests() { TestGame.Reset(); }

		public void Dispose() { TestGame.Stop(); }

		// Changes the player's items on the server; a script message brings the change to the client.
		private static void Give(string item, long n)
		{
			// Reading the count first lets the wait below look for the exact total: with 0 held
			// and n = 2 it waits for 2, and a negative n takes items away the same way.
			long count = User.Instance.Inventory.GetItemCount(item);
			ServerFixture.Start().FindPlayer(Manager.LocalPlayer.Key).Add(item, n);
			Manager.LocalPlayer.ScriptMessage<string>("updateTutorial", "End");
			// RunUntil answers false if the count never reaches the target, which fails the test
			// here rather than at some later, less clear assert.
			Assert.True(ServerFixture.RunUntil(() => User.Instance.Inventory.GetItemCount(item) == count + n));
		}

		private static InventoryPanel OpenInventory()
		{
			TestGame.Click(MainMenu.Instance.transform.Find("NavBar/Inventory"));
			return UnityEngine.Object.FindObjectOfType<InventoryPanel>();
		}

		private static LockerCardElement Card(InventoryPanel panel, string id)
		{
			return panel.GetComponentsInChildren<LockerCardElement>().First(x => x.TacticalCard.ID == id);
		}

		[Fact]
		public void CraftingACardSpendsItsTiersDuplicatesAndCoinsAndRaisesItsLevelOrIsRefused()
		{
			TestGame.StartAtMainMenu();
			Give("super_star1", 2);
			InventoryPanel panel = OpenInventory();
			LockerCardElement element = Card(panel, "super_star1");
			// Clicking the row opens the info panel for that card; the next lines check that it
			// holds the same card and offers an active, interactable craft button.
			TestGame.Click(element);
			CardInfoPanel info = panel.GetComponentInChildren<CardInfoPanel>();
			Assert.Same(element.TacticalCard, info.TacticalCard);
			Assert.True(info.Button.gameObject.activeSelf && info.Button.interactable);

			TestGame.Click(info.Button);
			// The craft is answered by the server, so the new level is waited for rather than read
			// at once.
			Assert.True(ServerFixture.RunUntil(() => element.TacticalCard.Level == 2));
			// The card's row shows the copies left over those the next level needs.
			Assert.Equal("1/4", TestGame.Field<Text>(element, "m_levelText").text);
			Assert.Equal(900, User.Instance.Coins);
			Assert.Equal(4, element.TacticalCard.UpgradeQuantity);
			TestGame.Click(info.transform.Find("Close"));
			Assert.True(ServerFixture.RunUntil(() => !info.gameObject.activeSelf));

			// Request gives back the call's error text; park_the_bus has not been given yet, so it
			// is refused for its cards.
			Assert.Equal("not enough cards", TestGame.Request(cb => User.Instance.Inventory.CraftTacticalCard("park_the_bus", cb)));
			Give("park_the_bus", 1);
			// Coins stand at 900 after the craft, so taking 850 leaves 50, too few for this craft
			// even though the card's copy has now been given.
			Give("coins", -850);
			Assert.Equal("not enough coins", TestGame.Request(cb => User.Instance.Inventory.CraftTacticalCard("park_the_bus", cb)));
			// Both refusals leave the card at level 1.
			Assert.Equal(1, User.Instance.Inventory.Cards["park_the_bus"].Level);
			Assert.Empty(EngineLoop.Exceptions);
		}

		[Fact]
		public void ACardOfALeagueNotReachedShowsLockedAtLevelZeroAndTheContractsTabListsTheContracts()
		{
			TestGame.StartAtMainMenu();
			InventoryPanel panel = OpenInventory();
			LockerCardElement locked = Card(panel, "fergie_time"), owned = Card(panel, "super_star1");
			Assert.Equal(0, locked.TacticalCard.Level);
			// The lock shows in the row's CanvasGroup, which is not interactable, while the owned
			// card's row stays interactable.
			Assert.False(locked.GetComponent<CanvasGroup>().interactable);
			Assert.True(owned.GetComponent<CanvasGroup>().interactable);
			Assert.Equal(2, locked.TacticalCard.UpgradeQuantity);
			Give("fergie_time", 2);
			// Even with the 2 copies its upgrade asks for, the locked card is refused for its
			// lock, not for cards or coins.
			Assert.Equal("card locked", TestGame.Request(cb => User.Instance.Inventory.CraftTacticalCard("fergie_time", cb)));

			TestGame.Click(panel.transform.Find("ContractsToggle"));
			ContractElement contract = panel.GetComponentsInChildren<ContractElement>().Single(x => x.Contract.ID == "contract_5");
			Assert.Equal(2, contract.Contract.Count);
			// With the contracts tab shown, no card row is found under the panel.
			Assert.Null(panel.GetComponentInChildren<LockerCardElement>());
			Assert.Empty(EngineLoop.Exceptions);
		}
	}
}
