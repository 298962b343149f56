/*
 * On Start, builds one category element per shop category, giving each that category's items
 * sorted by DisplayOrder and OnBuyITem as its buy handler. Bag items first open a content popup,
 * whose OnPurchase event also leads into ProcessItemPurchase; other items go straight there. A
 * purchase checks the balance, asks for confirmation, calls ShopController.BuyItem, then plays the
 * item's sound and shows either the reward panel or a success popup.
 */
using System.Collections.Generic;
using UnityEngine;
using System.Linq;

public class ShopPanel : MonoBehaviour {

    [SerializeField] ShopCategoryElement m_categoryTemplate;
    [SerializeField] Transform m_content;
    [SerializeField] BagRewardPanel m_rewardPanel;
    [SerializeField] BagContentPopup m_bagContentPopup;
    [SerializeField] AudioSource m_purchaseAudio;

    public BagRewardPanel BagRewardPanel
    {
        get { return m_rewardPanel; }
    }

	// Use this for initialization
    void Start()
    {
        List<ShopCategoryData> shopData = GameData.Instance.ShopData.ShopCategories;
        foreach (ShopCategoryData item in shopData)
        {
            ShopCategoryElement category = Instantiate(m_categoryTemplate);
            // Instantiate copies the template's active state, so the clone is activated
            // explicitly.
            category.gameObject.SetActive(true);
            // SetParent without a second argument keeps the world transform, so local scale and
            // position are reset after reparenting.
            category.transform.SetParent(m_content);
            category.transform.localScale = Vector3.one;
            category.transform.localPosition = Vector3.zero;

            category.Init(item, GameData.Instance.ShopData.GetShopItems(item.Category).OrderBy(x=>x.DisplayOrder).ToList(), OnBuyITem);
        }
        // Subscribed once in Start, so purchases confirmed inside the bag popup take the same path
        // as direct buys.
        m_bagContentPopup.OnPurchase += ProcessItemPurchase;
    }

    void OnEnable()
    {
        AppController.Instance.googleAnalyticsV4.LogScreen("Shop");
    }

    void OnBuyITem(ShopItem shopItem)
    {
        if (shopItem.CategoryID == "bags")
        {
            // Bag contents are looked up by item ID and the user's league ID joined by an
            // underscore, e.g. item "b1" in league "2" gives "b1_2".
            m_bagContentPopup.Init(shopItem, GameData.Instance.GetBagContentDBData(string.Format("{0}_{1}", shopItem.ID, User.Instance.League.ID)));
        }
        else
        {
            ProcessItemPurchase(shopItem);
        }
    }

    void ProcessItemPurchase(ShopItem shopItem)
    {
        // IAP items skip the in-game balance check; any other item needs at least Price of its own
        // currency.
        if (shopItem.Currency == Currency.IAP || User.Instance.Inventory.HasEnoughCurrency(shopItem.Currency, shopItem.Price))
        {
            UIManager.Instance.ShowPopup("Confirm Purchase", "Are you sure you want to purchase this item?", Popup.Mode.ConfirmCancel,
            (popup) =>
            {
                popup.Hide();
                ShopController.Instance.BuyItem(shopItem, (error, rewards) =>
                {
                    if (error != null)
                    {
                        UIManager.Instance.ShowPopup("Error", error, Popup.Mode.Ok,
                        (popup2) =>
                        {
                            popup2.Hide();
                        }, null);
                    }
                    else
                    {
                        m_purchaseAudio.clip = shopItem.PurchaseSFX;
                        m_purchaseAudio.Play();
                        // The bag popup is closed on every successful purchase, whether or not the
                        // purchase started from it.
                        m_bagContentPopup.Close();
                        // More than one reward opens the reward panel with the item's FX prefab;
                        // zero or one reward shows only a success popup.
                        if (rewards.Count > 1)
                        {
                            m_rewardPanel.gameObject.SetActive(true);
                            m_rewardPanel.Init(shopItem.PurchaseFXPrefab, rewards);
                        }
                        else
                        {
                            UIManager.Instance.ShowPopup("Purchase", "Purchase Success!", Popup.Mode.Ok, null, null);
                        }
                    }
                });

            }, (popup) =>
            {
                popup.Hide();
            });
        }
        else
        {
            UIManager.Instance.ShowPopup("Not enough currency", "You don't have enough currency to buy this item", Popup.Mode.Ok,
            (popup) =>
            {
                popup.Hide();
            }, null);
        }
    }
}
