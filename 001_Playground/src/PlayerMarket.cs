using System;
using System.Collections.Generic;
using MsgPack;
using Playground;
using Playground.App;
using UnityEngine;

/// <summary>
/// The player market: player packs and the day's direct transfers. Bought players wait in the
/// "currentPack" property until the player selector places or sells them on the team screen.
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
		User.Instance.OnDirectTransfersUpdated += RefreshTransfers;
		RefreshTransfers();
	}

	void OnDisable()
	{
		if (User.Instance != null)
			User.Instance.OnDirectTransfersUpdated -= RefreshTransfers;
	}

	/// <summary>
	/// The callback gets null or an error text.
	/// </summary>
	public void BuyPlayerPack(PlayerPack pack, Action<string> callback)
	{
		var requestParams = new MessagePackObjectDictionary();
		requestParams.Add("packId", pack.ID);
		Request("buyPlayerPack", requestParams, callback);
	}

	/// <summary>
	/// The team screen opens the player selector while players are pending.
	/// </summary>
	public void ShowPendingPlayers()
	{
		MainMenu.Instance.HomePanel.ClosePlayerMarket();
		MainMenu.Instance.TogglePanel(NavBarTab.Team);
	}

	private void RefreshTransfers()
	{
		foreach (TeamElementPlayer element in m_transferElements)
			Destroy(element.gameObject);
		m_transferElements.Clear();

		if (Manager.LocalPlayer.Property<List<object>>("currentDirectTransfers", null) == null)
			return;

		foreach (PlayerInstance player in User.Instance.GetDirectTransferPlayers())
		{
			TeamElementPlayer element = Instantiate(m_transferTemplate);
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
			requestParams.Add("playerId", player.ID);
			Request("buyDirectTransfer", requestParams, (error) =>
			{
				if (error != null)
				{
					UIManager.Instance.ShowPopup("Error", error, Popup.Mode.Ok);
					return;
				}
				popup.Hide();
				ShowPendingPlayers();
			});
		}, PlayerCardPanel.Mode.Transfer);
	}

	private void Request(string name, MessagePackObjectDictionary requestParams, Action<string> callback)
	{
		Manager.LocalPlayer.ScriptRequest<MessagePackObjectDictionary, MessagePackObjectDictionary>(name, requestParams, (type, results, err) =>
		{
			if (err == Playground.Error.NONE)
			{
				if (results.GetSuccess())
				{
					callback(null);
				}
				else
				{
					Debug.LogError("[Playground] " + name + " request failed: " + results.GetResponse());
					callback(results.GetResponse());
				}
			}
			else
			{
				Debug.LogError("[Playground] " + name + " request failed: " + err);
				callback(err.ToString());
			}
		});
	}
}
