/*
 * Controls the main home screen. Awake fills the header, spawns the stadium and coach building
 * models for the user's current levels, and wires the building panels so upgrades rebuild models
 * or add construction markers. The Open and Close methods switch between home and its sub-panels,
 * log a screen view and raise the matching Action. Disabling home closes every sub-panel.
 * LateUpdate turns the markers toward the island camera, updates their progress and swaps in a
 * finished marker when an upgrade's time runs out.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using System.Linq;
using BestHTTP;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Helpshift;
using SmartLocalization;
using UnityEngine.SceneManagement;
using GameAnalyticsSDK.Events;

public class HomePanel : MonoBehaviour
{
    [SerializeField]
    private PlayerMarket m_playerMarket;

    [SerializeField]
    private StadiumPanel m_stadiumPanel;

    [SerializeField]
    private CoachBuildingPanel m_coachBuildingPanel;

    [SerializeField]
    private LeaguePanel m_leaguePanel;

    [SerializeField]
    private Image m_leagueIcon;

    [SerializeField]
    private Text m_leagueName;

    [SerializeField]
    private Text m_userName;

    [SerializeField]
    private Transform m_starsContainer;

    [SerializeField]
    private Sprite m_emptyStarSprite;

    [SerializeField]
    private Sprite m_fillStarSprite;

    [SerializeField]
    private Sprite m_fullStarSprite;

    [SerializeField]
    private IslandController m_islandController;

    [SerializeField]
    private ChatWindow m_chatWindow;

    [SerializeField]
    private LeaderboardPanel m_globalLeaderboard;

    [SerializeField]
    private EventsPanel m_eventsPanel;

    [SerializeField]
    private SettingsPanel m_settingsPanel;

    [SerializeField]
    private GameObject m_constructionPrefab;

    [SerializeField]
    private GameObject m_constructionFinishedPrefab;

    [SerializeField]
    private Transform m_islandConstructionAnchor;

    [SerializeField]
    private Transform m_coachConstructionAnchor;

    [SerializeField]
    private Button m_leagueButton;

    [SerializeField]
    private RectTransform m_islandClickableArea;

    [SerializeField]
    private GameObject m_playerMarketButton;

    [SerializeField]
    private GameObject m_freeBagButton;

    [SerializeField]
    private GameObject m_helpshiftNotification;

	/// <summary>
	/// Currently spawned stadium model. CreateIsland replaces it, and ConvertWorldStadiumToScreen
	/// reads its collider.
	/// </summary>
	private GameObject m_island;
    private GameObject m_coachBuilding;

    /// <summary>
    /// In-progress markers are created when an upgrade starts or when an upgrading building is
    /// spawned. Finished markers are created in LateUpdate once the remaining time reaches zero.
    /// The anchors set the positions of both kinds.
    /// </summary>
    private GameObject m_islandConstruction;
    private GameObject m_coachConstruction;
    private GameObject m_islandConstructionFinished;
    private GameObject m_coachConstructionFinished;

    /// <summary>
    /// Raised by the matching Open or Close method after the panel state changes. Each is skipped
    /// when null.
    /// </summary>
    public Action OnLeaguePanelOpen;
    public Action OnStadiumOpened;
    public Action OnStadiumClosed;
    public Action OnCoachOpened;
    public Action OnCoachClosed;
    public Action OnPlayerMarketOpened;

    /// <summary>
    /// Obtained in Awake with the user key as its identifier. OpenHelpPanel depends on it.
    /// </summary>
    private HelpshiftSdk m_helpshiftInstance;

    public Button LeagueButton
    {
        get
        {
            return m_leagueButton;
        }
    }

    public LeaguePanel LeaguePanel
    {
        get
        {
            return m_leaguePanel;
        }
    }

    public RectTransform IslandClickableArea
    {
        get
        {
            return m_islandClickableArea;
        }
    }

    public IslandController IslandController
    {
        get { return m_islandController; }
    }

    public StadiumPanel StadiumPanel
    {
        get { return m_stadiumPanel; }
    }

    public CoachBuildingPanel CoachBuildingPanel
    {
        get { return m_coachBuildingPanel; }
    }

    public PlayerMarket PlayerMarket
    {
        get { return m_playerMarket; }
    }

    public GameObject PlayerMarketButton
    {
        get { return m_playerMarketButton; }
    }

    public GameObject FreeBagButton
    {
        get { return m_freeBagButton; }
    }

	void Awake () 
    {
        // The badge starts hidden, and the call at the end of Awake shows it if notifications are
        // already pending.
        m_helpshiftNotification.SetActive(false);

        m_leagueName.text = string.Format(LanguageManager.Instance.GetTextValue("ID_PLAY_LEAGUE"), User.Instance.League.Name);

        RefreshUserName();

        // Stadium & Coach
        m_islandController.OnStadiumClicked += OpenStadiumPanel;
        // A finished upgrade rebuilds the model from the new level's prefab. Starting an upgrade
        // only adds a construction marker next to the existing model.
        m_islandController.OnCoachBuildingClicked += OpenCoachBuildingPanel;

        m_stadiumPanel.OnStadiumUpgraded += CreateIsland;
        m_stadiumPanel.OnStadiumBeginUpgrade += CreateConstructionIsland;

        m_coachBuildingPanel.OnCoachBuildingUpgraded += CreateCoachBuilding;
        m_coachBuildingPanel.OnCoachBuildingBeginUpgrade += CreateConstructionCoach;

        // If an upgrade is already running at startup, these calls also create its construction
        // marker.
        CreateIsland();
        CreateCoachBuilding();

        // Leaderboard
        m_globalLeaderboard.Init("global_leaderboard");

        // HelpShift
        m_helpshiftInstance = HelpshiftSdk.getInstance();
        m_helpshiftInstance.setUserIdentifier(User.Instance.Key.ToString());

        // Removed again in OnDestroy, so a destroyed panel stops receiving count changes.
        AppController.Instance.OnHelpShiftNotificationReceived += OnHelpShiftNotificationReceived;

        // Applies the count held now, so the badge reflects notifications that arrived before this
        // subscription.
        OnHelpShiftNotificationReceived(AppController.Instance.HelpshiftNotifications);
	}

    void OnHelpShiftNotificationReceived(int count)
    {
        // The badge is visible only for a positive count. A count of 3 shows "3", while 0 hides it
        // and leaves its text unchanged.
        m_helpshiftNotification.SetActive(count > 0);

        if (count > 0)
        {
            m_helpshiftNotification.GetComponentInChildren<Text>().text = count.ToString();
        }
    }

    public void RefreshUserName()
    {
        m_userName.text = User.Instance.Name.ToUpper();
    }

    void OnEnable()
    {
        // Ratings fall into 20-point bands plus one star. A rating of 10 gives 1 star, 45 gives
        // (int)(2.25 + 1) = 3, and 100 gives 6. The number of child objects limits how many can
        // show.
        var starsCount = (int)(User.Instance.Team.TeamRating / (100f / 5f) + 1f);
        // Children are switched on by index, so the first starsCount stars show and the rest are
        // hidden.
        for (int i = 0; i < m_starsContainer.childCount; i++)
        {
            if (i < starsCount)
            {
                m_starsContainer.GetChild(i).gameObject.SetActive(true);
            }
            else
            {
                m_starsContainer.GetChild(i).gameObject.SetActive(false);
            }
        }
	}

    /// <summary>
    /// The Close methods that check activeSelf return early for sub-panels that are already hidden.
    /// </summary>
    void OnDisable()
    {
        CloseChatWindow();
        CloseCoachBuildingPanel();
        CloseLeaderboardPanel();
        CloseLeaguePanel();
        ClosePlayerMarket();
        CloseStadiumPanel();
        CloseEventsPanel();
    }

    void OnDestroy()
    {
        // The app controller instance can be null here, so the handler is only removed when it
        // exists.
        if (AppController.Instance != null)
        {
            AppController.Instance.OnHelpShiftNotificationReceived -= OnHelpShiftNotificationReceived;
        }
    }

    void OnApplicationPause(bool pause)
    {
        // On resume the badge is refreshed, since the count may have changed while paused.
        if (!pause)
        {
            OnHelpShiftNotificationReceived(AppController.Instance.HelpshiftNotifications);
        }
    }

    /// <summary>
    /// Replaces the stadium model with the prefab for the current level and gives it to the island
    /// controller. If the stadium is still upgrading, a new in-progress marker is created.
    /// Otherwise the finished marker is destroyed, or the in-progress one if there is no finished
    /// marker.
    /// </summary>
    void CreateIsland()
    {
        // Already been upgraded, just destroy and reload the prefab
        if (m_island != null)
        {
            Destroy(m_island);
        }

        m_island = Instantiate(User.Instance.Stadium.Prefab);
        m_islandController.Island = m_island;

        if (User.Instance.Stadium.IsUpgrading)
        {
            CreateConstructionIsland();
        }
        else if (m_islandConstructionFinished != null)
        {
            Destroy(m_islandConstructionFinished);
        }
        else if (m_islandConstruction != null)
        {
            Destroy(m_islandConstruction);
        }
    }

    void CreateConstructionIsland()
    {
        // LateUpdate then orients this marker and drives its slider and percentage label.
        m_islandConstruction = Instantiate(m_constructionPrefab);
        m_islandConstruction.transform.position = m_islandConstructionAnchor.position;
    }

    void CreateConstructionCoach()
    {
        m_coachConstruction = Instantiate(m_constructionPrefab);
        m_coachConstruction.transform.position = m_coachConstructionAnchor.position;
	}

    /// <summary>
    /// Same pattern as CreateIsland, but the in-progress marker is checked before the finished one,
    /// and the model is not passed to the island controller.
    /// </summary>
    void CreateCoachBuilding()
    {
        if (m_coachBuilding != null)
        {
            Destroy(m_coachBuilding);
        }

        m_coachBuilding = Instantiate(User.Instance.CoachBuilding.Prefab);

        if (User.Instance.CoachBuilding.IsUpgrading)
        {
            CreateConstructionCoach();
        }
        else if (m_coachConstruction != null)
        {
            Destroy(m_coachConstruction);
        }
        else if (m_coachConstructionFinished != null)
        {
            Destroy(m_coachConstructionFinished);
        }
    }

    public void OpenPlayerMarket()
    {
        // Home is hidden before the market is shown. The ClosePlayerMarket call from OnDisable
        // then finds the market inactive and does not turn home back on.
        gameObject.SetActive(value: false);

		AppController.Instance.googleAnalyticsV4.LogScreen ("PlayerMarketScreen");
        m_playerMarket.gameObject.SetActive(value: true);

        if (OnPlayerMarketOpened != null)
        {
            OnPlayerMarketOpened();
        }

    }

    public void ClosePlayerMarket()
    {
        // The early return stops a hidden market from reactivating home.
        if (!m_playerMarket.gameObject.activeSelf)
        {
            return;
        }

        m_playerMarket.gameObject.SetActive(value: false);
        gameObject.SetActive(true);
    }

    public void OpenStadiumPanel()
    {
		AppController.Instance.googleAnalyticsV4.LogScreen ("StadiumScreen");

        // The stadium and coach panels sit over home: home stays active and only the island camera
        // mode changes.
        m_islandController.SetCameraMode(IslandController.ECameraMode.Stadium);
        m_stadiumPanel.gameObject.SetActive(value: true);

        if (OnStadiumOpened != null)
        {
            OnStadiumOpened();
        }
    }

    public void CloseStadiumPanel()
    {
        if (!m_stadiumPanel.gameObject.activeSelf)
        {
            return;
        }

        m_stadiumPanel.gameObject.SetActive(value: false);

        m_islandController.SetCameraMode(IslandController.ECameraMode.Island);

        if (OnStadiumClosed != null)
        {
            OnStadiumClosed();
        }
    }

    public void OpenCoachBuildingPanel()
    {
		AppController.Instance.googleAnalyticsV4.LogScreen ("CoachBuildingScreen");

        m_islandController.SetCameraMode(IslandController.ECameraMode.CoachBuilding);
        m_coachBuildingPanel.gameObject.SetActive(value: true);

        if (OnCoachOpened != null)
        {
            OnCoachOpened();
        }
    }

    public void CloseCoachBuildingPanel()
    {
        // There is no activeSelf check, so the camera resets and OnCoachClosed fires on every
        // call, including the one from OnDisable.
        m_coachBuildingPanel.gameObject.SetActive(value: false);

        m_islandController.SetCameraMode(IslandController.ECameraMode.Island);

        if (OnCoachClosed != null)
        {
            OnCoachClosed();
        }
    }

    public void OpenLeaguePanel()
    {
        // Home is hidden before the league panel is shown, for the same reason as in
        // OpenPlayerMarket.
        gameObject.SetActive(value: false);

		AppController.Instance.googleAnalyticsV4.LogScreen ("LeagueScreen");
        m_leaguePanel.gameObject.SetActive(value: true);

        if (OnLeaguePanelOpen != null)
        {
            OnLeaguePanelOpen();
        }
    }

    public void CloseLeaguePanel()
    {
        // Nothing happens while UI input is disabled, for example while CreateChallenge waits on
        // its request.
        if (!m_leaguePanel.gameObject.activeSelf || !UIManager.Instance.EnableInput)
        {
            return;
        }

        m_leaguePanel.gameObject.SetActive(value: false);
        gameObject.SetActive(true);
    }

    public void OpenChatWindow()
    {
		AppController.Instance.googleAnalyticsV4.LogScreen ("ChatScreen");
        m_chatWindow.gameObject.SetActive(value: true);
    }

    public void CloseChatWindow()
    {
        if (!m_chatWindow.gameObject.activeSelf)
        {
            return;
        }
        m_chatWindow.gameObject.SetActive(value: false);
    }

    public void OpenSettingsPanel()
    {
		AppController.Instance.googleAnalyticsV4.LogScreen ("Settings");	
        m_settingsPanel.gameObject.SetActive(value: true);
    }

    public void CloseSettingsPanel()
    {
        m_settingsPanel.gameObject.SetActive(value: false);
    }

    public void OpenLeaderboardPanel()
    {
		AppController.Instance.googleAnalyticsV4.LogScreen ("LeaderboardScreen");
        m_globalLeaderboard.gameObject.SetActive(value: true);
    }

    public void CloseLeaderboardPanel()
    {
        m_globalLeaderboard.gameObject.SetActive(value: false);
    }

    public void OpenEventsPanel()
    {
		AppController.Instance.googleAnalyticsV4.LogScreen ("EventsScreen");
        m_eventsPanel.gameObject.SetActive(value: true);
    }

    public void CloseEventsPanel()
    {
        // Closing goes through the events panel's own Close instead of deactivating it here.
        m_eventsPanel.Close();
    }

    public void OpenHelpPanel()
    {
		AppController.Instance.googleAnalyticsV4.LogScreen ("HelpshiftScreen");
        // The user's currencies, league and level go with the FAQ session as metadata.
        var metaData = new Dictionary<string, object>();
        metaData.Add("coins", User.Instance.Coins);
        metaData.Add("fury points", User.Instance.FP);
        metaData.Add("coach points", User.Instance.CP);
        metaData.Add("league", User.Instance.League.Name);
        metaData.Add("xp level", User.Instance.XPLevel);

        Debug.Log("Show FAQs clicked.");

        m_helpshiftInstance.showFAQsWithMeta(metaData);
    }

    public void ShowAchievements()
    {
        Social.ShowAchievementsUI();

    }

    public void CreateChallenge()
    {
        // Players with a pitch position of 0 or more count as fielded. If any of them is
        // upgrading, a popup appears whose OK opens the Team tab, and no request is sent.
        var players = User.Instance.Team.Players.Values.Where(p => p.PitchPosition >= 0);

        foreach (var player in players)
        {
            if (player.IsUpgrading)
            {
				MainMenu.Instance.ShowPopup(LanguageManager.Instance.GetTextValue("ID_POPUP_PLAYER_UPGRADE_TITLE"), LanguageManager.Instance.GetTextValue("ID_POPUP_PLAYER_UPGRADE_DESC"), Popup.Mode.Ok, (popup) => {
                    popup.Hide();
                    MainMenu.Instance.TogglePanel(NavBarTab.Team);
                });

                return;
            }
        }

        // Open team panel to take a contract if not activated
        if (User.Instance.Team.PlayersContractValid)
        {
            // Input stays disabled until the callback runs and is re-enabled on both outcomes.
            // Success loads the Prematch scene, and failure shows the error.
            UIManager.Instance.EnableInput = false;
            MatchController.Instance.RequestChallenge(null, error =>
            {
                UIManager.Instance.EnableInput = true;
                if (error == null)
                {
                    SceneManager.LoadScene("Prematch");
                    return;
                }
                UIManager.Instance.ShowPopup("Error", error, Popup.Mode.Ok);
            });
        }
        else
        {
			// The popup's OK logs a design event, closes the league panel and opens the contracts
			// inventory.
			MainMenu.Instance.ShowPopup(LanguageManager.Instance.GetTextValue("ID_POPUP_CONTRACT_MISSING_TITLE"), LanguageManager.Instance.GetTextValue("ID_POPUP_CONTRACT_MISSING_DESC"), Popup.Mode.Ok, (popup) => {
                 GA_Design.NewEvent("Contracts:Pop:Ok");
                 popup.Hide();
                CloseLeaguePanel();
                MainMenu.Instance.ToggleInventoryContracts();
            });

            return;
        }
    }

    void LateUpdate()
    {
        // Does nothing until a user instance exists.
        if (User.Instance == null)
        {
            return;
        }

        // Stadium Upgrade
        if (User.Instance.Stadium.IsUpgrading && User.Instance.Stadium.UpgradeTimeLeft <= 0)
        {
            // When an upgrade's time is used up while it is still flagged, a finished marker is
            // created once and the in-progress one is removed. CreateIsland, raised through
            // OnStadiumUpgraded, later clears the finished marker.
            if (m_islandConstructionFinished == null)
            {
                m_islandConstructionFinished = Instantiate(m_constructionFinishedPrefab);
                m_islandConstructionFinished.transform.position = m_islandConstructionAnchor.position;
            }

            if (m_islandConstruction != null)
            {
                Destroy(m_islandConstruction);
            }
        }

        if (m_islandConstructionFinished != null)
        {
            // Turns the marker to face against the island camera's forward direction.
            m_islandConstructionFinished.transform.rotation = Quaternion.LookRotation(-m_islandController.Camera.transform.forward);
        }

        // Coach Upgrade
        if (User.Instance.CoachBuilding.IsUpgrading && User.Instance.CoachBuilding.UpgradeTimeLeft <= 0)
        {
            if (m_coachConstructionFinished == null)
            {
                m_coachConstructionFinished = Instantiate(m_constructionFinishedPrefab);
                m_coachConstructionFinished.transform.position = m_coachConstructionAnchor.position;
            }

            if (m_coachConstruction != null)
            {
                Destroy(m_coachConstruction);
            }
        }

        if (m_coachConstructionFinished != null)
        {
            m_coachConstructionFinished.transform.rotation = Quaternion.LookRotation(-m_islandController.Camera.transform.forward);
        }

        // Orient constructions
        if (m_islandConstruction != null)
        {
            m_islandConstruction.transform.rotation = Quaternion.LookRotation(-m_islandController.Camera.transform.forward);
        
            var islandUpgradeProgress = m_islandConstruction.GetComponentInChildren<Slider>();
            // Progress is 1 minus the remaining time over the next level's build time. With 30
            // left of 120 it is 0.75, and the label reads 75%.
            islandUpgradeProgress.value = 1f - (User.Instance.Stadium.UpgradeTimeLeft / (float)GameData.Instance.GetStadiumDBData(User.Instance.Stadium.Level + 1).buildTime);

            var islandUpgradeProgressLabel = m_islandConstruction.GetComponentInChildren<Text>();
            islandUpgradeProgressLabel.text = Mathf.RoundToInt(islandUpgradeProgress.value * 100f).ToString() + "%";
        }

        if (m_coachConstruction != null)
        {
            m_coachConstruction.transform.rotation = Quaternion.LookRotation(-m_islandController.Camera.transform.forward);
        
            var coachUpgradeProgress = m_coachConstruction.GetComponentInChildren<Slider>();
            coachUpgradeProgress.value = 1f - (User.Instance.CoachBuilding.UpgradeTimeLeft / (float)GameData.Instance.GetCoachBuildingDBData(User.Instance.CoachBuilding.Level + 1).buildTime);

            var coachUpgradeProgressLabel = m_coachConstruction.GetComponentInChildren<Text>();
            coachUpgradeProgressLabel.text = Mathf.RoundToInt(coachUpgradeProgress.value * 100f).ToString() + "%";
        }
	}

	/// <summary>
	/// Projects the stadium collider's centre through the island camera into viewport space, then
	/// into world space through the main camera.
	/// </summary>
	public Vector3 ConvertWorldStadiumToScreen()
	{
        var collider = m_island.GetComponentInChildren<Collider>();
		var posInViewport = m_islandController.Camera.WorldToViewportPoint (collider.bounds.center);
		return Camera.main.ViewportToWorldPoint (posInViewport);
	}

	/// <summary>
	/// Same conversion for the coach building. The Vector3 result is narrowed to Vector2, which
	/// drops its z value.
	/// </summary>
	public Vector2 ConvertWorldCoachToScreen()
    {
        var collider = m_coachBuilding.GetComponentInChildren<Collider>();
        var posInViewport = m_islandController.Camera.WorldToViewportPoint(collider.bounds.center);
        return Camera.main.ViewportToWorldPoint(posInViewport);
    }
}
