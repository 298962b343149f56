/*
 * Client view of the local player's inventory. Currency and free-bag counts are read live from the
 * Playground Inventory, while card and contract objects are built in Init from game data and kept
 * in dictionaries. Opening a free bag and crafting a card send script requests, resync card data,
 * and report through callbacks that get null on success or an error text. GetItemType classifies
 * an id by checking contracts, cards and shop currencies in that order.
 */
using System;
using System.Collections.Generic;
using MsgPack;
using Newtonsoft.Json;
using Playground;
using Playground.App;
using Playground.Extension;
using UnityEngine;
using GameAnalyticsSDK.Events;
using SmartLocalization;

public class UserInventory
{
    private Dictionary<string, TacticalCard> m_cards = new Dictionary<string, TacticalCard>();
    private Dictionary<string, Contract> m_contracts = new Dictionary<string, Contract>();

    /// <summary>
    /// Counts come back from Inventory and are cast to int.
    /// </summary>
    public int FP { get { return (int)Inventory.GetCount("fury_points"); } }
    public int CP { get { return (int)Inventory.GetCount("coach_points"); } }
    public int Coins { get { return (int)Inventory.GetCount("coins"); } }

    public Dictionary<string, TacticalCard> Cards { get { return m_cards; } }
    public Dictionary<string, Contract> Contracts { get { return m_contracts; } }

    public int FreeBagsCount { get { return (int)Inventory.GetCount("free_bag"); } }
    public int MaxFreeBags { get { return (int)Inventory.GetRechargeMax("free_bag"); } }
    /// <summary>
    /// Recharge time in milliseconds is converted to whole seconds, e.g. 90400 ms gives 90.
    /// </summary>
    public int NextFreeBagTime { get { return Mathf.RoundToInt(Inventory.GetNextRecharge("free_bag") / 1000.0f); } }

    /// <summary>
    /// Builds cards and contracts from game data; entries without client data are skipped. A second
    /// call (a restart of the game) builds them anew.
    /// </summary>
    public void Init()
    {
        foreach (string cardId in GameData.Instance.DBCards.Keys)
        {
            CardData card = GameData.Instance.CardsData.GetCard(cardId);
            if (card == null)
            {
                Debug.LogWarning("Unable to find CardData " + cardId);
                continue;
            }

            TacticalCardDBData cardDB = GameData.Instance.DBCards[cardId];
            TacticalCard tacticalCard = new TacticalCard(cardDB, card, GameData.Instance.GetTacticalRarity(cardDB.rarity));
            // Indexer assignment, so a repeated Init overwrites an id rather than throwing.
            m_cards[cardId] = tacticalCard;
        }

        foreach (string contractId in GameData.Instance.DBContracts.Keys)
        {
            ContractData contractData = GameData.Instance.GetContractData(contractId);
            // Contracts without client data are skipped with no warning, unlike cards.
            if (contractData != null)
            {
                ContractDBData contractDb = GameData.Instance.GetContractDBData(contractId);
                Contract contract = new Contract(contractDb, contractData);
                m_contracts[contractId] = contract;
            }
        }
    }

    public bool HasEnoughCurrency(Currency currency, int amount)
    {
        // Only coins and fury points are checked; any other currency value reports false.
        switch (currency)
        {
            case Currency.coins:
                return amount <= Coins;
            case Currency.fury_points:
                return amount <= FP;
            default:
                return false;
        }
    }

    public void OpenFreeBag(Action<string, Dictionary<string, ShopReward>> callback)
    {
        // With no free bag left, no request is sent and the callback is never called.
        if (FreeBagsCount > 0)
        {
            Manager.LocalPlayer.ScriptRequest<MessagePackObjectDictionary>("openFreebag", (type, results, err) =>
            {
                if (err == Playground.Error.NONE)
                {
                    if (results.GetSuccess())
                    {
                        List<ShopReward> rewards = JsonConvert.DeserializeObject<List<ShopReward>>(results.GetData().ToString());
                        GA_Design.NewEvent("BagOpen:FreeBag");
                        Dictionary<string, ShopReward> rewardItems = new Dictionary<string, ShopReward>();
                        foreach (ShopReward reward in rewards)
                        {
                            // Add throws on a repeated reward id, so rewards must carry distinct
                            // ids.
                            rewardItems.Add(reward.id, reward);
                        }

                        // Any previously scheduled reminder is cancelled and its stored id removed
                        // before a new one is scheduled, so at most one stays recorded under this
                        // key.
                        if (PlayerPrefs.HasKey("FreebagNotificationId"))
                        {
                            PushNotificationController.CancelNotification(PlayerPrefs.GetInt("FreebagNotificationId"));
                            PlayerPrefs.DeleteKey("FreebagNotificationId");
                            PlayerPrefs.Save();
                        }
                        string msg = LanguageManager.Instance.GetTextValue("ID_FREEBAG_READY");
                        // The new reminder uses NextFreeBagTime, read after the bag was opened;
                        // its id is saved so the next opening can cancel it.
                        int id = PushNotificationController.SendPushNotificationSelf(msg, "en", User.Instance.Inventory.NextFreeBagTime);
                        PlayerPrefs.SetInt("FreebagNotificationId", id);
                        PlayerPrefs.Save();

                        // Cards are resynced so rewarded cards show their new state before the
                        // callback runs.
                        SyncCards();

                        callback(null, rewardItems);
                    }
                    else
                    {
                        Debug.LogError("[Playground] OpenFreeBag request failed: " + results.GetResponse());
                        callback(results.GetResponse(), null);
                    }
                }
                else
                {
                    Debug.LogError("[Playground] OpenFreeBag request failed: " + err);
                    callback(err.ToString(), null);
                }
            });
        }
    }

    public ItemType GetItemType(string itemId)
    {
        // Contracts are checked before cards, so an id present in both counts as a contract.
        if (m_contracts.ContainsKey(itemId))
            return ItemType.Contract;
        if (m_cards.ContainsKey(itemId))
            return ItemType.TacticalCard;
        if (GameData.Instance.ShopData.GetCurrency(itemId) != null)
            return ItemType.Currency;

        return ItemType.Unknown;
    }

    public void CraftTacticalCard(string cardId, Action<string> callback)
    {
        // An id not in m_cards throws KeyNotFoundException here, before any request is sent. The
        // price is captured before the request and before SyncData runs, so analytics logs the
        // value read at that point.
        int upgradePrice = m_cards[cardId].UpgradePrice;
        var requestParams = new MessagePackObjectDictionary();
        requestParams.Add("cardId", cardId);
        Manager.LocalPlayer.ScriptRequest<MessagePackObjectDictionary, MessagePackObjectDictionary>("craftTacticalCard", requestParams, (type, results, err) =>
        {
            if (err == Playground.Error.NONE)
            {
                if (results.GetSuccess())
                {
                    // The card is resynced first, so the Level in the analytics label is read from
                    // the synced card.
                    Cards[cardId].SyncData();

                    // Analytics
                    GA_Resource.NewEvent(GameAnalyticsSDK.GAResourceFlowType.Sink, "coins", upgradePrice,
                        "upgradeCard", string.Format("{0}_Level{1}", cardId, Cards[cardId].Level));


                    callback(null);
                }
                else
                {
                    Debug.LogError("[Playground] CraftTacticalCard request failed: " + results.GetResponse());
                    callback(results.GetResponse());
                }
            }
            else
            {
                Debug.LogError("[Playground] CraftTacticalCard request failed: " + err);
                callback(err.ToString());
            }
        });
    }

    public int GetItemCount(string itemId)
    {
        // Any item id can be counted, including the currency ids used above.
        return (int)Inventory.GetCount(itemId);
    }

    public void SyncCards()
    {
        // Each card pulls its own state through SyncData.
        foreach (TacticalCard card in Cards.Values)
        {
            card.SyncData();
        }
    }
}
