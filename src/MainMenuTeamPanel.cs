/*
 * Drives the team management tab. It binds the lineup panel and the reserve panel to the user's
 * team and keeps them in step with selling, upgrading and adding players. Awake wires up the
 * popups reached through MainMenu.Instance, so that menu must already be set. OnEnable resyncs the
 * team and, when players are pending, locks the nav and top bars and opens the player selector.
 * Sell and upgrade requests complete in User.Instance callbacks and end by redrawing both panels
 * and any open player card.
 */
using UnityEngine;
using System;
using UnityEngine.UI;

public class MainMenuTeamPanel : MonoBehaviour 
{
	//Fields
	#region FIELDS

	[SerializeField] private TeamPanel m_teamPanel;
	[SerializeField] private TeamReservePanel m_reservePanel;
	[SerializeField] private ScrollRect m_scollRect;
	[SerializeField] private AudioSource m_sellPlayerAudio;

	#endregion

	/// <summary>
	/// Raised at the end of each OnEnable, after any pending-player selector has been shown.
	/// </summary>
	public System.Action OnMainMenuTeamPanelOpened;

	//Properties
	#region PROPERTIES

	public TeamPanel MainPanel
	{
		get{return m_teamPanel;}
	}

	public TeamReservePanel ReservePanel
	{
		get{return m_reservePanel;}
	}

	public ScrollRect ScrollRect
	{
		get{return m_scollRect;}
	}

	#endregion

	//Methods
	#region METHODS
	// Use this for initialization
	void Awake () 
	{
		m_teamPanel.Init(User.Instance.Team, TeamPanel.EMode.Default);
		m_reservePanel.Init(User.Instance.Team, TeamReservePanel.EMode.Default);
		m_reservePanel.OnPlayerAddedToReserve += OnPlayerAddedToReserve;
		m_reservePanel.OnPlayerReserveSelected += OnPlayerReserveSelected;
		MainMenu.Instance.PlayerCardPopup.OnSell += SellPlayer;
		MainMenu.Instance.PlayerCardPopup.OnUpgrade += UpgradePlayer;
		User.Instance.Team.OnPlayerUpgraded += OnPlayerUpgraded;
		TeamPanel.OnPlayerAddedToTeam += OnPlayerAddedToTeam;
		MainMenu.Instance.PlayerSelectorPopup.OnAddPlayerToTeam += AddPlayerToTeam;
		MainMenu.Instance.PlayerSelectorPopup.OnSellPlayer += SellPlayer;
	}

	void OnDestroy()
	{
		// User.Instance may already be gone during teardown. TeamPanel.OnPlayerAddedToTeam is
		// static, so it is removed unconditionally to stop it reaching this destroyed panel.
		if(User.Instance != null)
		{
			User.Instance.Team.OnPlayerUpgraded -= OnPlayerUpgraded;
		}

		TeamPanel.OnPlayerAddedToTeam -= OnPlayerAddedToTeam;
	}

	void OnEnable()
	{
		AppController.Instance.googleAnalyticsV4.LogScreen("TeamManagementScreen");
		User.Instance.Team.SyncData();
		// This is subscribed on enable and removed in OnDisable, so condition changes redraw
		// values only while the tab is active.
		User.Instance.Team.OnConditionUpdated += OnConditionUpdated;
		m_teamPanel.UpdateTeamValues();

		if(User.Instance.HasPendindPlayers)
		{
			MainMenu.Instance.EnableNavBar = false;
			MainMenu.Instance.EnableTopBar = false;
			MainMenu.Instance.ShowPlayerSelectorPopup(User.Instance.GetPendingPlayers());
		}

		if(OnMainMenuTeamPanelOpened != null)
		{
			OnMainMenuTeamPanelOpened.Invoke();
		}
	}

	void OnDisable()
	{
		if(User.Instance != null)
		{
			User.Instance.Team.OnConditionUpdated -= OnConditionUpdated;
		}
	}

	void OnConditionUpdated()
	{
		m_teamPanel.UpdateTeamValues();
	}

	public void AddPlayerToTeam()
	{
		m_teamPanel.AddPlayerToTeam(MainMenu.Instance.PlayerSelectorPopup.CurrentPlayer);
	}

	void OnPlayerAddedToTeam(PlayerInstance pi)
	{
		m_reservePanel.UpdateSlots();
	}

	/// <summary>
	/// Sells a given player after confirmation. Input stays off from the request until its
	/// callback. On success the player is removed from the team's reserve and the reserve panel,
	/// and the card popup is hidden.
	/// </summary>
	void SellPlayer(PlayerInstance player)
	{
		UIManager.Instance.ShowPopup(SmartLocalization.LanguageManager.Instance.GetTextValue("ID_SELL"), 
			SmartLocalization.LanguageManager.Instance.GetTextValue("ID_SELL_PLAYER_CONFIRM"),Popup.Mode.ConfirmCancel, delegate(Popup popup) {
				popup.Hide();
				UIManager.Instance.EnableInput = false;
				User.Instance.SellPlayer(player, delegate(string error) {
					UIManager.Instance.EnableInput = true;
					if(error == null)
					{
						m_sellPlayerAudio.Play();
						User.Instance.Team.RemoveReservePlayer(player);
						MainMenu.Instance.PlayerCardPopup.Hide();
						m_teamPanel.ClearSubstituteMode();
						m_reservePanel.RemovePlayer(player);
					}
					else
					{
						UIManager.Instance.ShowPopup("Error",error, Popup.Mode.Ok);
					}
				});
			}, 
			null);
	}

	/// <summary>
	/// Follows the same flow for the selector's current player. When RemovePlayer returns false,
	/// the nav and top bars locked in OnEnable are unlocked again.
	/// </summary>
	void SellPlayer()
	{
		UIManager.Instance.ShowPopup(SmartLocalization.LanguageManager.Instance.GetTextValue("ID_SELL"), 
			SmartLocalization.LanguageManager.Instance.GetTextValue("ID_SELL_PLAYER_CONFIRM"),Popup.Mode.ConfirmCancel, delegate(Popup popup) {
				popup.Hide();
				UIManager.Instance.EnableInput = false;
				User.Instance.SellPlayer(MainMenu.Instance.PlayerSelectorPopup.CurrentPlayer, delegate(string error) {
					UIManager.Instance.EnableInput = true;
					if(error == null)
					{
						m_sellPlayerAudio.Play();
						if(!MainMenu.Instance.PlayerSelectorPopup.RemovePlayer(MainMenu.Instance.PlayerSelectorPopup.CurrentPlayer))
						{
							MainMenu.Instance.EnableNavBar = true;
							MainMenu.Instance.EnableTopBar = true;
						}

						m_teamPanel.ClearSubstituteMode();
					}
					else
					{
						UIManager.Instance.ShowPopup("Error",error, Popup.Mode.Ok);
					}
				});
			}, 
			null);
	}

	void OnPlayerAddedToReserve()
	{
		m_teamPanel.ClearPlayerAddition();
		RefreshData();
	}

	void OnPlayerReserveSelected (TeamReserveSlot slot)
	{
		// Vector2.up is the normalized position (0, 1), which scrolls the view to its top before
		// the slot's element is selected in the team panel.
		m_scollRect.normalizedPosition = Vector2.up;
		m_teamPanel.OnElementSelected(slot.PlayerElement);
	}

	void UpgradePlayer (PlayerInstance playerToUpgrade)
	{
		// A player who is not yet upgrading starts an upgrade if coins cover the cost GameData
		// gives for their category and level. A player already upgrading is hurried instead.
		if(!playerToUpgrade.IsUpgrading)
		{
			var data = GameData.Instance.GetUpgradePlayerData(playerToUpgrade.Category, playerToUpgrade.Level);
			if(User.Instance.Inventory.HasEnoughCurrency(Currency.coins, data.upgradeCost))	
			{
				User.Instance.Team.UpgradePlayer(playerToUpgrade, delegate(string error, PlayerInstance removedPlayer) {
					if(error == null)
					{
						// The callback reports a removed player. If that player was not a reserve,
						// the two are swapped in the team panel and the upgraded player leaves the
						// reserve panel; otherwise the removed player is taken off the reserve
						// panel.
						if(!removedPlayer.IsReserve)
						{
							m_teamPanel.SwapPlayer(playerToUpgrade, removedPlayer);
							m_reservePanel.RemovePlayer(playerToUpgrade);
						}
						else
						{
							m_reservePanel.RemovePlayer(removedPlayer);
						}

						RefreshData();
					}
					else
					{
						UIManager.Instance.ShowPopup("Error",error, Popup.Mode.Ok);
					}
				});
			}
			else
			{
				UIManager.Instance.ShowPopup(SmartLocalization.LanguageManager.Instance.GetTextValue("ID_POPUP_CURRENCY_TITLE"), 
					SmartLocalization.LanguageManager.Instance.GetTextValue("ID_POPUP_CURRENCY_PLAYER_DESC"),Popup.Mode.Ok);
			}
		}
		else
		{
			User.Instance.Team.HurryUpgrade(playerToUpgrade, delegate(string error) {
				if(error != null)
				{
					UIManager.Instance.ShowPopup("Error",error,Popup.Mode.Ok);
				}
			});
		}
	}

	void RefreshData ()
	{
		m_teamPanel.UpdateTeamValues();
		m_reservePanel.RefreshData();
		
		// The player card is refreshed only while its popup is active.
		if(MainMenu.Instance.PlayerCardPopup.gameObject.activeSelf)
		{
			MainMenu.Instance.PlayerCardPopup.UpdatePlayerPanel();
		}
	}

	void OnPlayerUpgraded (PlayerInstance pi)
	{
		RefreshData();
	}
	#endregion
}
