using System;
using UnityEngine;
using UnityEngine.Purchasing;

/// <summary>
/// Joins database values, display assets and category data for one shop entry; real-money items
/// also need a store product set later.
/// </summary>
public class ShopItem
{
    private ShopItemDBData m_dbData;

    private ShopItemData m_data;

    private ShopCategoryData m_categoryData;

    private string m_categoryId;

    private Product m_inAppProduct;

    public ShopItem(ShopItemDBData dbData, ShopItemData data, string categoryId, ShopCategoryData categoryData)
    {
        m_categoryId = categoryId;
        m_dbData = dbData;
        m_data = data;
        m_categoryData = categoryData;
    }

    /// <summary>
    /// Internal ID
    /// </summary>
    public string ID { get { return m_dbData.id; } }

    /// <summary>
    /// Item name
    /// </summary>
    public string Name 
    {
        get
        {
            // Real-money items take their name from the store product, not the local data.
            if (m_dbData.currency == global::Currency.IAP)
            {
                if (IsReady)
                {
                    // Keeps only the text before the first "(", so "Gems (Game)" shows as "Gems ",
                    // trailing space included.
                    if (m_inAppProduct.metadata.localizedTitle.Contains("("))
                        return m_inAppProduct.metadata.localizedTitle.Split('(')[0];
                    return m_inAppProduct.metadata.localizedTitle;
                }
                else
                    return "not ready";
            }

            return m_data.Name;
        }
    }

    /// <summary>
    /// Item icon
    /// </summary>
    public Sprite Icon { get { return m_data.Icon; } }

    /// <summary>
    /// Item price
    /// </summary>
    public int Price { get { return m_dbData.price; } }

    /// <summary>
    /// Item quantity
    /// </summary>
    public int Quantity { get { return m_dbData.quantity; } }

    /// <summary>
    /// Item currency type (if not real money)
    /// </summary>
    public Currency Currency { get { return m_dbData.currency; } }

    /// <summary>
    /// Order on screen, repleaces "sorting number" original attribute of prefab
    /// </summary>
    public int DisplayOrder
    {
        // Comes from the local asset data, not the database values.
        get { return m_data.Order; }
    }

    /// <summary>
    /// Item category type
    /// </summary>
    public string CategoryID { get { return m_categoryId; } }

    /// <summary>
    /// Item category enum
    /// </summary>
    public ShopCategory Category { get { return m_categoryData.Category; } }

    /// <summary>
    /// Puchase sound
    /// </summary>
    public AudioClip PurchaseSFX { get { return m_categoryData.PurchaseSFX; } }

    /// <summary>
    /// Item real money store id
    /// </summary>
    public string InAppId { get { return m_dbData.InAppId; } }

    /// <summary>
    /// Its used to fetch name and price real from store (available online)
    /// </summary>
    public bool IsReady { get { return m_inAppProduct != null; } }

    /// <summary>
    /// Localized price
    /// </summary>
    public string RealCurrencyPrice { get { return IsReady ? m_inAppProduct.metadata.localizedPriceString : "not ready"; } }
    

    /// <summary>
    /// Purchase FX particle prefab
    /// </summary>
    public GameObject PurchaseFXPrefab { get { return m_data.PurchaseFXPrefab; } }

    /// <summary>
    /// Bag pop up prefab to user claim
    /// </summary>
    public GameObject BagPopupPrefab { get { return m_data.BagPopupPrefab; } }

    /// <summary>
    /// Passing null puts the item back into the not-ready state for names and prices.
    /// </summary>
    public void SetInAppProduct(Product product)
    {
        m_inAppProduct = product;
    }
}
