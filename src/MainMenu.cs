/*
 * Acts as the main menu's UIManager, exposing its panels and popups to other scripts and switching
 * panels from the nav bar. Tab changes go through TogglePanel, which turns on the matching nav bar
 * toggle. OnNavBarToggled, subscribed for every toggle in OnEnable, shows or hides the panel for a
 * toggled tab. Helpers such as ToggleInventoryContracts and OpenPlayerMarker first select a tab
 * and then open a sub-view inside its panel.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using System.Collections.Generic;

public class MainMenu : UIManager 
{
	//Fields
	#region FIELDS

	[SerializeField] private PlayerSelectorPopup m_playerSelectorPopup;
	[SerializeField] private PlayerCardPopup m_playerCardPopup;
	[SerializeField] private NavBar m_navBar;
	[SerializeField] private MainMenuTopBar m_topBar;
	[SerializeField] private MainMenuTeamPanel m_teamPanel;
	[SerializeField] private HomePanel m_homePanel;
	[SerializeField] private InventoryPanel m_invPanel;
	[SerializeField] private ShopPanel m_shopPanel;
	[SerializeField] private NavBarToggle m_homeToggle;
	[SerializeField] private NavBarToggle m_teamToggle;

	#endregion

	//Properties
	#region PROPERTIES

	public static new MainMenu Instance
	{
		// Returns null when the active UIManager is not a MainMenu, since the as cast yields null
		// instead of throwing.
		get{return UIManager.Instance as MainMenu;}
	}

	public PlayerSelectorPopup PlayerSelectorPopup
	{
		get{return m_playerSelectorPopup;}
	}

	public PlayerCardPopup PlayerCardPopup
	{
		get{return m_playerCardPopup;}
	}

	public HomePanel HomePanel
	{
		get{return m_homePanel;}
	}

	public NavBarToggle HomeToggle
	{
		get{return m_homeToggle;}
	}

	public NavBarToggle TeamToggle
	{
		get{return m_teamToggle;}
	}

	public MainMenuTeamPanel TeamPanel
	{
		get{return m_teamPanel;}
	}

	public ShopPanel ShopPanel
	{
		get{return m_shopPanel;}
	}

	public bool EnableNavBar
	{
		// Both flags read and write the interactable state of a CanvasGroup on the bar, so that
		// component must be present.
		get{return m_navBar.GetComponent<CanvasGroup>().interactable; }
		set{m_navBar.GetComponent<CanvasGroup>().interactable = value;}
	}

	public bool EnableTopBar
	{
		get{return m_topBar.GetComponent<CanvasGroup>().interactable; }
		set{m_topBar.GetComponent<CanvasGroup>().interactable = value;}
	}

	#endregion

	//Methods
	#region METHODS

	void Awake()
	{
		QualitySettings.shadowDistance = 100;
	}

	// Use this for initialization
	void Start()
	{
		TutorialManager.Instance.OnSceneEnter(SceneManager.GetActiveScene().name);
	}

	public void ShowPlayerSelectorPopup(List<PlayerInstance> players)
	{
		m_playerSelectorPopup.Show(players);
	}

	public void ShowPlayerCardTransferPopup(PlayerInstance player, System.Action<PlayerCardPopup> callback, PlayerCardPanel.Mode mode)
	{
		m_playerCardPopup.Show(player, mode);
		// The player passed to OnTransfer is ignored and the callback receives the popup.
		// Assigning the handler replaces any earlier one.
		m_playerCardPopup.OnTransfer = delegate(PlayerInstance playerInstance) {
			callback.Invoke(m_playerCardPopup);
		};
	}

	public void TogglePanel(NavBarTab tab)
	{
		// List.Find returns null when no toggle has this tab.
		var toggle = m_navBar.Toggles.Find(delegate(NavBarToggle obj) {
			return obj.Tab == tab;
		});

		toggle.IsOn = true;
	}

	public void ToggleInventoryContracts()
	{
		TogglePanel(NavBarTab.Inventory);
		m_invPanel.ToggleContractPanel();
	}



	void OnEnable()
	{
		for(int i=0;i<m_navBar.Toggles.Count;++i)
		{
			m_navBar.Toggles[i].OnToggled += OnNavBarToggled;
		}

		// With pending players the menu opens on the Team tab, where MainMenuTeamPanel's OnEnable
		// shows the player selector.
		if(User.Instance.HasPendindPlayers)
		{
			TogglePanel(NavBarTab.Team);
		}
	}

	void OnNavBarToggled (NavBarToggle toggle)
	{
		switch(toggle.Tab)
		{
			case NavBarTab.Shop:
				m_shopPanel.gameObject.SetActive(toggle.IsOn);
				break;

			case NavBarTab.Team:
				m_teamPanel.gameObject.SetActive(toggle.IsOn);
				break;

			case NavBarTab.Home:
				m_homePanel.gameObject.SetActive(toggle.IsOn);
				break;

			// The Club tab has no panel here, so toggling it changes nothing.
			case NavBarTab.Club:
				break;

			case NavBarTab.Inventory:
				m_invPanel.gameObject.SetActive(toggle.IsOn);
				break;
		}
	}

	public void OpenPlayerMarker()
	{
		TogglePanel(NavBarTab.Home);
		m_homePanel.OpenPlayerMarket();
	}

	public void VisitUserProfile(UserProfile profile)
	{
		// The profile is handed over through a static field because LoadScene replaces this scene
		// and its objects.
		PlayerProfileMenu.s_userProfile = profile;
		SceneManager.LoadScene("PlayerProfile");
	}

	void OnApplicationPause (bool pause)
	{
		Debug.Log("------------------ ON APP PAUSE " + pause);
	}

	#endregion
}
