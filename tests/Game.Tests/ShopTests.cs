using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Assets.SimpleAndroidNotifications;
using UnityEngine;
using UnityEngine.Purchasing;
using UnityEngine.UI;
using Xunit;

namespace Game.Tests
{
	// The shop jobs from the main menu: the free bag, shop items, squad slots and in-app items, each from its screen's
	// handler through the game's classes to the server (or store) stand-in and back to the screen.
	[Collection(ServerFixture.Name)]
	public class ShopTests : IDisposable
	{
		public ShopTests()
		{
			TestGame.Reset();
			TestGame.StartAtMainMenu();
		}

		public void Dispose() { TestGame.Stop(); }

		private static UserInventory Inventory { get { return User.Instance.Inventory; } }

		private static T Field<T>(object o, string name)
		{
			Type t = o.GetType();
			while (t.GetField(name, BindingFlags.NonPublic | BindingFlags.Instance) == null)
				t = t.BaseType;
			return (T)t.GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(o);
		}

		private static Popup Popup { get { return MainMenu.Instance.transform.Find("Popup").GetComponent<Popup>(); } }

		// The shared popup's text, when it shows.
		private static string Shown()
		{
			return Popup.gameObject.activeSelf ? Field<Text>(Popup, "m_content").text : null;
		}

		private static ShopElement ShopItem(string id)
		{
			MainMenu.Instance.TogglePanel(NavBarTab.Shop);
			EngineLoop.Run(2);
			return UnityEngine.Object.FindObjectsOfType<ShopElement>().First(e => Field<ShopItem>(e, "m_item") != null && Field<ShopItem>(e, "m_item").ID == id);
		}

		// The rewards the bag reward panel lists, by item id.
		private static int Reward(string id)
		{
			Assert.True(MainMenu.Instance.ShopPanel.BagRewardPanel.gameObject.activeInHierarchy);
			return Field<List<BagRewardElement>>(MainMenu.Instance.ShopPanel.BagRewardPanel, "m_rewardElements")
				.Where(e => e.Reward.m_id == id).Sum(e => e.Reward.m_quantity);
		}

		private static string Errors()
		{
			return string.Join("\n", EngineLoop.Exceptions.Select(e => e.ToString()).Where(e => new[] { "Shop", "Bag", "Reserve" }.Any(e.Contains)));
		}

		[Fact]
		public void FreeBagsOpenIntoTheInventoryAndRechargeThenTheElementShowsTheWait()
		{
			HomeFreeBagElement freeBag = MainMenu.Instance.HomePanel.FreeBagButton.GetComponent<HomeFreeBagElement>();
			int coins = Inventory.Coins;
			TestGame.Click(freeBag);
			Assert.True(ServerFixture.RunUntil(() => Inventory.FreeBagsCount == 1));
			Assert.Equal(coins + Reward("coins"), Inventory.Coins);
			Assert.InRange(Reward("coins"), 50, 100);
			Assert.InRange(Inventory.NextFreeBagTime, 14390, 14400);
			// The bag drops its first item, the coins.
			BagItem revealed = Field<BagItem>(MainMenu.Instance.ShopPanel.BagRewardPanel, "m_rewardItem");
			Assert.True(ServerFixture.RunUntil(() => Field<Text>(revealed, "m_quantity").text == "+" + Reward("coins")));
			int reminder = PlayerPrefs.GetInt("FreebagNotificationId");
			Assert.Contains(NotificationManager.Scheduled, n => n.id == reminder);

			TestGame.Click(freeBag);
			Assert.True(ServerFixture.RunUntil(() => Inventory.FreeBagsCount == 0));
			Assert.DoesNotContain(NotificationManager.Scheduled, n => n.id == reminder);
			Assert.Contains(NotificationManager.Scheduled, n => n.id == PlayerPrefs.GetInt("FreebagNotificationId"));
			EngineLoop.Run(31);
			Assert.Matches("^0(4h00|3h59)m$", Field<Text>(freeBag, "m_labelValue").text);
			Assert.False(freeBag.GetComponent<Button>().interactable);

			// With none left no request goes out: the callback never comes and nothing changes.
			coins = Inventory.Coins;
			bool answered = false;
			Inventory.OpenFreeBag((e, r) => answered = true);
			EngineLoop.Run(60);
			Assert.False(answered);
			Assert.Equal(coins, Inventory.Coins);
			Assert.Equal("", Errors());
		}

		[Fact]
		public void ItemsBoughtWithFuryPointsAndCoinsUntilTheBagCannotBePaid()
		{
			TestGame.Click(ShopItem("coins_1000"));
			TestGame.PressPopup();
			Assert.True(ServerFixture.RunUntil(() => Shown() == "Purchase Success!"));
			Assert.Equal(2000, Inventory.Coins);
			Assert.Equal(40, Inventory.FP);

			// A bag shows its contents first, then its rewards.
			TestGame.Click(ShopItem("bag_small"));
			BagContentPopup contents = UnityEngine.Object.FindObjectOfType<BagContentPopup>();
			Assert.Equal("200\n-\n400", Field<Text>(contents, "m_coins").text);
			contents.PurchaseBag();
			TestGame.PressPopup();
			Assert.True(ServerFixture.RunUntil(() => MainMenu.Instance.ShopPanel.BagRewardPanel.gameObject.activeSelf));
			Assert.False(contents.gameObject.activeSelf);
			Assert.Equal(1000 + Reward("coins"), Inventory.Coins);
			Assert.Equal(40 + Reward("fury_points"), Inventory.FP);
			Assert.Equal(1, Reward("contract_5") + Reward("contract_10"));

			// The big bag costs 50 fury points: the screen refuses it, and so does the server.
			int fp = Inventory.FP;
			TestGame.Click(ShopItem("bag_big"));
			contents.PurchaseBag();
			Assert.Equal("You don't have enough currency to buy this item", Shown());
			ShopItem bigBag = GameData.Instance.ShopData.GetShopItems(ShopCategory.bags).First(i => i.ID == "bag_big");
			Assert.Equal("Not enough fury points", TestGame.Request(cb => ShopController.Instance.BuyItem(bigBag, (e, r) => cb(e))));
			Assert.Equal(fp, Inventory.FP);
			Assert.Equal("", Errors());
		}

		[Fact]
		public void SquadSlotsCostTheirPriceByTheSlotsHeldUntilTheFuryPointsRunOut()
		{
			MainMenu.Instance.TogglePanel(NavBarTab.Team);
			EngineLoop.Run(2);
			TeamReserveUnlock unlock = UnityEngine.Object.FindObjectsOfType<TeamReserveUnlock>().First(u => u.gameObject.activeSelf && !u.Locked);
			Assert.Equal("10", Field<Text>(unlock, "m_price").text);
			TestGame.Click(unlock);
			TestGame.PressPopup();
			Assert.True(ServerFixture.RunUntil(() => User.Instance.PlayerSlots == 6));
			Assert.Equal(40, Inventory.FP);
			Assert.Equal(1, User.Instance.SlotsPurchased);

			Assert.Null(TestGame.Request(cb => ShopController.Instance.BuyPlayerSlot((e, n) => cb(e))));
			Assert.Equal(20, Inventory.FP);
			Assert.Equal("Not enough fury points", TestGame.Request(cb => ShopController.Instance.BuyPlayerSlot((e, n) => cb(e))));
			Assert.Equal(7, User.Instance.PlayerSlots);
			Assert.Equal("", Errors());
		}

		[Fact]
		public void AnUnpaidInAppPurchaseReachesThePlayerAndCreditsNothing()
		{
			TestGame.Click(ShopItem("fp_100"));
			TestGame.PressPopup();
			Assert.True(ServerFixture.RunUntil(() => Shown() == "PaymentDeclined"));
			EngineLoop.Run(30);
			Assert.Equal(50, Inventory.FP);
			Assert.Empty(StandInStore.ConfirmedTransactions);
			Assert.Equal("", Errors());
		}
	}
}
