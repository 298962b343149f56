using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Wraps one pack's database values (odds, price, currency) together with its display assets, and
/// keeps both as given.
/// </summary>
public class PlayerPack
{
    private string m_id;
    private PlayerPackDBData m_dbData;
    private PlayerPackData m_data;

    public PlayerPack(string id, PlayerPackDBData dbData, PlayerPackData data)
    {
        m_id = id;
        m_data = data;
        m_dbData = dbData;
    }

    /// <summary>
    /// Player pack ID
    /// </summary>
    public string ID { get { return m_id; } }

    /// <summary>
    /// Pack categories
    /// </summary>
    public Dictionary<PlayerRarity, int> Categories { get { return m_dbData.categories; } }

    /// <summary>
    /// Rare player category
    /// </summary>
    public PlayerRarity RareCategory { get { return m_dbData.rareCategory; } }

    /// <summary>
    /// Rare player chance
    /// </summary>
    public float RareChance { get { return m_dbData.rareChance; } }

    /// <summary>
    /// Price to open pack
    /// </summary>
    public int Price { get { return m_dbData.price; } }

    /// <summary>
    /// Pack background sprite
    /// </summary>
    public Sprite BackgroundSprite { get { return m_data.BackgroundSprite; } }

    /// <summary>
    /// Currency to use to buy this pack
    /// </summary>
    public CurrencyData Currency
    {
        // Searches the shop currencies on every read, so this is null when no currency has a
        // matching type.
        get { return GameData.Instance.ShopData.Currencies.Find(x => x.Type == m_dbData.currency); }
    }

    /// <summary>
    /// Animation prefab
    /// </summary>
    public GameObject OpenAnimationPrefab { get { return m_data.OpenAnimationPrefab; } }

    /// <summary>
    /// Pack order in shop
    /// </summary>
    public int DisplayOrder { get { return m_data.DisplayOrder; } }
}
