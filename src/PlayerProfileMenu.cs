/*
 * Shows another user's profile read from the static s_userProfile, which must be set before this
 * scene's Awake runs. Awake fills the team and reserve panels in visitor mode, spawns the stadium
 * and coach-building prefabs, writes the stats texts, sets the rating stars and lists the coaches.
 * A selection in the reserve panel is passed on to the team panel, and GoBack loads the main menu
 * scene.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using SmartLocalization;

public class PlayerProfileMenu : UIManager
{
    /// <summary>
    /// Static so the code that opens this scene can assign it before loading; every member here
    /// reads it without a null check.
    /// </summary>
    public static UserProfile s_userProfile;

    [SerializeField] private TeamPanel m_teamPanel;
    [SerializeField] private TeamReservePanel m_reservePanel;
    [SerializeField] private Text m_playerName;
    [SerializeField] private Text m_gamesPlayed;
    [SerializeField] private Text m_gamesWon;
    [SerializeField] private Text m_gamesDraw;
    [SerializeField] private Text m_gamesLost;
    [SerializeField] private Text m_level;
    [SerializeField] private Text m_rating;
    [SerializeField] private Text m_league;
    [SerializeField] private Transform m_starsContainer;

    [SerializeField] private CoachElementProfile m_coachTemplate;
    [SerializeField] private Transform m_coachContainer;

    private void Awake()
    {
        m_teamPanel.Init(s_userProfile.Team, TeamPanel.EMode.Visitor);
        m_reservePanel.Init(s_userProfile.Team, TeamReservePanel.EMode.Visitor);
        m_reservePanel.OnPlayerReserveSelected += OnPlayerReserveSelected;

        CreateIsland();
        CreateCoachBuilding();

        m_playerName.text = s_userProfile.Name;
        m_gamesPlayed.text = s_userProfile.GamesPlayed.ToString();
        m_gamesWon.text = s_userProfile.GamesWon.ToString();
        m_gamesDraw.text = s_userProfile.GamesDraw.ToString();
        m_gamesLost.text = s_userProfile.GamesLose.ToString();
        m_league.text = s_userProfile.League.Name;
        m_level.text = s_userProfile.Level.ToString();
        m_rating.text = s_userProfile.Team.TeamRating.ToString("00.00");

        // One star per 20 rating points plus one, truncated: a rating of 45.3 gives 45.3 / 20 + 1
        // = 3.265, so 3. Children at index 3 and above are hidden; lower ones keep their current
        // state, except the last child, which is switched on when the star count reaches it.
        int starts = (int)(s_userProfile.Team.TeamRating / 20 + 1);
        for (int i = 0; i < m_starsContainer.childCount; ++i)
        {
            if (i < starts)
            {
                if (i == m_starsContainer.childCount - 1)
                {
                    m_starsContainer.GetChild(i).gameObject.SetActive(true);
                }
            }
            else
            {
                m_starsContainer.GetChild(i).gameObject.SetActive(false);
            }
        }

        // Negating Level sorts the coaches from highest to lowest level.
        var coaches = s_userProfile.Coaches.OrderBy(x => -x.Level).ToList();
        foreach (var coach in coaches)
        {
            var coachElement = Instantiate(m_coachTemplate);
            coachElement.transform.SetParent(m_coachContainer);
            coachElement.transform.localScale = Vector3.one;
            coachElement.transform.localPosition = Vector3.one;
            coachElement.gameObject.SetActive(true);
            coachElement.Init(coach);
        }
    }
    
	private void CreateIsland()
    {
        Instantiate(s_userProfile.Stadium.Prefab);
    }

    private void CreateCoachBuilding()
    {
        Instantiate(s_userProfile.CoachBuilding.Prefab);
    }

    public void GoBack()
    {
        SceneManager.LoadScene("MainMenu");
    }

    /// <summary>
    /// A tap on a reserve player is shown through the team panel's own selection handling.
    /// </summary>
    private void OnPlayerReserveSelected(TeamReserveSlot slot)
    {
        m_teamPanel.OnElementSelected(slot.PlayerElement);
    }
}
