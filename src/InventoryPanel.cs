/*
 * Builds the card and contract rows once in Awake from the user's inventory, then on each enable
 * refreshes their data and recomputes every card's lock from the current league. A card click
 * fills the shared info panel; its button crafts the card that panel holds. A toggle switches
 * between the cards and contracts panels, which are never shown together.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

// Inventory tab: the tactical cards (those of a league not yet reached dimmed and locked), whose info panel
// upgrades (crafts) a card, and the contracts tab.
public class InventoryPanel : MonoBehaviour
{
	[SerializeField] private LockerCardElement m_cardTemplate;
	[SerializeField] private Transform m_cardsContainer;
	[SerializeField] private CardInfoPanel m_cardInfoPanel;
	[SerializeField] private ContractElement m_contractTemplate;
	[SerializeField] private Transform m_contractsContainer;
	[SerializeField] private GameObject m_cardsPanel;
	[SerializeField] private GameObject m_contractsPanel;
	[SerializeField] private Toggle m_contractsToggle;

	private List<LockerCardElement> m_cards = new List<LockerCardElement>();
	private List<ContractElement> m_contracts = new List<ContractElement>();

	void Awake()
	{
		m_cardInfoPanel.OnButtonClickedCallback += CraftCurrentCard;
		m_contractsToggle.onValueChanged.AddListener(ShowContracts);
		// Applies the toggle's starting state, since the listener only fires on later changes.
		ShowContracts(m_contractsToggle.isOn);

		foreach (Contract contract in User.Instance.Inventory.Contracts.Values)
		{
			ContractElement element = Instantiate(m_contractTemplate);
			element.transform.SetParent(m_contractsContainer, false);
			element.gameObject.SetActive(true);
			element.Init(contract, null);
			m_contracts.Add(element);
		}

		foreach (TacticalCard card in User.Instance.Inventory.Cards.Values)
		{
			LockerCardElement element = Instantiate(m_cardTemplate);
			element.transform.SetParent(m_cardsContainer, false);
			element.gameObject.SetActive(true);
			element.Init(card);
			element.onClicked += OnCardClicked;
			m_cards.Add(element);
		}
	}

	// Counts, levels and locks are refreshed on each visit (the league may have changed).
	void OnEnable()
	{
		AppController.Instance.googleAnalyticsV4.LogScreen("Inventory");

		foreach (LockerCardElement element in m_cards)
		{
			element.RefreshData();
			CanvasGroup group = element.GetComponent<CanvasGroup>();
			// A card stays interactable only if the user's league has reached the card's unlock
			// league.
			group.interactable = GameData.Instance.IsLeagueUnlocked(User.Instance.League.ID, element.TacticalCard.LeagueUnlock);
			// Locked cards are dimmed to a quarter: interactable gives alpha 1, locked gives 0.25.
			group.alpha = group.interactable ? 1f : 0.25f;
		}
		foreach (ContractElement element in m_contracts)
			element.RefreshData();
	}

	public void ToggleContractPanel()
	{
		// Setting isOn already calls ShowContracts if the value changes; the direct call covers a
		// toggle that was on already.
		m_contractsToggle.isOn = true;
		ShowContracts(true);
	}

	private void ShowContracts(bool on)
	{
		m_contractsPanel.SetActive(on);
		m_cardsPanel.SetActive(!on);
	}

	private void OnCardClicked(BaseCardElement element)
	{
		m_cardInfoPanel.Setup(element.TacticalCard, CardInfoPanel.Mode.Inventory);
	}

	private void CraftCurrentCard()
	{
		// The card is read before the request, so the reply refreshes that row even if the info
		// panel has moved on to another card.
		TacticalCard card = m_cardInfoPanel.TacticalCard;
		User.Instance.Inventory.CraftTacticalCard(card.ID, (error) =>
		{
			if (error == null)
			{
				m_cardInfoPanel.ShowCraftEffect();
				// Rows are matched by object reference to the TacticalCard the row was built with.
				m_cards.Find(x => x.TacticalCard == card).RefreshData();
			}
			else
			{
				UIManager.Instance.ShowPopup("Error", error, Popup.Mode.Ok);
			}
		});
	}
}
