using System;
using UnityEngine;
using UnityEngine.EventSystems;

// Drop zone for tactical cards: a card dropped here is reported through OnCardDropped.
public class CardDropHandler : MonoBehaviour, IDropHandler
{
	public Action<BaseCardElement> OnCardDropped;

	public void OnDrop(PointerEventData eventData)
	{
		if (BaseCardElement.s_itemBeingDragged != null)
		{
			if (OnCardDropped != null)
				OnCardDropped(BaseCardElement.s_itemBeingDragged);
			// Cleared so the same drag is not handled twice.
			BaseCardElement.s_itemBeingDragged = null;
		}
	}
}
