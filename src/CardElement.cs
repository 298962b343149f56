/*
 * Provides a card slot that can be pressed, dragged and dropped onto, and that shows a timed
 * effect while a played card runs. The drag handlers move the card into a dragging container and
 * make it follow the pointer. They then return it to its saved parent and sibling index unless a
 * drop moved it. When no container or no card is set, drag events go to an enclosing ScrollRect
 * instead, so the list still scrolls. The shared s_itemBeingDragged field carries the dragged card
 * from OnBeginDrag to the OnDrop of the target. PlayCard starts the timer, and OnUpdate must be
 * called every frame to count it down.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using System;
using DG.Tweening;

public class CardElement : BaseCardElement, IBeginDragHandler, IDragHandler, IEndDragHandler, IDropHandler
{
    /// <summary>
    /// Active only while no card is assigned, as set in OnSetup.
    /// </summary>
    [SerializeField] private GameObject m_emtpySlot;
    [SerializeField] private Button m_button;
    [SerializeField] private Transform m_draggingContainer;
    [SerializeField] private CanvasGroup m_canvasGroup;
    /// <summary>
    /// When true, the mouse position is converted through the main camera into world space. When
    /// false, the pointer's screen position is used directly.
    /// </summary>
    [SerializeField] private bool m_useDragWorldPosition = true;
    [SerializeField] private GameObject m_timerFX;

    public bool Interactable
    {
        get { return m_canvasGroup.interactable; }
        set { m_canvasGroup.interactable = value; }
    }

    /// <summary>
    /// Saved in OnBeginDrag so that OnEndDrag and ResetDrag can put the card back where it was.
    /// </summary>
    private Transform m_startParent;
    private int m_siblingIndex;

    /// <summary>
    /// Seconds left on the played card's effect. Any positive value means the countdown is running.
    /// </summary>
    private float m_cardTimer;
    private bool m_isPlaying;

    public Action<BaseCardElement> onPressed;
    public Action<BaseCardElement> onReleased;

    public Action<BaseCardElement> onDragBegin;
    public Action<BaseCardElement> onDragEnd;

    public Action<BaseCardElement, BaseCardElement> onCardDropped;

    protected override void OnSetup()
    {
        m_siblingIndex = transform.GetSiblingIndex();

        if (TacticalCard != null)
        {
            if (m_emtpySlot != null)
                m_emtpySlot.SetActive(false);
        }
        else
        {
            if (m_emtpySlot != null)
                m_emtpySlot.SetActive(true);
        }
    }

    #region Pressed Callbacks
    public void OnPressed()
    {
        if (onPressed != null)
            onPressed(this);
    }

    public void OnReleased()
    {
        if (onReleased != null)
            onReleased(this);
    }
    #endregion

    #region Dragging
    public void OnBeginDrag(PointerEventData eventData)
    {
        if (!m_canvasGroup.interactable)
            return;

        // Cards with no container or no card are not dragged themselves. The gesture goes to the
        // parent ScrollRect so scrolling still works.
        if (m_draggingContainer == null || TacticalCard == null)
        {
            ScrollRect scrollRect = GetComponentInParent<ScrollRect>();
            if (scrollRect != null)
                scrollRect.SendMessage("OnBeginDrag", eventData);

            return;
        }

        m_siblingIndex = transform.GetSiblingIndex();
        m_startParent = transform.parent;
        // Stored in the shared field so the slot under the pointer can tell in OnDrop which card
        // is arriving.
        s_itemBeingDragged = this;

        if (m_draggingContainer != null)
            transform.SetParent(m_draggingContainer);

        // Turned off so raycasts pass through the dragged card and reach the slot beneath it.
        // Without this, the drop would land on the dragged card itself.
        m_canvasGroup.blocksRaycasts = false;

        if (onDragBegin != null)
            onDragBegin(this);
    }

    public void OnDrag(PointerEventData eventData)
    {
        if (!m_canvasGroup.interactable)
            return;

        if (m_draggingContainer == null || TacticalCard == null)
        {
            ScrollRect scrollRect = GetComponentInParent<ScrollRect>();
            if (scrollRect != null)
                scrollRect.SendMessage("OnDrag", eventData);

            return;
        }

        if (m_useDragWorldPosition)
        {
            Vector3 position = Camera.main.ScreenToWorldPoint(Input.mousePosition);
            // Flattened to z = 0 because ScreenToWorldPoint returns the camera's depth.
            position.z = 0;
            transform.position = position;
        }
        else
            transform.position = eventData.position;
    }

    public void OnEndDrag(PointerEventData eventData)
    {
        if (!m_canvasGroup.interactable)
            return;

        if (m_draggingContainer == null || TacticalCard == null)
        {
            ScrollRect scrollRect = GetComponentInParent<ScrollRect>();
            if (scrollRect != null)
                scrollRect.SendMessage("OnEndDrag", eventData);

            return;
        }

        m_canvasGroup.blocksRaycasts = true;
        s_itemBeingDragged = null;

        // Unity raises OnDrop on the target before OnEndDrag on the dragged card. If a drop
        // handler reparented the card it stays there; otherwise it snaps back to its saved slot
        // and position.
        if (transform.parent == m_startParent || transform.parent == m_draggingContainer)
        {
            transform.SetParent(m_startParent);
            transform.SetSiblingIndex(m_siblingIndex);
            transform.localPosition = Vector3.zero;
        }

        if (onDragEnd != null)
            onDragEnd(this);
    }

    public void OnDrop(PointerEventData eventData)
    {
        if (!m_canvasGroup.interactable)
            return;
        
        // Needs both a listener and a card in flight. Clearing the field reports each drag only
        // once.
        if (onCardDropped != null && s_itemBeingDragged != null)
        {
            onCardDropped(this, s_itemBeingDragged);
            s_itemBeingDragged = null;
        }
    }
    #endregion

    /// <summary>
    /// Restores raycasts and the saved parent and index without zeroing the position. OnHide calls
    /// it so a card hidden in mid-drag is not left inside the dragging container.
    /// </summary>
    public void ResetDrag()
    {
        m_canvasGroup.blocksRaycasts = true;

        if (m_startParent != null)
            transform.SetParent(m_startParent);

        transform.SetSiblingIndex(m_siblingIndex);
    }

    protected override void OnHide()
    {
        base.OnHide();
        ResetDrag();
    }

    public void PlayCard()
    {
        // The countdown only starts when an effect object exists and Duration is positive. In any
        // other case the card stays interactable and nothing changes.
        if (m_timerFX != null && TacticalCard.Duration > 0)
        {
            m_isPlaying = true;
            m_cardTimer = TacticalCard.Duration;
            m_canvasGroup.interactable = false;
            m_timerFX.SetActive(true);
        }
    }

    public void OnUpdate(bool pause)
    {
        // Example: with Duration 3, at 60 frames per second, about 180 unpaused calls bring the
        // timer to zero. While paused, the animator speed is 0 and the timer does not move.
        if (m_cardTimer > 0)
        {
            if (pause)
            {
                m_timerFX.GetComponent<Animator>().speed = 0;
            }
            else
            {
                m_timerFX.GetComponent<Animator>().speed = 1;
                m_cardTimer -= Time.deltaTime;

                if (m_cardTimer <= 0)
                {
                    m_isPlaying = false;
                    m_canvasGroup.interactable = true;
                    m_timerFX.SetActive(false);
                }
            }
        }
    }
}
