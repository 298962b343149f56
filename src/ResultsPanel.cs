/*
 * Runs the post-match results screen. OnEnable fills the names and match counter, locks the bottom
 * buttons and requests the match result. The response's goal list builds the goal rows and the
 * final score. ProcessResults then shows the reward, level-up and league-change panels in turn,
 * each waiting on its close or finish callback, and runs a second level check. It finishes with
 * analytics, a top bar refresh and unlocking the buttons. XP and coins are carried through as
 * locals captured before the request, so the reward and league panels see totals from before their
 * own reward is added.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Purchasing;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using SmartLocalization;

public class ResultsPanel : UIManager
{
    //VICTORY/DEFEAT PANEL
    [SerializeField] private Text m_homeDigit;
    [SerializeField] private Text m_awayDigit;
    [SerializeField] private Text m_resultText;

    //STATS PANEL
    [SerializeField] private Text m_teamName;
    [SerializeField] private Text m_opponentName;
    [SerializeField] private Text m_leagueGames;
    [SerializeField] private Text m_teamPossession;
    [SerializeField] private Text m_opponentPossession;
    [SerializeField] private Text m_teamShots;
    [SerializeField] private Text m_opponentShots;
    [SerializeField] private Text m_teamYellowCards;
    [SerializeField] private Text m_opponentYellowCards;
    [SerializeField] private Text m_teamCorners;
    [SerializeField] private Text m_opponentCorners;
    [SerializeField] private Text m_teamFouls;
    [SerializeField] private Text m_opponentFouls;
    [SerializeField] private Transform m_teamGoalContainer;
    [SerializeField] private Transform m_opponentGoalContainer;
    [SerializeField] private ResultsGoalElement m_goalElementTemplate;

    //REWARD PANEL
    [SerializeField] private RewardPanel m_rewardPanel;

    //LEVEL UP PANEL
    [SerializeField] private LevelUpPanel m_levelUpPanel;

    //LEAGUE CHANGE
    [SerializeField] private LeagueChangePanel m_leagueFinishPanel;
    [SerializeField] private LeagueChangePanel m_leagueFailedPanel;

    //TOP BAR
    [SerializeField] private MainMenuTopBar m_topBar;

    //LOADING OVERLAY
    [SerializeField] private ScrollRect m_scrollRect;
    [SerializeField] private CanvasGroup m_bottomGroup;
    [SerializeField] private GameObject m_loadingOverlay;

    //Audio
    [SerializeField] private AudioClip m_continueAudioClip;
    [SerializeField] private GameObject m_soundObject;
    private AudioSource m_audioSource;

    //BUTTONS
    [SerializeField] private Button m_continueButton;

    /// <summary>
    /// Invoked with the continue button once every result panel is done.
    /// </summary>
    public Action<Button> OnContinueButtonEnable;
    public Action OnContinueClicked;

    /// <summary>
    /// These are static, so subscribers are shared across all ResultsPanel instances and stay until
    /// removed.
    /// </summary>
    public static Action<string> OnLeaguePromoted;
    public static Action OnGameWon;

    public static ResultsPanel Instance
    {
        get
        {
            return UIManager.Instance as ResultsPanel;
        }
    }
    
    public void OnEnable()
    {
        m_audioSource = m_soundObject.GetComponent<AudioSource>();

        User.Instance.Team.SyncData();
        m_teamName.text = User.Instance.Name;
        // With no event, the counter uses the league, or the playoffs fixed at five games when
        // they exist. The +1 turns games already played into the number of the current match, so 3
        // played shows Match 4.
        if (MatchController.Instance.Event == null)
        {
            if (User.Instance.League.PlayOffs != null)
            {
                m_leagueGames.text = string.Format("Match\n{0}/5", User.Instance.League.PlayOffs.GamesPlayed + 1);
            }
            else
            {
                m_leagueGames.text = string.Format("Match {0}/{1}", User.Instance.League.PlayedGames + 1, User.Instance.League.LeagueGames);
            }
        }
        else
        {
            m_leagueGames.text = string.Format("Match {0}/{1}", MatchController.Instance.Event.GamesPlayed + 1, MatchController.Instance.Event.NumGames);
        }
        m_opponentName.text = MatchController.Instance.OpponentName;
        // The bottom group stays locked until ProcessResults finishes; if the response is null,
        // nothing here unlocks it.
        m_bottomGroup.interactable = false;

        RequestMatchResult();

        TutorialManager.Instance.OnSceneEnter(SceneManager.GetActiveScene().name);
    }

    private void RequestMatchResult()
    {
        #region SET CURRENT VALUES
        // These totals are snapshotted before the request so the reward animation can start from
        // the pre-match values.
        int currentXp = User.Instance.XP;
        int currentLevel = User.Instance.XPLevel;
        int currentCoins = User.Instance.Coins;
        int currentFP = User.Instance.FP;
        #endregion

        MatchController.Instance.GetMatchResult((response) =>
        {
            if (response != null)
            {
                #region DISPLAY VALUES
                int homeScore = 0;
                int awayScore = 0;

                // The score is recounted from the goal list. Team 0 goals are the user's and any
                // other team's are the opponent's, and playerID indexes the matching team's player
                // list.
                foreach (var goal in response.goals)
                {
                    var goalElement = Instantiate<ResultsGoalElement>(m_goalElementTemplate);
                    string playerName = string.Empty;
                    if (goal.team == 0)
                    {
                        goalElement.transform.SetParent(m_teamGoalContainer);
                        playerName = User.Instance.Team.Players[goal.playerID].Name;
                        homeScore++;
                    }
                    else
                    {
                        goalElement.transform.SetParent(m_opponentGoalContainer);
                        playerName = MatchController.Instance.Opponent.Players[goal.playerID].Name;
                        awayScore++;
                    }
                    // Each row is activated and given unit scale and zero local position under its
                    // container.
                    goalElement.gameObject.SetActive(true);
                    goalElement.transform.localScale = Vector3.one;
                    goalElement.transform.localPosition = Vector3.zero;
                    goalElement.Setup(playerName, goal.minute);
                }

                // Win is the default and stands only when the home count is higher; equal counts
                // are a draw, and anything else is a loss.
                MatchResult matchResult = MatchResult.Win;
                if (homeScore > awayScore)
                {
                    m_resultText.text = string.Format(LanguageManager.Instance.GetTextValue("ID_RESULT"), LanguageManager.Instance.GetTextValue("ID_WON"));

                }
                else if (homeScore == awayScore)
                {
                    matchResult = MatchResult.Draw;
                    m_resultText.text = string.Format(LanguageManager.Instance.GetTextValue("ID_RESULT"), LanguageManager.Instance.GetTextValue("ID_DRAW"));
                }
                else
                {
                    matchResult = MatchResult.Loss;
                    m_resultText.text = string.Format(LanguageManager.Instance.GetTextValue("ID_RESULT"), LanguageManager.Instance.GetTextValue("ID_LOST"));
                }
                // Only the ones digit is shown, so 12 goals would display as 2.
                int score = homeScore % 10;
                m_homeDigit.text = score.ToString();
                score = awayScore % 10;
                m_awayDigit.text = score.ToString();

                #endregion

                // Only a non-null response starts the result sequence.
                StartCoroutine(ProcessResults(matchResult, currentXp, currentLevel, currentCoins, currentFP, response.matchRewards, response.leagueRewards, response.leagueResult, response.leagueId, response.unlockedCards));
            }
        });
    }

    private IEnumerator ProcessResults(MatchResult matchResult, int currentXP, int currentLevel, int currentCoins, int currentFP, Reward matchReward, Reward leagueReward, LeagueResult leagueResult, string leagueId, List<string> unlockedCards)
    {
        // OnGameWon fires at the start, before any panel is shown.
        if (matchResult == MatchResult.Win)
        {
            if (OnGameWon != null)
            {
                OnGameWon();
            }
        }

        // The flag is cleared by the reward panel's finish callback; the loop below yields each
        // frame until then.
        bool wait = true;
        m_rewardPanel.OnAnimationFinished = () =>
        {
            wait = false;
        };
        m_rewardPanel.gameObject.SetActive(true);
        // The XP bar spans from the threshold for currentLevel - 1 to the one for currentLevel.
        // With thresholds of 100 and 250 and 180 XP, the panel is given 80 of 150.
        int minXP = GameData.Instance.GetNextLevelXP(currentLevel - 1);
        int maxXP = GameData.Instance.GetNextLevelXP(currentLevel);
        int prevCP = Mathf.FloorToInt(currentXP - minXP / GameData.Instance.Constants.xpCoachPointRatio);
        int newCP = Mathf.FloorToInt(maxXP - minXP / GameData.Instance.Constants.xpCoachPointRatio);
        int totalCP = newCP - prevCP;
        // A coach-point resource event is sent only when the computed difference is positive.
        if(totalCP > 0)
        {
            GameAnalyticsSDK.Events.GA_Resource.NewEvent(GameAnalyticsSDK.GAResourceFlowType.Source, "cp", totalCP, "reward", "coach_points");
        }
        // The total-coins argument is 0, so the panel's coin text starts from zero.
        m_rewardPanel.Show(0, matchReward.coins, currentXP - minXP, matchReward.xp, maxXP - minXP, GameData.Instance.GetNextLevelXP(currentLevel + 1));
        while(wait)
        {
            yield return null;
        }

        // Rewards are added to the local snapshot rather than read back from User, and the level
        // is recomputed from the new XP.
        currentCoins += matchReward.coins;
        currentXP += matchReward.xp;

        int newLevel = GameData.Instance.GetLevelFromXP(currentXP);
        bool levelUp = currentLevel != newLevel;

        // DoLevelUp is yielded, so the sequence pauses until the level-up panel closes.
        // currentLevel then advances, so the later check only catches further levels.
        if (levelUp)
        {
            yield return DoLevelUp(currentCoins, 0, currentLevel, newLevel);
            currentLevel = newLevel;
        }

        if(leagueResult != LeagueResult.noChange)
        {
            bool promoted = leagueResult == LeagueResult.promotion;

            wait = true;
            // The finish panel is used whenever the league result carries a reward, and the failed
            // panel otherwise.
            var panel = leagueReward != null ? m_leagueFinishPanel : m_leagueFailedPanel;
            panel.OnClose = () => 
            {
                wait = false;
            };
            panel.gameObject.SetActive(true);
            LeagueData nextLeague = GameData.Instance.GetLeagueData(leagueId);
            // The panel is shown with the totals from before the league reward, which is added to
            // the locals right after.
            panel.Show(nextLeague.Name, nextLeague.ShortName, leagueResult == LeagueResult.playOffs, leagueReward, promoted, currentCoins, currentFP, currentXP, GameData.Instance.GetNextLevelXP(currentLevel), GameData.Instance.GetNextLevelXP(currentLevel + 1), unlockedCards);
            if(leagueReward != null)
            {
                currentCoins += leagueReward.coins;
                currentXP += leagueReward.xp;
            }

            // OnLeaguePromoted receives the new league's ID, and only for a promotion.
            if(promoted && OnLeaguePromoted != null)
            {
                OnLeaguePromoted(nextLeague.LeagueID);
            }
        }

        // This waits for the league panel to close. With no league change the flag is already
        // false from the reward panel, so it passes at once.
        while(wait)
        {
            yield return true;
        }

        // A second level check catches XP gained from the league reward.
        newLevel = GameData.Instance.GetLevelFromXP(currentXP);
        levelUp = currentLevel != newLevel;

        if (levelUp)
        {
            yield return DoLevelUp(currentCoins, 0, currentLevel, newLevel);
        }

        // Regular matches log Game_Played names, while an active event logs Event_Played names
        // with its ID. Every outcome logs the match coins as a resource source.
        if (matchResult == MatchResult.Win)
        {
            if (MatchController.Instance.Event == null)
            {
                GameAnalyticsSDK.Events.GA_Design.NewEvent("Game_Played:Match:Win");
            }
            else
            {
                GameAnalyticsSDK.Events.GA_Design.NewEvent($"Event_Played:{MatchController.Instance.Event.ID}:Win");
            }
            GameAnalyticsSDK.Events.GA_Resource.NewEvent(GameAnalyticsSDK.GAResourceFlowType.Source, "coins", matchReward.coins, "reward", "win");
        }
        else if (matchResult == MatchResult.Draw)
        {
            if (MatchController.Instance.Event == null)
            {
                GameAnalyticsSDK.Events.GA_Design.NewEvent("Game_Played:Match:Draw");
            }
            else
            {
                GameAnalyticsSDK.Events.GA_Design.NewEvent($"Event_Played:{MatchController.Instance.Event.ID}:Draw");
            }
            GameAnalyticsSDK.Events.GA_Resource.NewEvent(GameAnalyticsSDK.GAResourceFlowType.Source, "coins", matchReward.coins, "reward", "draw");
        }
        else
        {
            if (MatchController.Instance.Event == null)
            {
                GameAnalyticsSDK.Events.GA_Design.NewEvent("Game_Played:Match:Lose");
            }
            else
            {
                GameAnalyticsSDK.Events.GA_Design.NewEvent($"Event_Played:{MatchController.Instance.Event.ID}:Lose");
            }
            GameAnalyticsSDK.Events.GA_Resource.NewEvent(GameAnalyticsSDK.GAResourceFlowType.Source, "coins", matchReward.coins, "reward", "lose");
        }

        // After all panels, the top bar is refreshed, the league updated and the buttons unlocked.
        // The continue button is then handed to any subscriber.
        m_topBar.EnableAutoCounter = true;
        m_topBar.UpdateXP();

        User.Instance.UpdateLeague();
        m_bottomGroup.interactable = true;

        if (OnContinueButtonEnable != null)
        {
            OnContinueButtonEnable(m_continueButton);
        }
    }

    /// <summary>
    /// Shows the level-up panel for the new level and yields each frame until its OnClose callback
    /// clears the flag.
    /// </summary>
    private IEnumerator DoLevelUp(int currentCoins, int coinsReward, int prevLevel, int newLevel)
    {
        bool wait = true;
        m_levelUpPanel.OnClose = () =>
        {
            wait = false;
        };
        m_levelUpPanel.gameObject.SetActive(true);
        PlayerStatusData prevLevelData = GameData.Instance.GetPlayerStatusData(prevLevel);
        PlayerStatusData nextLevelData = GameData.Instance.GetPlayerStatusData(newLevel);
        m_levelUpPanel.Show(newLevel);

        while (wait)
        {
            yield return null;
        }
    }

    /// <summary>
    /// Subscribers run before the continue sound plays and the scene changes to MainMenu.
    /// </summary>
    public void GoBackToPrematch()
    {
        if (OnContinueClicked != null)
        {
            OnContinueClicked();
        }

        m_audioSource.PlayOneShot(m_continueAudioClip);
        SceneManager.LoadScene("MainMenu");
    }
}
