/*
 * Shows the player's games left, in red at zero, and fills the contract slots from the inventory;
 * while enabled it refreshes both whenever the user is updated.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;

public class PlayerContractPanel : MonoBehaviour 
{
	[SerializeField]
	private Text m_gamesLeft;
	[SerializeField]
	private List<ContractElement> m_contracts;

	private PlayerInstance m_playerInstance;
	public PlayerInstance PlayerInstance{ get{ return m_playerInstance; } }

	public void Setup( PlayerInstance pi )
	{
		m_playerInstance = pi;
		m_gamesLeft.text = pi.GamesLeft.ToString();
		m_gamesLeft.color = pi.GamesLeft == 0 ? Color.red : Color.white;

		var i = 0;
		// Slots fill in the inventory's enumeration order, so the slot list must hold at least as
		// many entries as the inventory has contracts.
		foreach( var c in User.Instance.Inventory.Contracts.Values )
		{
			m_contracts[i].Init( c, null );
			i++;
		}
	}

	private void OnEnable()
	{
		User.Instance.OnUserUpdated += OnUserUpdated;
	}

	private void OnDisable()
	{
		User.Instance.OnUserUpdated -= OnUserUpdated;
	}

	private void OnUserUpdated()
	{
		m_gamesLeft.text = m_playerInstance.GamesLeft.ToString();
		m_gamesLeft.color = m_playerInstance.GamesLeft == 0 ? Color.red : Color.white;
		foreach( var contract in m_contracts )
		{
			contract.RefreshData();
		}
	}
}
