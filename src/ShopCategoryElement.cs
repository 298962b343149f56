/*
 * Init writes the category name into the title, then for each item clones the row template,
 * activates the clone, puts it under the content transform and gives it the item and the buy
 * callback that every row shares.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

// One shop category: its title and a ShopElement row per item.
public class ShopCategoryElement : MonoBehaviour
{
	[SerializeField] private Text m_title;
	[SerializeField] private ShopElement m_elementTemplate;
	[SerializeField] private Transform m_content;

	public void Init(ShopCategoryData data, List<ShopItem> items, Action<ShopItem> onBuy)
	{
		m_title.text = data.Name;
		foreach (ShopItem item in items)
		{
			ShopElement element = Instantiate(m_elementTemplate);
			element.gameObject.SetActive(true);
			// With false, the clone keeps its local position instead of its world one.
			element.transform.SetParent(m_content, false);
			element.transform.localScale = Vector3.one;
			element.Init(item);
			element.OnBuyCallback = onBuy;
		}
	}
}
