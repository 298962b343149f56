using System;
using System.Collections.Generic;
using System.Linq;
using Assets.SimpleAndroidNotifications;
using Playground;
using Playground.App;
using Playground.Extension;
using UnityEngine;
using UnityEngine.Purchasing;
using UnityEngine.UI;
using Xunit;

namespace Game.Tests
{
	// The shop jobs from the main menu: the free bag, shop items, squad slots and in-app items, each from its screen's
	// buttons through the game's classes to the server (or store) stand-in and back to the screen.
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

		// The item's element in the shop, which the top bar's shop button opens.
		private static ShopElement ShopItem(string id)
		{
			TestGame.Click(MainMenu.Instance.transform.Find("TopBar/Shop"));
			EngineLoop.Run(2);
			return UnityEngine.Object.FindObjectsOfType<ShopElement>().First(e => TestGame.Field<ShopItem>(e, "m_item") != null && TestGame.Field<ShopItem>(e, "m_item").ID == id);
		}

		// The rewards the bag reward panel lists, by item id.
		private static int Reward(string id)
		{
			Assert.True(MainMenu.Instance.ShopPanel.BagRewardPanel.gameObject.activeInHierarchy);
			return TestGame.Field<List<BagRewardElement>>(MainMenu.Instance.ShopPanel.BagRewardPanel, "m_rewardElements")
				.Where(e => e.Reward.m_id == id).Sum(e => e.Reward.m_quantity);
		}

		// Taps once an item has dropped, until the summary shows, and closes it: the bag showed each count from one less than
		// its rewards down to none, one an item.
		private static void TapThrough()
		{
			BagRewardPanel panel = MainMenu.Instance.ShopPanel.BagRewardPanel;
			BagItem item = TestGame.Field<BagItem>(panel, "m_rewardItem");
			BagElement bag = TestGame.Field<BagElement>(panel, "m_bag");
			GameObject summary = panel.transform.Find("Summary").gameObject;
			int count = TestGame.Field<List<BagRewardElement>>(panel, "m_rewardElements").Count;
			List<string> counts = new List<string>();
			while (EngineLoop.RunUntil(() => summary.activeSelf || item.gameObject.activeSelf && !bag.IsDropping, 60) && !summary.activeSelf)
			{
				counts.Add(TestGame.Field<Text>(bag, "m_quantityText").text);
				EngineLoop.Tap();
				EngineLoop.Frame();
			}
			Assert.Equal(Enumerable.Range(0, count).Reverse().Select(x => x.ToString()), counts);
			TestGame.Click(summary.transform.Find("Close"));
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
			BagItem revealed = TestGame.Field<BagItem>(MainMenu.Instance.ShopPanel.BagRewardPanel, "m_rewardItem");
			Assert.True(ServerFixture.RunUntil(() => revealed.gameObject.activeSelf && TestGame.Field<Text>(revealed, "m_quantity").text == "+" + Reward("coins")));
			int reminder = PlayerPrefs.GetInt("FreebagNotificationId");
			// The "free bag ready" reminder is due when the bag recharges.
			Assert.InRange((NotificationManager.Scheduled.Single(n => n.id == reminder).time - DateTime.UtcNow).TotalSeconds, 14370, 14400);
			// The bag counts down what is left as each item drops; its summary closes it, and the next opening counts the same.
			TapThrough();

			TestGame.Click(freeBag);
			Assert.True(ServerFixture.RunUntil(() => Inventory.FreeBagsCount == 0));
			TapThrough();
			Assert.DoesNotContain(NotificationManager.Scheduled, n => n.id == reminder);
			Assert.Contains(NotificationManager.Scheduled, n => n.id == PlayerPrefs.GetInt("FreebagNotificationId"));
			EngineLoop.Run(31);
			Assert.Matches("^0(4h00|3h59)m$", TestGame.Field<Text>(freeBag, "m_labelValue").text);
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
			Assert.True(ServerFixture.RunUntil(() => TestGame.Shown() == "Purchase Success!"));
			Assert.Equal(2000, Inventory.Coins);
			Assert.Equal(40, Inventory.FP);

			// A bag shows its contents first, then its rewards.
			TestGame.Click(ShopItem("bag_small"));
			BagContentPopup contents = UnityEngine.Object.FindObjectOfType<BagContentPopup>();
			Assert.Equal("200\n-\n400", TestGame.Field<Text>(contents, "m_coins").text);
			TestGame.Click(contents.transform.Find("Buy"));
			TestGame.PressPopup();
			BagRewardPanel panel = MainMenu.Instance.ShopPanel.BagRewardPanel;
			Assert.True(ServerFixture.RunUntil(() => panel.gameObject.activeSelf));
			Assert.False(contents.gameObject.activeSelf);
			Assert.Equal(1000 + Reward("coins"), Inventory.Coins);
			Assert.Equal(40 + Reward("fury_points"), Inventory.FP);
			Assert.Equal(1, Reward("contract_5") + Reward("contract_10"));

			// The bag drops its first reward, then one more a tap, and shows the summary after the last; a tap while an item
			// drops is held. Each item, once dropped, counts its total up to what is now held (a card's level bar, among
			// them); a contract shows its name.
			BagItem item = TestGame.Field<BagItem>(panel, "m_rewardItem");
			GameObject summary = panel.transform.Find("Summary").gameObject;
			List<BagRewardElement> rewards = TestGame.Field<List<BagRewardElement>>(panel, "m_rewardElements");
			Assert.Contains(rewards, e => Inventory.GetItemType(e.Reward.m_id) == ItemType.TacticalCard);
			List<string> dropped = new List<string>();
			while (dropped.Count < rewards.Count)
			{
				Assert.False(summary.activeSelf);
				Assert.True(EngineLoop.RunUntil(() => item.gameObject.activeSelf, 30));
				dropped.Add(TestGame.Field<Text>(item, "m_quantity").text);
				string id = rewards[dropped.Count - 1].Reward.m_id;
				bool card = Inventory.GetItemType(id) == ItemType.TacticalCard;
				if (card && dropped.Count < rewards.Count && Inventory.GetItemType(rewards[dropped.Count].Reward.m_id) != ItemType.TacticalCard)
				{
					// A tap just after the last card lands, while its count runs, brings on the contract: the count ends at once.
					DG.Tweening.Tweener landing = TestGame.Field<DG.Tweening.Tweener>(item, "m_tweener");
					Assert.True(EngineLoop.RunUntil(() => TestGame.Field<DG.Tweening.Tweener>(item, "m_tweener") != landing, 30));
					EngineLoop.Tap();
					EngineLoop.Frame();
				}
				if (Inventory.GetItemType(id) == ItemType.Contract)
					Assert.Equal(Inventory.Contracts[id].Value + "-game contract", TestGame.Field<Text>(item, "m_title").text);
				string total = Inventory.GetItemCount(id) + (card ? "/" + Inventory.Cards[id].UpgradeQuantity : "");
				Assert.True(EngineLoop.RunUntil(() => TestGame.Field<Text>(item, card ? "m_levelText" : "m_totalQuantity").text == total, 60), id);
				EngineLoop.Tap();
				EngineLoop.Frame();
				if (dropped.Count < rewards.Count)
				{
					EngineLoop.Tap();
					EngineLoop.Frame();
				}
			}
			Assert.Equal(rewards.Select(e => "+" + e.Reward.m_quantity), dropped);
			Assert.True(EngineLoop.RunUntil(() => summary.activeSelf, 30));
			TestGame.Click(summary.transform.Find("Close"));
			Assert.False(panel.gameObject.activeSelf);

			// The big bag costs 50 fury points: the screen refuses it, and so does the server.
			int fp = Inventory.FP;
			TestGame.Click(ShopItem("bag_big"));
			TestGame.Click(contents.transform.Find("Buy"));
			Assert.Equal("You don't have enough currency to buy this item", TestGame.Shown());
			ShopItem bigBag = GameData.Instance.ShopData.GetShopItems(ShopCategory.bags).First(i => i.ID == "bag_big");
			Assert.Equal("Not enough fury points", TestGame.Request(cb => ShopController.Instance.BuyItem(bigBag, (e, r) => cb(e))));
			Assert.Equal(fp, Inventory.FP);
			Assert.Equal("", Errors());
		}

		[Fact]
		public void SquadSlotsCostTheirPriceByTheSlotsHeldUntilTheFuryPointsRunOut()
		{
			TestGame.Click(MainMenu.Instance.transform.Find("NavBar/Team"));
			EngineLoop.Run(2);
			TeamReserveUnlock[] unlocks = UnityEngine.Object.FindObjectsOfType<TeamReserveUnlock>().Where(u => u.gameObject.activeSelf).ToArray();
			// Only the first unbought position can be bought: a locked one's tap opens nothing.
			TestGame.Click(unlocks.First(u => u.Locked).transform.Find("Buy"));
			Assert.Null(TestGame.Shown());
			TeamReserveUnlock unlock = unlocks.First(u => !u.Locked);
			Assert.Equal("10", TestGame.Field<Text>(unlock, "m_price").text);
			TestGame.Click(unlock.transform.Find("Buy"));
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
		public void AnInAppPurchaseCreditsNothingUnpaidAndItsFuryPointsOnceWhenPaid()
		{
			TestGame.Click(ShopItem("fp_100"));
			TestGame.PressPopup();
			Assert.True(ServerFixture.RunUntil(() => TestGame.Shown() == "PaymentDeclined"));
			EngineLoop.Run(30);
			Assert.Equal(50, Inventory.FP);
			Assert.Empty(StandInStore.ConfirmedTransactions);

			// Paid, the store's receipt goes to the server, which credits it and refuses it a second time.
			TestGame.PressPopup();
			StandInStore.PayNextPurchase = true;
			TestGame.Click(ShopItem("fp_100"));
			TestGame.PressPopup();
			Assert.True(ServerFixture.RunUntil(() => TestGame.Shown() == "Purchase Success!"));
			Assert.Equal(150, Inventory.FP);
			Product paid = Bank.GetStoreProduct("fp_100");
			Assert.Equal(new[] { paid.transactionID }, StandInStore.ConfirmedTransactions);
			Error again = Error.NONE;
			bool answered = false;
			Manager.LocalPlayer.Purchase("fp_100", paid.receipt, e => { again = e; answered = true; });
			Assert.True(ServerFixture.RunUntil(() => answered));
			Assert.NotEqual(Error.NONE, again);
			EngineLoop.Run(30);
			Assert.Equal(150, Inventory.FP);
			Assert.Equal("", Errors());
		}
	}
}
