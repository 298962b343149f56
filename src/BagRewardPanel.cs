/*
 * Plays a bag-opening reward sequence. Init replaces the bag model and reward elements, builds one
 * element per rewards entry, logs an analytics source event for each by item type, and sets the
 * enumerator on the first element. In Update, each click while the bag isn't dropping hides the
 * reward card and then either moves to the next element and triggers the bag, or closes the bag
 * and raises OnBagRewardAnimationFinished. The bag calls back into OnRevealItemCallback, which
 * reads the enumerator's current element, and into OnBagCloseCallback, which shows the summary
 * panel.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using SmartLocalization;
using System;
using GameAnalyticsSDK.Events;

public class BagRewardPanel : MonoBehaviour
{
	[SerializeField]
	BagRewardElement	m_rewardPrefab;
	[SerializeField]
	BagItem				m_rewardItem;
	[SerializeField]
	Transform			m_bagRewardContainer;

	[SerializeField]
	GameObject			m_summarryPanel;

	List<BagRewardElement> m_rewardElements = new List<BagRewardElement>();

	BagElement			m_bag;
	int					m_quantity;
	
	/// <summary>
	/// List enumerators fail on MoveNext once the list changes, so Init creates this one only after
	/// the list is rebuilt.
	/// </summary>
	List<BagRewardElement>.Enumerator	m_enum;

	public Action OnBagRewardPanelOpened;
	public Action OnBagRewardAnimationFinished;

	void Awake()
	{
	}

	void OnBagCloseCallback()
	{
		m_summarryPanel.SetActive(true);
	}

	void OnRevealItemCallback()
	{
		// With 3 rewards the counter starts at 3, and reveals show 2, 1 and then 0 on the bag.
		m_quantity--;

		m_bag.SetQuantity(m_quantity);

		m_rewardItem.gameObject.SetActive(true);

		// Currency rewards get an icon, cards get a formatted level line, contracts get only a
		// localized name, and other types keep the empty defaults.
		ItemType itemType = User.Instance.Inventory.GetItemType(m_enum.Current.Reward.m_id);
		Sprite icon =null;
		string name = string.Empty;
		string level = string.Empty;
		TacticalCard card = null;
		switch(itemType)
		{
		case ItemType.Currency:
			CurrencyData currencyData = GameData.Instance.ShopData.GetCurrency(m_enum.Current.Reward.m_id);
			icon = currencyData.Icon;
			name = currencyData.Name;
			break;
		case ItemType.TacticalCard:
			card = User.Instance.Inventory.Cards[m_enum.Current.Reward.m_id];
			name = card.Name;
			level = LanguageManager.Instance.GetTextValue("ID_BUILDING_LEVEL");
			level = string.Format (level, card.Level);
			break;
		case ItemType.Contract:
			name = LanguageManager.Instance.GetTextValue(m_enum.Current.Reward.m_id);
			break;
			default:
			break;
		}

		m_rewardItem.Init(m_enum.Current.Reward
			, User.Instance.Inventory.GetItemCount(m_enum.Current.Reward.m_id)
			, card
			, icon
			, name
			, level);
	}

	void Update()
	{
		if(Input.GetMouseButtonDown(0))
		{
			if(!m_bag.IsDropping)
			{
				m_rewardItem.gameObject.SetActive(false);
				// Advancing before TriggerNextItem means the reveal callback reads the newly
				// selected element.
				if(m_enum.MoveNext())
				{
					m_bag.TriggerNextItem();
				}
				else
				{
					// Once the enumerator runs past the last element, the click ends the sequence.
					m_bag.Close();
					if(OnBagRewardAnimationFinished != null)
					{
						OnBagRewardAnimationFinished.Invoke();
					}
				}
			}
		}
	}


	public void Init(GameObject bagPrefab, Dictionary<string, ShopReward> rewards)
	{
		if (m_bag != null)
			Destroy (m_bag.gameObject);

		GameObject bagObject = (GameObject)Instantiate(bagPrefab);

		bagObject.transform.SetParent(this.transform, false);
		// As the first sibling, the bag is drawn beneath the panel's other UI children.
		bagObject.transform.SetAsFirstSibling();
		m_bag = bagObject.GetComponent<BagElement>();
		// The new bag has just been created, so these handlers are attached once to each bag.
		m_bag.OnRevealItemCallback += OnRevealItemCallback;
		m_bag.OnCloseCallback += OnBagCloseCallback;

		this.gameObject.SetActive(true);

		m_quantity =  rewards.Count;

		m_summarryPanel.SetActive(false);

		// Elements from an earlier Init are destroyed so that only this bag's rewards remain.
		foreach(BagRewardElement element in m_rewardElements)
			Destroy(element.gameObject);
		m_rewardElements.Clear();

		m_bag.SetQuantity(m_quantity);

		foreach(string key in rewards.Keys)
		{
			BagReward reward = new BagReward();
			reward.m_quantity = rewards[key].count;
			reward.m_unlocked = rewards[key].unlocked;
			reward.m_id = key;
			switch(User.Instance.Inventory.GetItemType(key))
			{
				case ItemType.Currency:
				// Currency keys are matched by substring, so a key containing none of these three
				// logs no event but still gets its icon.
				if(key.Contains("fury_points")) {
						GA_Resource.NewEvent(GameAnalyticsSDK.GAResourceFlowType.Source, "fp", rewards[key].count, "mixedBag", key);
				}else if(key.Contains("coach_points")){
						GA_Resource.NewEvent(GameAnalyticsSDK.GAResourceFlowType.Source,"cp",rewards[key].count, "mixedBag", key);
				}else if(key.Contains("coins")){
						GA_Resource.NewEvent(GameAnalyticsSDK.GAResourceFlowType.Source,"coins",rewards[key].count, "mixedBag", key);
				}
				reward.m_icon = GameData.Instance.ShopData.GetCurrency(key).BagRewardIcon;
				break;
				case ItemType.TacticalCard:
					GA_Resource.NewEvent(GameAnalyticsSDK.GAResourceFlowType.Source, "cards", rewards[key].count, "mixedBag", key);
					// A card not yet in the inventory gets a null icon.
					if(User.Instance.Inventory.Cards.ContainsKey(key))
					{
						reward.m_icon = User.Instance.Inventory.Cards[key].Icon;
					}
					else
					{
						reward.m_icon = null;
					}
				break;
				case ItemType.Contract:
					GA_Resource.NewEvent(GameAnalyticsSDK.GAResourceFlowType.Source,"contracts",rewards[key].count, "mixedBag", key);
				reward.m_icon = User.Instance.Inventory.Contracts[key].Icon;
				reward.m_color = User.Instance.Inventory.Contracts[key].Color;
				break;
			}
			
			BagRewardElement newElement = (BagRewardElement)Instantiate(m_rewardPrefab);
			newElement.transform.SetParent(m_bagRewardContainer, false);
			newElement.transform.localScale = Vector3.one;
			newElement.gameObject.SetActive(true);

			newElement.Init(reward);

			m_rewardElements.Add(newElement);
		}

		m_enum = m_rewardElements.GetEnumerator();
		// This first MoveNext makes Current the first element, so Current is valid before any
		// click.
		m_enum.MoveNext();

		if(OnBagRewardPanelOpened != null)
		{
			OnBagRewardPanelOpened.Invoke();
		}
	}

	public void Close()
	{
		gameObject.SetActive(false);
	}

}
