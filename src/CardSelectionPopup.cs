/*
 * Runs the prematch popup for choosing tactical cards: a grid of unlocked cards above a row of
 * selection slots. Awake builds one grid element per unlocked card, wires the slots' click and
 * drop handlers, and fills slots from the recently used cards. A card is added by dropping it on a
 * slot or through the info panel's button. Both paths run the AddSelectedCard coroutine, which
 * fills the slot, hides the grid card and brings back any card it displaced. ConfirmCards passes
 * the filled slots, in order, to MatchController.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.UI;
using System;
using System.Collections;

public class CardSelectionPopup : MonoBehaviour
{
    [SerializeField] private CardInfoPanel m_currentCardDescription;
    [SerializeField] private RectTransform m_cardsContainer;
    [SerializeField] private RectTransform m_cardsSelectorContainer;
    [SerializeField] private CardElement m_cardElementPrefab;
    /// <summary>
    /// These slots are the ones counted, filled by UseCurrentCard and confirmed. Awake and
    /// GetFirstFreeSlot use the children of m_cardsSelectorContainer instead.
    /// </summary>
    [SerializeField] private List<CardElement> m_selectedCardElements;
    [SerializeField] private GameObject m_loadingOverlay;
    [SerializeField] private Button m_confirmButton;

    private GridLayoutGroup m_cardGrid;
    private List<CardElement> m_cardsElement = new List<CardElement>();
    private CardElement m_toggledCard;

    public Action OnCardsConfirmed;
    public Action<int> OnCardAdded;
    public Action<bool> OnCardToggledCallback;
    public Action OnCardSelectionPopupOpen;

    public Button ConfirmButton
    {
        get { return m_confirmButton; }
    }

    public List<CardElement> Cards
    {
        get { return m_cardsElement; }
    }

    public CardInfoPanel CardInfoPanel
    {
        get { return m_currentCardDescription; }
    }

    public List<CardElement> SelectedCards
    {
        get { return m_selectedCardElements; }
    }

    /// <summary>
    /// Gates whether clicking a grid card opens the info panel. Open sets it to true each time.
    /// </summary>
    public bool EnableCardClick
    {
        get;
        set;
    }

    public void Open()
    {
        EnableCardClick = true;
        gameObject.SetActive(true);

        if(OnCardSelectionPopupOpen != null)
            OnCardSelectionPopupOpen();
    }

    public void Close()
    {
        m_currentCardDescription.Close();
        gameObject.SetActive(false);
    }

    private void Awake()
    {
        //Instantiate cards
        foreach (TacticalCard card in User.Instance.Inventory.Cards.Values)
        {
            // Locked cards are skipped, so the grid holds only unlocked cards.
            if (!card.Unlocked)
                continue;

            CardElement cardElement = Instantiate(m_cardElementPrefab);
            // Passing false keeps local values instead of world ones. Scale and position are then
            // reset so the layout group places the card.
            cardElement.transform.SetParent(m_cardsContainer, false);
            cardElement.transform.localScale = Vector3.one;
            cardElement.transform.localPosition = Vector3.zero;
            cardElement.gameObject.SetActive(true);
            cardElement.Init(card);
            cardElement.onClicked += OnCardClicked;
            m_cardsElement.Add(cardElement);
        }

        //Register selectedCards
        for (int i = 0; i < m_cardsSelectorContainer.childCount; i++)
        {
            CardElement slot = m_cardsSelectorContainer.GetChild(i).GetComponent<CardElement>();
            // The click handler is assigned, replacing any earlier one, while the drop handler is
            // added with +=.
            slot.onClicked = OnSelectedCardClicked;
            slot.onCardDropped += OnCardDropped;
        }

        //Fill with recent cards
        int selectedCardIndex = 0;
        // Recent entries are matched to cards by comparing ToString with the card ID. Unmatched
        // entries are skipped and take no slot, and each match fills the next slot in order.
        foreach (object card in User.Instance.RecentCardsUsed)
        {
            CardElement cardElement = m_cardsElement.Find(x => x.TacticalCard.ID == card.ToString());
            if (cardElement != null)
                StartCoroutine(AddSelectedCard(m_selectedCardElements[selectedCardIndex++], cardElement));
        }

        m_currentCardDescription.OnButtonClickedCallback += UseCurrentCard;
    }

    private void OnCardDropped(BaseCardElement container, BaseCardElement card)
    {
        StartCoroutine(AddSelectedCard(container, card));
    }

    private void OnCardClicked(BaseCardElement card)
    {
        if (EnableCardClick)
        {
            m_currentCardDescription.Setup(card.TacticalCard, CardInfoPanel.Mode.Prematch);
        }
    }

    /// <summary>
    /// Clicking a filled slot shows its card in the grid again and empties the slot through
    /// Init(null). Clicking an empty slot does nothing.
    /// </summary>
    private void OnSelectedCardClicked(BaseCardElement cardElement)
    {
        if (cardElement.TacticalCard != null)
        {
            m_cardsElement.Find(x => x.TacticalCard == cardElement.TacticalCard).gameObject.SetActive(true);
            cardElement.Init(null);
        }
    }

    private IEnumerator AddSelectedCard(BaseCardElement container, BaseCardElement cardElement)
    {
        int numCards = 0;

        // If the slot already holds a card, that card's grid element is shown again, so replacing
        // a card returns the old one to the grid.
        if(container.TacticalCard != null)
            m_cardsElement.Find(x => x.TacticalCard == container.TacticalCard).gameObject.SetActive(true);

        container.Init(cardElement.TacticalCard);
        cardElement.Hide();

        bool hasEmptySlot = false;

        // Counts the filled slots. Example: three slots with two filled report OnCardAdded(2).
        for(int i=0;i<m_selectedCardElements.Count; i++)
        {
            CardElement card = m_selectedCardElements[i];
            if(card.TacticalCard == null)
            {
                hasEmptySlot = true;
            }
            else
            {
                numCards++;
            }
        }

        // The count is reported at the end of the frame rather than straight after the slot
        // changes.
        yield return new WaitForEndOfFrame();

        if(OnCardAdded != null)
            OnCardAdded(numCards);
    }

    public void ConfirmCards()
    {
        // Cleared first so the match gets exactly the filled slots, in slot order, with empty
        // slots skipped.
        MatchController.Instance.ClearUserCards();
        for (int i = 0; i < m_selectedCardElements.Count; i++)
        {
            if (m_selectedCardElements[i].TacticalCard != null)
                MatchController.Instance.AddUserCard(m_selectedCardElements[i].TacticalCard);
        }

        Close();

        if (OnCardsConfirmed != null)
            OnCardsConfirmed();
    }

    public void UseCurrentCard()
    {
        // Uses the first empty slot. When every slot is full nothing is added and the info panel
        // stays open.
        CardElement cardSlot = m_selectedCardElements.Find(x => x.TacticalCard == null);
        if (cardSlot != null)
        {
            CardElement card = m_cardsElement.Find(x => x.TacticalCard == m_currentCardDescription.TacticalCard);
            StartCoroutine(AddSelectedCard(cardSlot, card));
            m_currentCardDescription.Close();
        }
    }

    /// <summary>
    /// Returns the first child slot with no card, or null when all are filled.
    /// </summary>
    public CardElement GetFirstFreeSlot()
    {
        for (int i = 0; i < m_cardsSelectorContainer.childCount; i++)
        {
            CardElement slot = m_cardsSelectorContainer.GetChild(i).GetComponent<CardElement>();
            if (slot.TacticalCard == null)
            {
                return slot;
            }
        }

        return null;
    }
}
