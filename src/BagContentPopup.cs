/*
 * Shows a purchase popup for a shop bag. Init copies the item's name, icon and price, writes each
 * reward's min-max range, shows the popup and replaces any earlier bag model with a new instance
 * of the item's prefab. PurchaseBag hands the item stored by Init to the OnPurchase subscriber,
 * and Close only hides the popup.
 */
using UnityEngine;
using UnityEngine.UI;
using System;

public class BagContentPopup : MonoBehaviour {

	[SerializeField]
	Text m_title;
	[SerializeField]
	Image m_icon;
	[SerializeField]
	Text m_coins;
	[SerializeField]
	Text m_cards;
	[SerializeField]
	Text m_furyPoints;
	[SerializeField]
	Text m_coachPoints;
	[SerializeField]
	Text m_contracts;
	[SerializeField]
	Text m_multiplier;
	[SerializeField]
	Text m_price;

	ShopItem m_shopItem;

	GameObject m_bagObject;

	public Action<ShopItem> OnPurchase;

	public void Init(ShopItem shopItem, BagContentDBData bagContent)
	{
		m_shopItem = shopItem;

		m_title.text = shopItem.Name;
		m_icon.sprite = shopItem.Icon;

		// Each range stacks min, a dash and max on three lines, so min 5 and max 20 shows as "5",
		// "-", "20".
		m_cards.text = string.Format("{0}\n-\n{1}", bagContent.tactical_cards.min, bagContent.tactical_cards.max);
		m_coins.text = string.Format("{0}\n-\n{1}", bagContent.coins.min, bagContent.coins.max);
		m_contracts.text = string.Format("{0}\n-\n{1}", bagContent.contracts.min, bagContent.contracts.max);

		m_coachPoints.text = string.Format("{0}\n-\n{1}", bagContent.coach_points.min, bagContent.coach_points.max);
		m_furyPoints.text = string.Format("{0}\n-\n{1}", bagContent.fury_points.min, bagContent.fury_points.max);

		m_multiplier.text = string.Format("x{0} Items", bagContent.misc_mutliplier.ToString());	

		m_price.text = shopItem.Price.ToString();

		this.gameObject.SetActive(true);

		// Destroying the earlier instance keeps repeated Init calls from stacking bag models under
		// the popup.
		if(m_bagObject != null)
		{
			Destroy(m_bagObject);
		}

		m_bagObject = (GameObject)Instantiate(shopItem.BagPopupPrefab);

		m_bagObject.transform.SetParent(this.transform, false);
		m_bagObject.transform.localPosition = new Vector3(0f, 400f, 0f);
		m_bagObject.transform.localScale = Vector3.one;
	}

	public void PurchaseBag()
	{
		// Before any Init, m_shopItem is still null, so a subscriber would receive null.
		if(OnPurchase != null)
		{
			OnPurchase.Invoke(m_shopItem);
		}
	}

	public void Close()
	{
		gameObject.SetActive(false);
	}
}
