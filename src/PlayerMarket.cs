/*
 * Lists the day's direct transfers as player rows and rebuilds them whenever User reports an
 * update while the panel is enabled. A row click opens the transfer popup. Confirming sends a
 * buyDirectTransfer script request, and on success the panel closes the market and switches to the
 * Team tab. Failures show an error popup and leave the market as it is.
 */
using System.Collections.Generic;
using MsgPack;
using Playground;
using Playground.App;
using UnityEngine;

/// <summary>
/// The player market: player packs (PlayerPackPanel) and the day's direct transfers. Bought
/// players wait in the "currentPack" property until the player selector places or sells them.
/// </summary>
public class PlayerMarket : MonoBehaviour
{
	[SerializeField] private PlayerPackPanel m_playerPackPanel;
	[SerializeField] private TeamElementPlayer m_transferTemplate;
	[SerializeField] private RectTransform m_transfersContainer;

	private List<TeamElementPlayer> m_transferElements = new List<TeamElementPlayer>();

	public PlayerPackPanel PlayerPackPanel { get { return m_playerPackPanel; } }

	void OnEnable()
	{
		// Paired with the removal in OnDisable; the immediate refresh covers changes made while
		// the panel was hidden.
		User.Instance.OnDirectTransfersUpdated += RefreshTransfers;
		RefreshTransfers();
	}

	void OnDisable()
	{
		// The check covers a missing User instance, where unsubscribing is impossible.
		if (User.Instance != null)
			User.Instance.OnDirectTransfersUpdated -= RefreshTransfers;
	}

	private void RefreshTransfers()
	{
		foreach (TeamElementPlayer element in m_transferElements)
			Destroy(element.gameObject);
		m_transferElements.Clear();

		// Without the server's currentDirectTransfers property the list stays empty once the old
		// rows are gone.
		if (Manager.LocalPlayer.Property<List<object>>("currentDirectTransfers", null) == null)
			return;

		foreach (PlayerInstance player in User.Instance.GetDirectTransferPlayers())
		{
			TeamElementPlayer element = Instantiate(m_transferTemplate);
			// Init parents the row itself, so no SetParent is done here.
			element.Init(player, m_transfersContainer, OnTransferClicked);
			m_transferElements.Add(element);
		}
	}

	private void OnTransferClicked(TeamElementPlayer element)
	{
		PlayerInstance player = element.PlayerInstance;
		MainMenu.Instance.ShowPlayerCardTransferPopup(player, (popup) =>
		{
			var requestParams = new MessagePackObjectDictionary();
			// Sends the team-data ID, not the catalogue DatabaseID.
			requestParams.Add("playerId", player.ID);
			Manager.LocalPlayer.ScriptRequest<MessagePackObjectDictionary, MessagePackObjectDictionary>("buyDirectTransfer", requestParams, (type, results, err) =>
			{
				if (err != Playground.Error.NONE || !results.GetSuccess())
				{
					// A transport error wins over the script's own failure text.
					string error = err != Playground.Error.NONE ? err.ToString() : results.GetResponse();
					Debug.LogError("[Playground] BuyDirectTransfer request failed: " + error);
					UIManager.Instance.ShowPopup("Error", error, Popup.Mode.Ok);
					return;
				}
				// The team screen opens the player selector while players are pending.
				popup.Hide();
				MainMenu.Instance.HomePanel.ClosePlayerMarket();
				// The market closes before the Team tab opens, so the team screen is what stays in
				// view.
				MainMenu.Instance.TogglePanel(NavBarTab.Team);
			});
		}, PlayerCardPanel.Mode.Transfer);
	}
}
