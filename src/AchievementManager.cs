/*
 * Reports achievement progress to Unity's Social platform when the results and team panels raise
 * game events. Awake publishes the single instance and subscribes the handlers, and OnDestroy
 * removes them. Each handler finds the platform ID for a fixed internal ID in the serialized
 * m_achievementsData list. Only the player-rarity handler reads the m_achievements cache, so Init
 * must have loaded the platform's achievements before those achievements can be reported.
 */
using System;
using System.Collections.Generic;
using Playground;

using UnityEngine;
using UnityEngine.SocialPlatforms;

//---------------------------
public class AchievementManager : MonoBehaviour
{
	/// <summary>
	/// Pairs an internal ID used in code with the platform ID sent to Social, both set in the
	/// inspector.
	/// </summary>
	[Serializable]
	public class Achievement
	{
		[SerializeField] private string m_id;
		[SerializeField] private string m_googlePlayId;


		public string ID { get {return m_id;}}
		public string PlatformID { get {return m_googlePlayId;}}
	}


    private static AchievementManager s_instance;

    [SerializeField] private List<Achievement> m_achievementsData = new List<Achievement>();

    /// <summary>
    /// Filled by Init and keyed by the platform's achievement id, so lookups here use PlatformID
    /// rather than ID.
    /// </summary>
    Dictionary<string, UnityEngine.SocialPlatforms.IAchievement> m_achievements = new Dictionary<string, UnityEngine.SocialPlatforms.IAchievement>();

    public static AchievementManager Instance
    {
        get { return s_instance; }
    }

    #region UNITY CALLBACKS
    void Awake()
    {
        s_instance = this;

        // Keeps the manager and its event subscriptions alive across scene loads.
        DontDestroyOnLoad(this);

        ResultsPanel.OnGameWon += OnGameWon;
        ResultsPanel.OnLeaguePromoted += OnLeaguePromoted;
        TeamPanel.OnPlayerAddedToTeam += OnPlayerAddedToTeam;
 
    }

    

    void OnDestroy()
    {
        // The panel events are static, so without unsubscribing they would keep calling into a
        // destroyed manager.
        ResultsPanel.OnGameWon -= OnGameWon;
        ResultsPanel.OnLeaguePromoted -= OnLeaguePromoted;
        TeamPanel.OnPlayerAddedToTeam -= OnPlayerAddedToTeam;
    }
    #endregion


    #region Event Callbacks

    void OnGameWon()
    {
        int wins = User.Instance.GamesWon;

        Debug.Log("ON GAME WON " + wins);

        // Progress is reported only up to the fifth win; for example, 3 wins reports 3 / 5.0 * 100
        // = 60 percent.
        if (wins <= 5)
        {
            string id = m_achievementsData.Find(x => x.ID == "win_5").PlatformID;

            Social.ReportProgress(id, wins / 5.0 * 100.0, success =>
            {
                Debug.Log("Achievement report success");
            });
        }
    }

    void OnLeaguePromoted(string league)
    {
        if (league == "l10")
        {
            Debug.Log("OnLeaguePromoted" + league);
            string id = m_achievementsData.Find(x => x.ID == "league10_promo").PlatformID;

            Social.ReportProgress(id, 100, success =>
            {
                Debug.Log("Achievement report success");
            });
        }
    }

    void OnPlayerAddedToTeam(PlayerInstance pi)
    {
        IAchievement playerAchievement = null;
        switch (pi.Category)
        {
            case PlayerRarity.epic:
                {
                    string id = m_achievementsData.Find(x => x.ID == "add_player_epic").PlatformID;

                    // Yields null when Init has not loaded this achievement, and then nothing is
                    // reported.
                    m_achievements.TryGetValue(id, out playerAchievement);
                    break;
                }
            case PlayerRarity.legendary:
                {
                    string id = m_achievementsData.Find(x => x.ID == "add_player_legend").PlatformID;

                    m_achievements.TryGetValue(id, out playerAchievement);
                    break;
                }
            case PlayerRarity.gold:
                {
                    string id = m_achievementsData.Find(x => x.ID == "add_player_gold").PlatformID;

                    m_achievements.TryGetValue(id, out playerAchievement);
                    break;
                }
        }

        // Skips achievements already completed and rarities with no case, which leave
        // playerAchievement null.
        if (playerAchievement != null && !playerAchievement.completed)
        {
            Social.ReportProgress(playerAchievement.id, 100, success =>
            {
                Debug.Log("Achievement report success");
            });
        }
    }

    #endregion

    #region Public methods
    public void Init()
    {

        Social.LoadAchievements(achievements =>
        {
            // On a null result the previous cache is kept unchanged.
            if (achievements == null)
            {
                return;
            }

            m_achievements.Clear();

            foreach (var achievement in achievements)
            {
                m_achievements.Add(achievement.id, achievement);

            }
        });

    }
    #endregion

    

}
