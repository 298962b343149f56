/*
 * Fills one shop entry's title, price and icon from a ShopItem and reports a click back through
 * OnBuyCallback with that same item, so Init must run before the entry can be clicked.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class ShopElement : MonoBehaviour {

    [SerializeField] Text m_title;
    [SerializeField] Text m_price;
    [SerializeField] Image m_priceIcon;
    [SerializeField] Image m_icon;

    ShopItem m_item;
    public Action<ShopItem> OnBuyCallback;

    public void Init(ShopItem item)
    {
        m_item = item;
        m_title.text = m_item.Name;
        // In-app purchase items show their RealCurrencyPrice text and hide the currency icon; all
        // others show the numeric Price next to their currency's icon.
        if (m_item.Currency != Currency.IAP)
        {
            m_priceIcon.sprite = GameData.Instance.ShopData.GetCurrency(m_item.Currency).Icon;
            m_price.text = m_item.Price.ToString();
        }
        else
        {
            m_priceIcon.gameObject.SetActive(false);
            m_price.text = m_item.RealCurrencyPrice;
        }
        m_icon.sprite = m_item.Icon;
        // The icon's rect is sized to the sprite texture's pixel dimensions.
        m_icon.GetComponent<RectTransform>().sizeDelta = new Vector2(m_item.Icon.texture.width,m_item.Icon.texture.height);
    }

    public void OnClick()
    {
        OnBuyCallback(m_item);
    }
}
