/*
 * A contract slot showing its color, count and value, whose draggable copy can be moved across the
 * screen while any of the contract remains. Dragging reparents the copy to a shared container and
 * makes it follow the pointer. Ending the drag or calling ResetDrag returns the copy, and the
 * static s_draggingContract names the slot being dragged in the meantime.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class ContractElement : MonoBehaviour, IBeginDragHandler, IDragHandler, IEndDragHandler
{
	[SerializeField] private Image m_icon = null;
	[SerializeField] private Text m_count = null;
	[SerializeField] private Text m_value = null;
	[SerializeField] private Transform m_draggable = null;
	[SerializeField] private Transform m_draggableContainer = null;

	private Contract m_contract;
	private Transform m_parent;

	/// <summary>
	/// Shared by all slots; set when a drag begins and cleared by ResetDrag.
	/// </summary>
	public static ContractElement s_draggingContract = null;

	public Contract Contract
	{
		get
		{
			return m_contract;
		}
	}
	
	public void Init(Contract contract, Transform draggableContainer)
	{
		m_contract = contract;

		m_icon.color = contract.Color;

		m_draggable.GetComponent<Image>().color = contract.Color;
		m_draggable.GetComponentInChildren<Text>().text = contract.Value.ToString();
		m_value.text = contract.Value.ToString();

		m_parent = transform.parent;

		// A null container keeps the one already assigned on the object.
		if (draggableContainer != null) m_draggableContainer = draggableContainer;

		RefreshData();
	}

	public void OnBeginDrag(PointerEventData eventData)
	{
		if (m_contract.Count == 0 || m_draggableContainer == null)
		{
			return;
		}

		s_draggingContract = this;

		m_draggable.SetParent(m_draggableContainer);
		// The copy stops catching raycasts so pointer events reach whatever lies beneath it.
		m_draggable.GetComponent<Image>().raycastTarget = false;
	}

	public void OnDrag(PointerEventData eventData)
	{
		if (m_contract.Count == 0 || m_draggableContainer == null)
		{
			return;
		}

		// The screen position is converted through the main camera, and the copy keeps its own z.
		Vector3 cursorPos = Camera.main.ScreenToWorldPoint(Input.mousePosition);
        m_draggable.transform.position = new Vector3(cursorPos.x, cursorPos.y, m_draggable.transform.position.z);
	}

	public void OnEndDrag(PointerEventData eventData)
	{
		if (m_contract.Count == 0 || m_draggableContainer == null)
		{
			return;
		}

		if (s_draggingContract != null)
		{
			ResetDrag();
		}
	}

	public void ResetDrag()
	{
		m_draggable.SetParent(transform);
		// The copy goes back under the slot as its first child, so its siblings draw over it.
		m_draggable.transform.SetAsFirstSibling();
		m_draggable.transform.localPosition = new Vector3(0, 0, 0);
		s_draggingContract = null;
		m_draggable.GetComponent<Image>().raycastTarget = true;
	}

	public void RefreshData()
	{
		m_count.text = m_contract.Count.ToString();

		// An empty contract is dimmed to a quarter opacity, which needs a CanvasGroup on the slot.
		if (m_contract.Count == 0)
		{
			GetComponent<CanvasGroup>().alpha = 0.25f;
		}
		else
		{
			GetComponent<CanvasGroup>().alpha = 1.0f;
		}
	}
}
