using System;
using System.Collections.Generic;
using MsgPack;
using Newtonsoft.Json;
using Playground;
using Playground.App;
using Playground.Extension;
using UnityEngine;
using UnityEngine.Purchasing;

/// <summary>
/// Shop purchases. Items priced in coins or fury points are bought through the server; in-app
/// items go through the store, and the server credits them once it has validated the receipt.
/// </summary>
public class ShopController : IBankListener
{
	private static ShopController s_instance;
	public static ShopController Instance
	{
		get
		{
			if (s_instance == null)
				s_instance = new ShopController();

			return s_instance;
		}
	}

	private ShopItem m_pendingItem;
	private Action<string, Dictionary<string, ShopReward>> m_pendingCallback;

	/// <summary>
	/// The callback gets an error text, or null and the rewards keyed by item id.
	/// </summary>
	public void BuyItem(ShopItem item, Action<string, Dictionary<string, ShopReward>> callback)
	{
		if (item.Currency == Currency.IAP)
		{
			m_pendingItem = item;
			m_pendingCallback = callback;
			if (!Bank.Purchase(item.InAppId))
				EndPurchase("The store is not available", null);
			return;
		}

		var requestParams = new MessagePackObjectDictionary();
		requestParams.Add("category", item.CategoryID);
		requestParams.Add("itemId", item.ID);
		Manager.LocalPlayer.ScriptRequest<MessagePackObjectDictionary, MessagePackObjectDictionary>("buyShopItem", requestParams, (type, results, err) =>
		{
			if (err == Playground.Error.NONE)
			{
				if (results.GetSuccess())
				{
					Dictionary<string, ShopReward> rewards = new Dictionary<string, ShopReward>();
					foreach (ShopReward reward in JsonConvert.DeserializeObject<List<ShopReward>>(results.GetData().ToString()))
						rewards.Add(reward.id, reward);
					// A bag may hold cards.
					User.Instance.Inventory.SyncCards();
					callback(null, rewards);
				}
				else
				{
					Debug.LogError("[Playground] BuyItem request failed: " + results.GetResponse());
					callback(results.GetResponse(), null);
				}
			}
			else
			{
				Debug.LogError("[Playground] BuyItem request failed: " + err);
				callback(err.ToString(), null);
			}
		});
	}

	/// <summary>
	/// The callback gets the squad slots the player has after the request.
	/// </summary>
	public void BuyPlayerSlot(Action<string, int> callback)
	{
		Manager.LocalPlayer.ScriptRequest<MessagePackObjectDictionary, MessagePackObjectDictionary>("buyPlayerSlot", new MessagePackObjectDictionary(), (type, results, err) =>
		{
			if (err == Playground.Error.NONE)
			{
				if (results.GetSuccess())
				{
					callback(null, User.Instance.PlayerSlots);
				}
				else
				{
					Debug.LogError("[Playground] BuyPlayerSlot request failed: " + results.GetResponse());
					callback(results.GetResponse(), User.Instance.PlayerSlots);
				}
			}
			else
			{
				Debug.LogError("[Playground] BuyPlayerSlot request failed: " + err);
				callback(err.ToString(), User.Instance.PlayerSlots);
			}
		});
	}

	private void EndPurchase(string error, Dictionary<string, ShopReward> rewards)
	{
		var callback = m_pendingCallback;
		m_pendingItem = null;
		m_pendingCallback = null;
		if (callback != null)
			callback(error, rewards);
	}

	public void OnBankInitialized()
	{
		GameData.Instance.ShopData.InitIAPItems();
	}

	public void OnBankInitializeFailed(InitializationFailureReason reason)
	{
		Debug.LogWarning("Store unavailable: " + reason);
	}

	/// <summary>
	/// The server has credited the product; the item's category is the inventory id it adds to.
	/// </summary>
	public void OnBankPurchase(Product product)
	{
		if (m_pendingItem == null || product.definition.id != m_pendingItem.InAppId)
			return;

		var rewards = new Dictionary<string, ShopReward>();
		rewards.Add(m_pendingItem.CategoryID, new ShopReward { id = m_pendingItem.CategoryID, count = m_pendingItem.Quantity });
		EndPurchase(null, rewards);
	}

	public void OnBankPurchaseDeferred(Product product)
	{
	}

	public void OnBankPurchaseFailed(Product product, PurchaseFailureReason reason)
	{
		EndPurchase(reason.ToString(), null);
	}

	public void OnBankTransactionsRestored(bool success)
	{
	}
}
