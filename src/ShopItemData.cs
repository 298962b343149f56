/*
 * A shop item has two halves. ShopItemDBData is the server record, deserialized from JSON in
 * ShopData.Init. ShopItemData holds the Inspector-set category, icon, order and prefabs. ShopData
 * pairs the two by id.
 */
using UnityEngine;
using Newtonsoft.Json;

public class ShopItemDBData
{
    public string id;
    public Currency currency;
	public int price;
    public string InAppId;
	public int quantity;
}

[System.Serializable]
public class ShopItemData
{
    [SerializeField]
    private string m_id;
    [SerializeField]
    private ShopCategory m_category;
    [SerializeField]
    private string m_name;
    [SerializeField]
    private Sprite m_icon;
	[SerializeField]
	private int m_order;
	[SerializeField]
	private GameObject m_purchaseFXPrefab;
	[SerializeField]
	private GameObject m_bagPopupPrefab;
	
    public string ID { get { return m_id; } }
    public ShopCategory Category { get { return m_category; }}
    /// <summary>
    /// Localized on every read through SmartLocalization, using m_name as the key.
    /// </summary>
    public string Name { get { return SmartLocalization.LanguageManager.Instance.GetTextValue(m_name); } }
    public Sprite Icon { get { return m_icon; } }
	public int Order { get { return m_order; } }
	public GameObject PurchaseFXPrefab { get { return m_purchaseFXPrefab; } }
	public GameObject BagPopupPrefab { get { return m_bagPopupPrefab; } }
}
