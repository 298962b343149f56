/*
 * Sets up the pre-match screen before kickoff. On wake it rebuilds the match's chosen tactical
 * cards from the user's recent cards and shows them in the card slots. It also fills both team
 * formations and the overlay panel, and labels the kickoff button with league, playoff or event
 * progress. Clicking any card slot opens the selection popup, and confirming it redraws the slots
 * from MatchController. Kickoff asks MatchController to start the challenge, then loads the
 * simulation scene or shows the error.
 */
using DG.Tweening;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class PrematchMenu : UIManager
{
    [SerializeField] private CardSelectionPopup m_cardSelectorPopup;
    [SerializeField] private List<CardElement> m_selectedCards;
    [SerializeField] private PrematchFormation m_homeTeamFormation;
    [SerializeField] private PrematchFormation m_awayTeamFormation;
    [SerializeField] private PrematchOverlayPanel m_overlayPanel;
    [SerializeField] private GameObject m_loadingOverlay;
    [SerializeField] private Button m_kickoffButton;
    [SerializeField] private Text m_kickOffText;
    [SerializeField] private GameObject m_teamPanel;
    [SerializeField] private Text m_leagueText;
    [SerializeField] private GameObject m_cardSelector;
    [SerializeField] private ScrollRect m_scrollRect;
    [SerializeField] private GameObject m_redArrow;
    [SerializeField] private GameObject m_blueArrow;

    public Action OnKickoff;

    /// <summary>
    /// Casts the shared UIManager instance with `as`, so this is null whenever the active manager
    /// is not a PrematchMenu.
    /// </summary>
    public static PrematchMenu Instance { get { return UIManager.Instance as PrematchMenu; } }

    public Button KickoffButton { get { return m_kickoffButton; } }

    public GameObject CardSelector { get { return m_cardSelector; } }

    public CardSelectionPopup CardSelectionPopup { get { return m_cardSelectorPopup; } }

    void Awake()
    {

        // Log analytics
        AppController.Instance.googleAnalyticsV4.LogScreen("PrematchScreen");

        // Clearing first means the card list is rebuilt from scratch on each visit instead of
        // stacking onto cards from an earlier match.
        MatchController.Instance.ClearUserCards();
        for (int i = 0; i < m_selectedCards.Count; i++)
        {
            // Only the first m_selectedCards.Count recent cards are considered. For example, with
            // 3 slots and 5 recent cards, the last 2 are ignored.
            if (i < User.Instance.RecentCardsUsed.Count)
            {
                string _cardId = (string)User.Instance.RecentCardsUsed[i];
                TacticalCard _card = User.Instance.Inventory.Cards[_cardId];
                // Null cards are skipped, which moves later cards forward. Recent cards [a,
                // missing, c] fill the slots as a, c.
                if(_card != null)
                {
                    MatchController.Instance.AddUserCard(_card);
                }
            }         
        }

        // Slot i always shows card i of MatchController's list, so this pass must run after the
        // list is rebuilt above.
        for (int i = 0; i < m_selectedCards.Count; i++)
        {
            TacticalCard card = MatchController.Instance.GetUserCard(i);
            m_selectedCards[i].Init(card);
        }

        m_homeTeamFormation.Init(User.Instance.Name, MatchController.Instance.Team);
        m_awayTeamFormation.Init(MatchController.Instance.OpponentName, MatchController.Instance.Opponent);

        // The overlay gets unsorted player lists; it sorts them by pitch position itself.
        m_overlayPanel.Init(MatchController.Instance.Team.Players.Values.ToList(), MatchController.Instance.Opponent.Players.Values.ToList(), User.Instance.Name, MatchController.Instance.OpponentName, User.Instance.Team.TeamRating, MatchController.Instance.Opponent.TeamRating);
        // The popup calls back here on confirm so the slots reflect the newly chosen cards.
        m_cardSelectorPopup.OnCardsConfirmed = new Action(OnCardsConfirmed);

        foreach (CardElement card in m_selectedCards) {
            // Every slot is wired to the same handler, so clicking any slot opens the one
            // selection popup.
            card.onClicked += AddCard;
        }

        // A null Event means a league match. Playoffs count against a fixed 5 games, while the
        // regular league uses its played and total game counts.
        if(MatchController.Instance.Event == null)
        {
            if(User.Instance.League.PlayOffs != null) {
                m_kickOffText.text = string.Format("Match\n{0}/5", User.Instance.League.PlayOffs.GamesPlayed);
            }
            else { 
                m_kickOffText.text = string.Format("Match\n{0}/{1}", User.Instance.League.PlayedGames, User.Instance.League.LeagueGames);
            }
            m_leagueText.text = User.Instance.League.Name;
        }
        else
        {
            m_kickOffText.text = string.Format("Match\n{0}/{1}", MatchController.Instance.Event.GamesPlayed, MatchController.Instance.Event.NumGames);
            m_leagueText.text = MatchController.Instance.Event.Title;
        }
    }

    void Start()
    {
        TutorialManager.Instance.OnSceneEnter(SceneManager.GetActiveScene().name);
    }

    public void AddCard(BaseCardElement card)
    {
        m_cardSelectorPopup.Open();
        // Opened is true here, so OnExpandClicked pushes the overlay the other way and gets it out
        // of the popup's way.
        if(m_overlayPanel.Opened) m_overlayPanel.OnExpandClicked();
    }

    private void OnCardsConfirmed()
    {
        // Redraws every slot from MatchController's current card list rather than tracking which
        // one changed.
        for (int i = 0; i < m_selectedCards.Count; i++)
        {
            TacticalCard card = MatchController.Instance.GetUserCard(i);
            m_selectedCards[i].Init(card);
        }
    }

    public void Kickoff()
    {
        // The callback's error string is null on success; any other value is shown to the user and
        // the scene stays put.
        MatchController.Instance.StartChallenge((string error) =>
        {
            if (error == null)
            {
                SceneManager.LoadScene("Simulation");
            }
            else
            {
                UIManager.Instance.ShowPopup("Error", error, Popup.Mode.Ok, null, null);
            }
        });
    }

    public void ShowOverlayPanel()
    {
        m_overlayPanel.gameObject.SetActive(true);
    }

    public void HideOverlayPanel()
    {
        m_overlayPanel.gameObject.SetActive(false);
    }

    public void CloseTeamPanel()
    {
        m_teamPanel.SetActive(false);
        m_homeTeamFormation.UpdateValues();
        // Sorted by PitchPosition because UpdateHomePlayers reuses the overlay rows in the order
        // they were created, which was also by pitch position.
        m_overlayPanel.UpdateHomePlayers(MatchController.Instance.Team.Players.Values.OrderBy(x => x.PitchPosition).ToList());
    }

    public void OpenTeamPanel()
    {
        m_teamPanel.SetActive(true);
    }

    private void Update()
    {
        // The two arrows overlap in the middle of the scroll range. At 0.5 both show, at 0.02 only
        // red shows, and at 0.97 only blue shows.
        m_blueArrow.SetActive((m_scrollRect.verticalNormalizedPosition >= 0.05f));
        m_redArrow.SetActive((m_scrollRect.verticalNormalizedPosition <= 0.95f));
    }

    public void ScrollDown()
    {
        // Setting 1 moves to the top end of the ScrollRect's range, which hides the red arrow
        // since 1 is above 0.95.
        m_scrollRect.verticalNormalizedPosition = 1;
    }

    public void ScrollUp()
    {
        // Setting 0 jumps to the bottom end, which hides the blue arrow since 0 is below 0.05.
        m_scrollRect.verticalNormalizedPosition = 0;
    }
}
