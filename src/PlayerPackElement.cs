using System;
using UnityEngine;
using UnityEngine.UI;

// One player pack of the market: its art and price; a click asks to buy it.
public class PlayerPackElement : MonoBehaviour
{
	[SerializeField] private Image m_background;
	[SerializeField] private Text m_price;
	[SerializeField] private Image m_currencyIcon;

	public PlayerPack PlayerPackData { get; private set; }
	public Action<PlayerPackElement> OnBuyCallback;

	public void Init(PlayerPack pack)
	{
		PlayerPackData = pack;
		m_background.sprite = pack.BackgroundSprite;
		m_price.text = pack.Price.ToString();
		m_currencyIcon.sprite = pack.Currency.Icon;
	}

	public void OnClick()
	{
		if (OnBuyCallback != null)
			OnBuyCallback(this);
	}
}
