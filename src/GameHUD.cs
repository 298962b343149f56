/*
 * Drives the in-match HUD. At Start it fills the player and AI card slots from MatchController and
 * subscribes to the simulation's card-played and goal events and to the drop handler. It then
 * redraws the clock digits every frame. A user's drop goes through OnCardDropped to PlayCard,
 * which hides the card and flies an effect to a drop anchor before handing the card to
 * Simulation.PlayCard. OnCardPlayed re-shows the matching element when the simulation reports a
 * card. ShowHalfTimePopup wires the popup's buttons and the team panel to a single continue
 * callback.
 */
using System;
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class GameHUD : UIManager 
{
    [SerializeField] 
    private List<CardElement> m_cards;
    [SerializeField]
    private List<CardElement> m_aiCards;
    [SerializeField]
    private Transform m_aiCardsContainer;
    [SerializeField] 
    private CardDropHandler m_cardDropHandler;
    [SerializeField] 
    private Color m_digitColor;
    [SerializeField] 
    private Text m_homeDigit;
    [SerializeField] 
    private Text m_homeDigit2;
    [SerializeField] 
    private Text m_awayDigit;
    [SerializeField] 
    private Text m_awayDigit2;
    [SerializeField] 
    private Text m_secondDigit;
    [SerializeField]
    private Text m_secondDigit2;
    [SerializeField] 
    private Text m_minuteDigit;
    [SerializeField]
    private Text m_minuteDigit2;
    [SerializeField]
    private Text m_minuteDigit3;
    [SerializeField] 
    private Text m_teamName;
    [SerializeField] 
    private Text m_opponentName;

    [SerializeField] private HalftimePopup m_halfTimePopup;
    [SerializeField] private SimTeamPanel m_teamPanel;

    [SerializeField] private Transform m_aiCardDropAnchor;
    [SerializeField] private Transform m_userCardDropAnchor;

    [SerializeField] 
    private GameObject m_tacticalCardFX;

    public Action<TacticalCard> OnCardDroppedCallBack;

    /// <summary>
    /// The cast uses as, so this yields null when the current UIManager instance is some other
    /// subclass.
    /// </summary>
    public static GameHUD Instance
    {
        get
        {
            return UIManager.Instance as GameHUD;
        }
    }

    public List<CardElement> AICards
    {
        get
        {
            return m_aiCards;
        }
    }

    public List<CardElement> PlayerCards
    {
        get
        {
            return m_cards;
        }
    }

    public Vector2 UserCardDropPosition
    {
        get
        {
            return m_userCardDropAnchor.position;
        }
    }

    private void Start()
    {
        Simulation.Instance.OnCardPlayed += OnCardPlayed;

        // Slot i is filled from user card i; a null card leaves that slot's element uninitialised
        // rather than hiding it.
        for (int i = 0; i < m_cards.Count; ++i)
        {
            var tc = MatchController.Instance.GetUserCard(i);
            if (tc != null)
            {
                m_cards[i].Init(tc);
                // In the tutorial's first game the cards are shown but set non-interactable.
                if(TutorialManager.Instance.FirstGame)
                {
                    m_cards[i].Interactable = false;
                }
            }
        }

        for (int i = 0; i < m_aiCards.Count; ++i)
        {
            var tc = MatchController.Instance.GetAICard(i);
            if (tc != null)
            {
                m_aiCards[i].Init(tc);
            }
        }

        m_cardDropHandler.OnCardDropped += OnCardDropped;
        m_teamName.text = Simulation.Instance.HomeTeam.Name;
        m_opponentName.text = Simulation.Instance.AwayTeam.Name;
        Simulation.Instance.OnGoalScoredCallback += OnGoalScored;
    }

    /// <summary>
    /// Each call replaces the three callbacks rather than adding to them, since they are assigned
    /// with =.
    /// </summary>
    public void ShowHalfTimePopup(Action onContinueCallback)
    {
        m_halfTimePopup.Show(Simulation.Instance.HomeTeam.Score, Simulation.Instance.AwayTeam.Score);
        m_halfTimePopup.OnOk = () =>
        {
            GameAnalyticsSDK.Events.GA_Design.NewEvent("Game_Played:Half_Time:Continue");
            m_halfTimePopup.Hide();
            onContinueCallback();
        };

        // Team management opens over the popup without hiding it; the team panel's own continue
        // later closes both and continues.
        m_halfTimePopup.OnCancel = () =>
        {
            GameAnalyticsSDK.Events.GA_Design.NewEvent("Game_Played:Half_Time:Team_Management");
            m_teamPanel.gameObject.SetActive(true);
        };

        m_teamPanel.OnContinueCallback = () =>
        {
            m_teamPanel.gameObject.SetActive(false);
            m_halfTimePopup.Hide();
            onContinueCallback();
        };
    }

    /// <summary>
    /// A teamId of 0 selects the user's card list and any other value the AI's; the card is looked
    /// up by reference in that list.
    /// </summary>
    public void PlayCard(int teamId, TacticalCard tc)
    {
        // While paused the play is dropped entirely, so no effect is spawned and the simulation
        // never receives the card.
        if(Simulation.Instance.IsPaused)
        {
            return;
        }

        CardElement ce = teamId == 0 ? m_cards.Find(x => x.TacticalCard == tc) : m_aiCards.Find(x => x.TacticalCard == tc);
        ce.gameObject.SetActive(false);

        // The effect is parented under the drop handler and placed at the card's world position.
        // Its scale is then reset to one so the parent's scale doesn't resize it.
        GameObject fx = Instantiate(m_tacticalCardFX);
        fx.transform.SetParent(m_cardDropHandler.transform);
        fx.transform.position = ce.transform.position;
        fx.transform.localScale = Vector3.one;
        fx.transform.GetChild(0).GetComponent<Image>().sprite = tc.Icon;
        // The effect travels for 0.5 s to the user or AI drop anchor; the card reaches the
        // simulation only when this tween completes.
        var tw = fx.transform.DOMove(teamId == 0 ? m_userCardDropAnchor.transform.position : m_aiCardDropAnchor.transform.position, 0.5f);

        tw.OnComplete(() =>
        {
            // The simulation call is skipped if no Simulation instance exists when the tween ends;
            // the effect is destroyed either way.
            if (Simulation.Instance != null)
            {
                Simulation.Instance.PlayCard(teamId, ce.TacticalCard);
            }
            Destroy(fx);
        });
    }

    /// <summary>
    /// Drops are always played for team 0. OnCardDroppedCallBack fires even when PlayCard returned
    /// early because the game is paused.
    /// </summary>
    private void OnCardDropped(BaseCardElement ce)
    {
        if (ce == null) return;

        PlayCard(0, ce.TacticalCard);

        if(OnCardDroppedCallBack != null)
        {
            OnCardDroppedCallBack(ce.TacticalCard);
        }
    }

    /// <summary>
    /// Minutes are split into three digit fields. For 95: 95/100 = 0, 95/10 = 9 and 95%10 = 5,
    /// giving 0 9 5. For 123 the hundreds digit is 1, 123-100 = 23 gives 2, and the ones digit is
    /// 3.
    /// </summary>
    private void Update()
    {
        int digit = (int)Simulation.Instance.GameMinutes;
        int nextDigit = digit / 100;
        int nextDigit2 = digit;
        if (nextDigit2 >= 100)
        {
            nextDigit2 -= 100;
        }
        nextDigit2 = nextDigit2 / 10;

        int nextDigit3 = digit % 10;
        // The hundreds digit turns white once it is non-zero; nothing here sets it back.
        if (nextDigit > 0)
        {
            m_minuteDigit.color = Color.white;
        }
        m_minuteDigit.text = nextDigit.ToString();
        m_minuteDigit2.text = nextDigit2.ToString();
        m_minuteDigit3.text = nextDigit3.ToString();

        // Seconds use two digits, so 47 becomes 4 and 7.
        nextDigit = (int)Simulation.Instance.GameSeconds / 10;
        nextDigit2 = (int)Simulation.Instance.GameSeconds % 10;

        m_secondDigit.text = nextDigit.ToString();
        m_secondDigit2.text = nextDigit2.ToString();

        // Each card is told every frame whether the simulation is paused.
        for(int i=0; i < m_cards.Count; ++i)
        {
            m_cards[i].OnUpdate(Simulation.Instance.IsPaused);
        }
    }

    /// <summary>
    /// Both scores are redrawn as two digits on every goal. A zero digit is grey and a non-zero one
    /// uses m_digitColor, so 7 shows a grey 0 and a coloured 7, and 10 shows a coloured 1 and a
    /// grey 0.
    /// </summary>
    private void OnGoalScored()
    {
        int digit = Simulation.Instance.HomeTeam.Score / 10;
        int digit2 = Simulation.Instance.HomeTeam.Score % 10;
        m_homeDigit.text = digit.ToString();
        m_homeDigit2.text = digit2.ToString();
        m_homeDigit.color = digit > 0 ? m_digitColor : Color.gray;
        m_homeDigit2.color = digit2 > 0 ? m_digitColor : Color.gray;
        digit = Simulation.Instance.AwayTeam.Score / 10;
        digit2 = Simulation.Instance.AwayTeam.Score % 10;
        m_awayDigit.text = digit.ToString();
        m_awayDigit2.text = digit2.ToString();
        m_awayDigit.color = digit > 0 ? m_digitColor : Color.gray;
        m_awayDigit2.color = digit2 > 0 ? m_digitColor : Color.gray;
    }

    /// <summary>
    /// User cards are checked first and are reset in place at local zero. An AI card is instead
    /// reparented into m_aiCardsContainer with worldPositionStays false, so its local transform
    /// values are kept.
    /// </summary>
    private void OnCardPlayed(TacticalCard tc)
    {
        CardElement ce = m_cards.Find(x => x.TacticalCard == tc);
        if (ce != null)
        {
            ce.gameObject.SetActive(true);
            ce.ResetDrag();
            ce.transform.localPosition = Vector3.zero;
            ce.PlayCard();
        }
        else
        {
            ce = m_aiCards.Find(x => x.TacticalCard == tc);
            ce.gameObject.SetActive(true);
            ce.ResetDrag();
            ce.transform.SetParent(m_aiCardsContainer, false);
            ce.PlayCard();
        }
    }
}
