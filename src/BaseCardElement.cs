using System;
using SmartLocalization;
using UnityEngine;
using UnityEngine.UI;

// Draws the common face of a tactical card and reports clicks. A null card leaves an empty slot.
public class BaseCardElement : MonoBehaviour
{
	[SerializeField] private Image m_icon;
	[SerializeField] private Text m_name;
	[SerializeField] private Text m_level;
	[SerializeField] private Image m_rarityFrame;

	// The card being dragged; only one drag is tracked at a time.
	public static BaseCardElement s_itemBeingDragged;

	public Action<BaseCardElement> onClicked;

	public TacticalCard TacticalCard { get; private set; }

	public void Init(TacticalCard card)
	{
		TacticalCard = card;
		RefreshData();
		OnSetup();
	}

	public virtual void RefreshData()
	{
		m_icon.enabled = TacticalCard != null;
		if (TacticalCard == null)
			return;

		m_icon.sprite = TacticalCard.Icon;
		m_name.text = TacticalCard.Name;
		m_level.text = string.Format(LanguageManager.Instance.GetTextValue("ID_BUILDING_LEVEL"), TacticalCard.Level);
		m_rarityFrame.color = TacticalCard.RarityColor;
	}

	public void Hide()
	{
		gameObject.SetActive(false);
		OnHide();
	}

	public void OnClick()
	{
		if (onClicked != null)
			onClicked(this);
	}

	protected virtual void OnSetup()
	{
	}

	protected virtual void OnHide()
	{
	}
}
