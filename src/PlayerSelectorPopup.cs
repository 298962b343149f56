using System;
using System.Collections.Generic;
using UnityEngine;

// Steps through the players waiting to be placed (a bought pack or transfer): each one is shown on
// a buy card, to be added to the team or sold.
public class PlayerSelectorPopup : MonoBehaviour
{
	[SerializeField] private PlayerCardPanel m_cardPanel;

	private List<PlayerInstance> m_players = new List<PlayerInstance>();

	public Action OnAddPlayerToTeam;
	public Action OnSellPlayer;
	public Action OnShow;

	public PlayerCardPanel CurrentCardPanel { get { return m_cardPanel; } }
	public PlayerInstance CurrentPlayer { get { return m_players.Count > 0 ? m_players[0] : null; } }
	public bool HasElements { get { return m_players.Count > 0; } }

	void Awake()
	{
		m_cardPanel.OnAddToTeam += OnAddToTeamClicked;
		m_cardPanel.OnSell += OnSellClicked;
	}

	public void Show(List<PlayerInstance> players)
	{
		m_players = players;
		gameObject.SetActive(true);
		m_cardPanel.Setup(CurrentPlayer, PlayerCardPanel.Mode.Buy);

		if (OnShow != null)
			OnShow();
	}

	// Returns false when no player is left, and the popup then closes.
	public bool RemovePlayer(PlayerInstance player)
	{
		m_players.RemoveAll(x => x.ID == player.ID);
		if (!HasElements)
		{
			gameObject.SetActive(false);
			return false;
		}

		m_cardPanel.Setup(CurrentPlayer, PlayerCardPanel.Mode.Buy);
		return true;
	}

	private void OnAddToTeamClicked(PlayerInstance player)
	{
		if (OnAddPlayerToTeam != null)
			OnAddPlayerToTeam();
	}

	private void OnSellClicked(PlayerInstance player)
	{
		if (OnSellPlayer != null)
			OnSellPlayer();
	}
}
