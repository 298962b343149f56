/*
 * Configures the shop from Inspector-assigned assets plus server data. Init turns a map from
 * category name to MessagePack JSON items into ShopItem lists keyed by ShopCategory, pairing each
 * item with its local ShopItemData and ShopCategoryData. InitIAPItems then attaches store Products
 * to the fury_points items, so Init must have filled that category first. InitPlayerPacks
 * separately pairs server pack data with local PlayerPackData by ID.
 */
using UnityEngine;
using System.Collections.Generic;
using Newtonsoft.Json;
using Playground;
using UnityEngine.Purchasing;
using MsgPack;

/// <summary>
/// Read-only view of one currency's Inspector settings, looked up by Currency type or by ID through
/// ShopData.GetCurrency.
/// </summary>
[System.Serializable]
public class CurrencyData
{
    [SerializeField]
    private string m_id;
    [SerializeField]
    private string m_name;
    [SerializeField]
    private Currency m_currency;
    [SerializeField]
    private Sprite m_icon;
    [SerializeField]
    private Sprite m_bagRewardIcon;

    public string ID
    {
        get { return m_id; }
    }

    public Currency Type
    {
        get { return m_currency; }
    }

    public Sprite Icon
    {
        get { return m_icon; }
    }

	public Sprite BagRewardIcon
	{
		get { return m_bagRewardIcon; }
	}

    public string Name
    {
        get { return m_name; }
    }
}

/// <summary>
/// Local visuals for a pack, matched by ID to server pack data in InitPlayerPacks. Server packs
/// with no match are skipped.
/// </summary>
[System.Serializable]
public class PlayerPackData
{
    [SerializeField]
    private string m_id;
    [SerializeField]
    private Sprite m_backgroundSprite;
    [SerializeField]
    private GameObject m_openAnimationPrefab;
    [SerializeField]
    private int m_displayOrder;

    public string ID { get { return m_id; } }
    public Sprite BackgroundSprite { get { return m_backgroundSprite; } }
    public GameObject OpenAnimationPrefab { get { return m_openAnimationPrefab; } }
    public int DisplayOrder { get { return m_displayOrder;} }
}
[System.Serializable]
public class ShopCategoryData
{
	[SerializeField]
	private ShopCategory m_category;
	[SerializeField]
	private string m_name;
	[SerializeField]
	private AudioClip m_purchaseSFX;

	public ShopCategory Category { get { return m_category; } }
	/// <summary>
	/// Resolved through SmartLocalization on every read, so m_name holds a localization key rather
	/// than display text.
	/// </summary>
	public string Name { get { return SmartLocalization.LanguageManager.Instance.GetTextValue(m_name); } }
    public AudioClip PurchaseSFX { get { return m_purchaseSFX; } }
}

public class ShopData : ScriptableObject
{
	public enum ItemCategory
	{
		PlayerPack = 0
	}	
	
	[SerializeField]
	private int m_playerSellValue;
	[SerializeField]
	private List<PlayerPackData> m_playerPacks;
	[SerializeField]
	private List<CurrencyData> m_currencies;
	[SerializeField]
	private List<ShopItemData>	m_itemsData;
	[SerializeField]
	private List<ShopCategoryData> m_shopCategoriesData;

	/// <summary>
	/// Filled by Init, which clears it first, so each call rebuilds it from scratch.
	/// </summary>
	private Dictionary<ShopCategory, List<ShopItem>> m_shopItems = new Dictionary<ShopCategory, List<ShopItem>>();
	private List<PlayerPack> m_playerPackList = new List<PlayerPack>();

	public int PlayerSellValue { get { return m_playerSellValue; }}
	public List<CurrencyData> Currencies { get { return m_currencies; } }
    public List<PlayerPack> PlayerPacks { get { return m_playerPackList; } }
	public List<ShopCategoryData> ShopCategories{ get { return m_shopCategoriesData; }}

	public void Init(Dictionary<string,object> data)
	{
		m_shopItems.Clear();

		// Each key must be a ShopCategory name, or Enum.Parse throws. Each value must be a
		// MessagePackObject holding a dictionary.
		foreach (var cat in data.Keys)
		{
			ShopCategory category = (ShopCategory) System.Enum.Parse(typeof(ShopCategory),cat);
            // Find returns null when no category data matches, and that null is passed on into
            // each ShopItem.
            ShopCategoryData shopCat = m_shopCategoriesData.Find(x => x.Category == category);
			List<ShopItem> items = new List<ShopItem>();

			MessagePackObjectDictionary json = ((MessagePackObject) data[cat]).AsDictionary();
			foreach(var value in json.Values)
			{
				ShopItemDBData dbItem = JsonConvert.DeserializeObject<ShopItemDBData>(value.ToString());
				// itemData is likewise null for an item id that has no local ShopItemData.
				ShopItemData itemData = m_itemsData.Find(x => x.ID == dbItem.id);
				ShopItem item = new ShopItem(dbItem, itemData, cat, shopCat);
				items.Add(item);
			}
			m_shopItems.Add(category, items);
		}
	}

	/// <summary>
	/// The fury_points lookup throws if Init did not receive that category. Each item's InAppId is
	/// looked up in the store bank, and the resulting Product is stored on the item.
	/// </summary>
	public void InitIAPItems()
	{
		foreach (ShopItem item in m_shopItems[ShopCategory.fury_points])
		{
			Product storeProduct = Playground.Extension.Bank.GetStoreProduct(item.InAppId);
			Debug.Log("GET STORE PRODUCT " + item.InAppId + " --- " + storeProduct);
			item.SetInAppProduct(storeProduct);
		}
	}

	/// <summary>
	/// Packs whose id has no matching PlayerPackData are logged and left out, so PlayerPacks can
	/// end up shorter than ppDBData.
	/// </summary>
	public void InitPlayerPacks(Dictionary<string, PlayerPackDBData> ppDBData)
	{
		m_playerPackList.Clear();
		foreach (string id in ppDBData.Keys)
        {
            PlayerPackData packData = m_playerPacks.Find(x => x.ID == id);
            if (packData != null)
            {
                PlayerPack priceRange = new PlayerPack(id, ppDBData[id], packData);
                m_playerPackList.Add(priceRange);
            }
            else
            {
                Debug.LogWarning("Can't find PlayerPackData in client : " + id);
            }
        }
	}
	
	public List<ShopItem> GetShopItems(ShopCategory category)
	{
		// The dictionary indexer throws KeyNotFoundException for a category Init never received.
		return m_shopItems[category];
	}

	/// <summary>
	/// Returns null when nothing matches. With duplicate entries, the first one in list order wins.
	/// </summary>
	public CurrencyData GetCurrency(Currency currency)
	{
	    return m_currencies.Find(x => x.Type == currency);
	}

    public CurrencyData GetCurrency(string currencyId)
    {
        return m_currencies.Find(x => x.ID == currencyId);
    }
}
