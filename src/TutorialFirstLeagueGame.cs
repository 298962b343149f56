/*
 * Guides the first league match. On the home screen it leads the player to the league panel's play
 * button. In the Prematch scene it leads through choosing the super_star1 card, dragging further
 * cards into slots, confirming and kicking off. On the Results scene it leads to the continue
 * button. Begin and OnSceneEnter start these parts; each UI handler unsubscribes itself and
 * subscribes the next, moving the dialog arrow and UIManager.InputTarget to the control the player
 * must use. The step is completed when continue is pressed after the match.
 */
using UnityEngine;
using UnityEngine.UI;

public class TutorialFirstLeagueGame : TutorialStep
{
    /// <summary>
    /// Card element the arrow follows in Update; set when the selection popup opens and cleared
    /// once the card is clicked.
    /// </summary>
    CardElement m_ce;
    public TutorialFirstLeagueGame() : base(TutorialStepId.LeagueGame1, "MainMenu", TutorialStepId.TeamScreen, TutorialStepId.StadiumUpgrade)
    {

    }

    public override void OnSceneEnter(string scene)
    {
        base.OnSceneEnter(scene);
        if (scene == "Prematch")
        {
            HasStarted = true;
            BeginPrematch();
        }
        else if(scene == "Simulation")
        {
            // The overlay is hidden while the match is simulated.
            TutorialManager.Instance.Dialog.Hide();
        }
        else if (scene == "Results")
        {
            GameAnalyticsSDK.Events.GA_Design.NewEvent("Tutorial:27_PostmatchContinue");

            Playground.App.Manager.LocalPlayer.ScriptMessage<string>("updateTutorial", ID.ToString());
            // Results guidance waits for the continue button to be enabled, because the handler
            // receives that button to point at.
            ResultsPanel.Instance.OnContinueButtonEnable += OnContinueButtonEnable;
        }
    }
    public override bool IsComplete()
    {
        // Complete once the player has left the amateur league or has played at least one game;
        // amateur with 0 games played is incomplete.
        return User.Instance.League.ID != "amateur" || User.Instance.League.PlayedGames > 0;
    }
    void OnContinueButtonEnable(Button continueButton)
    {
        TutorialManager.Instance.Dialog.ShowDialog(SmartLocalization.LanguageManager.Instance.GetTextValue("ID_TUTO_FIRSTLEAGUE_END"), null, TutorialDialog.DialogPos.Center);
        TutorialManager.Instance.Dialog.ShowArrow(continueButton.transform, Quaternion.Euler(0, 0, 180));
        ResultsPanel.Instance.OnContinueClicked += () =>
        {
            TutorialManager.Instance.Dialog.Hide();
            TutorialManager.Instance.CompleteCurrentStep();

            GameAnalyticsSDK.Events.GA_Design.NewEvent("Tutorial:28_ClickStadium");
        };
    }
    public override void Begin()
    {
        base.Begin();
        TutorialManager.Instance.Dialog.ShowDialog(SmartLocalization.LanguageManager.Instance.GetTextValue("ID_TUTO_FIRSTLEAGUE_INTRO"), null, TutorialDialog.DialogPos.Center);
        TutorialManager.Instance.Dialog.ShowArrow(MainMenu.Instance.HomePanel.LeagueButton.transform, Quaternion.Euler(0, 0, 180));
        UIManager.Instance.InputTarget = MainMenu.Instance.HomePanel.LeagueButton.GetComponent<RectTransform>();

        MainMenu.Instance.HomePanel.OnLeaguePanelOpen += OnLeaguePanelOpen;

        GameAnalyticsSDK.Events.GA_Design.NewEvent("Tutorial:15_ClickLeague");
    }
    void OnLeaguePanelOpen()
    {
        MainMenu.Instance.HomePanel.OnLeaguePanelOpen -= OnLeaguePanelOpen;
        
        TutorialManager.Instance.Dialog.ShowDialog(SmartLocalization.LanguageManager.Instance.GetTextValue("ID_TUTO_FIRSTLEAGUE_LEAGUE"), null, TutorialDialog.DialogPos.Center);
        TutorialManager.Instance.Dialog.ShowArrow(MainMenu.Instance.HomePanel.LeaguePanel.PlayButton.transform, Quaternion.Euler(0, 0, 180));
        UIManager.Instance.InputTarget = MainMenu.Instance.HomePanel.LeaguePanel.PlayButton.GetComponent<RectTransform>();

        GameAnalyticsSDK.Events.GA_Design.NewEvent("Tutorial:16_ClickPlay");
    }

    void BeginPrematch()
    {
        TutorialManager.Instance.Dialog.ShowDialog(SmartLocalization.LanguageManager.Instance.GetTextValue("ID_TUTO_FIRSTLEAGUE_PREMATCH"), null, TutorialDialog.DialogPos.Top);
        TutorialManager.Instance.Dialog.ShowArrow(PrematchMenu.Instance.CardSelector.transform, Quaternion.Euler(0, 0, 180));
        UIManager.Instance.InputTarget = PrematchMenu.Instance.CardSelector.GetComponent<RectTransform>();

        PrematchMenu.Instance.CardSelectionPopup.OnCardSelectionPopupOpen += OnCardSelectionPopupOpen;

        GameAnalyticsSDK.Events.GA_Design.NewEvent("Tutorial:17_ClickTCSlot");
    }

    void OnCardSelectionPopupOpen()
    {
        // Starts at index 1, so the first selection slot stays usable and all later ones are
        // locked; StartDragCard unlocks them one at a time.
        for (int i = 1; i < PrematchMenu.Instance.CardSelectionPopup.SelectedCards.Count; i++)
        {
            PrematchMenu.Instance.CardSelectionPopup.SelectedCards[i].Interactable = false;
        }

        PrematchMenu.Instance.CardSelectionPopup.OnCardSelectionPopupOpen -= OnCardSelectionPopupOpen;

        TutorialManager.Instance.Dialog.ShowDialog(SmartLocalization.LanguageManager.Instance.GetTextValue("ID_TUTO_FIRSTLEAGUE_SSCARD"), null, TutorialDialog.DialogPos.Top);

        m_ce = PrematchMenu.Instance.CardSelectionPopup.Cards.Find(x => x.TacticalCard.ID == "super_star1");
        m_ce.enabled = false;

        UIManager.Instance.InputTarget = m_ce.GetComponent<RectTransform>();
        TutorialManager.Instance.Dialog.ShowArrow(m_ce.transform, Quaternion.Euler(0, 0, 180));
        m_ce.onClicked += OnCardClicked;


        // Showing the card's info panel moves the arrow to that panel's button.
        PrematchMenu.Instance.CardSelectionPopup.CardInfoPanel.OnShow += OnShowCardInfoPanel;

        GameAnalyticsSDK.Events.GA_Design.NewEvent("Tutorial:18_ClickSuperstarCard");
    }

    void OnCardClicked(BaseCardElement bce)
    {
        TutorialManager.Instance.Dialog.Hide();
        bce.onClicked -= OnCardClicked;
        m_ce = null;

        GameAnalyticsSDK.Events.GA_Design.NewEvent("Tutorial:19_ClickSuperstarUse");
    }

    void OnShowCardInfoPanel()
    {
        PrematchMenu.Instance.CardSelectionPopup.CardInfoPanel.OnShow -= OnShowCardInfoPanel;
        UIManager.Instance.InputTarget = PrematchMenu.Instance.CardSelectionPopup.CardInfoPanel.Button.GetComponent<RectTransform>();
        TutorialManager.Instance.Dialog.ShowArrow(PrematchMenu.Instance.CardSelectionPopup.CardInfoPanel.Button.transform, Quaternion.Euler(0, 0, 180));

        // OnCardAdded is subscribed only here, so card counting begins after the info panel has
        // been shown.
        PrematchMenu.Instance.CardSelectionPopup.OnCardAdded += OnCardAdded;
    }

    void OnCardUsed()
    {
        PrematchMenu.Instance.CardSelectionPopup.EnableCardClick = false;
        PrematchMenu.Instance.CardSelectionPopup.CardInfoPanel.OnButtonClickedCallback += OnCardUsed;
        TutorialManager.Instance.Dialog.Hide();
        // The first card element still active in the list is the next card to drag.
        var ce = PrematchMenu.Instance.CardSelectionPopup.Cards.Find(x => x.gameObject.activeSelf);


        StartDragCard(ce);

        GameAnalyticsSDK.Events.GA_Design.NewEvent("Tutorial:20_Tut_DragCard2");
    }

    void OnCardAdded(int numCards)
    {
        
        // numCards is the count after the add. At 1, dragging starts. Counts below 5 keep dragging
        // while an active card remains; otherwise the flow moves to confirm. The event number is
        // 19 + numCards, so 3 cards logs Tutorial:22_Tut_DragCard3.
        if (numCards == 1)
        {
            OnCardUsed();
        }
        else 
        {
            // Stops the previous swipe loop before starting another or moving to confirm.
            TutorialManager.Instance.Dialog.StopSwipeAnim();

            var ce = PrematchMenu.Instance.CardSelectionPopup.Cards.Find(x => x.gameObject.activeSelf);
            if (ce != null && numCards < 5)
            {
                StartDragCard(ce);

                GameAnalyticsSDK.Events.GA_Design.NewEvent(string.Format("Tutorial:{0}_Tut_DragCard{1}", (19 + numCards), numCards));
            }
            else
            {
                TutorialManager.Instance.Dialog.ShowArrow(PrematchMenu.Instance.CardSelectionPopup.ConfirmButton.transform, Quaternion.Euler(0, 0, 180));
                UIManager.Instance.InputTarget = PrematchMenu.Instance.CardSelectionPopup.ConfirmButton.GetComponent<RectTransform>();
                PrematchMenu.Instance.CardSelectionPopup.OnCardsConfirmed += OnCardsConfirmed;

                GameAnalyticsSDK.Events.GA_Design.NewEvent("Tutorial:24_ConfirmCards");
            }
        }
    }

    void OnCardsConfirmed()
    {
        TutorialManager.Instance.Dialog.ShowArrow(PrematchMenu.Instance.KickoffButton.transform, Quaternion.Euler(0, 0, 180));
        UIManager.Instance.InputTarget = PrematchMenu.Instance.KickoffButton.GetComponent<RectTransform>();

        GameAnalyticsSDK.Events.GA_Design.NewEvent("Tutorial:25_KickoffGame2");
    }

    void StartDragCard(CardElement ce)
    {
        // Finds the first interactable slot, locks it and unlocks the next, so the open slot moves
        // forward by one for each card.
        int slot = PrematchMenu.Instance.CardSelectionPopup.SelectedCards.FindIndex(x => x.Interactable);
        PrematchMenu.Instance.CardSelectionPopup.SelectedCards[slot].Interactable = false;
        PrematchMenu.Instance.CardSelectionPopup.SelectedCards[slot + 1].Interactable = true;

        UIManager.Instance.InputTarget = ce.GetComponent<RectTransform>();

        var freeSlot = PrematchMenu.Instance.CardSelectionPopup.GetFirstFreeSlot();


        // The swipe hint runs from the card to the first free slot and loops until StopSwipeAnim
        // is called.
        TutorialManager.Instance.Dialog.ShowSwipeAnim(ce.transform.position, freeSlot.transform.position);
    }
    public override void Update()
    {
        base.Update();
        // Keeps the arrow on the super_star1 card each frame until OnCardClicked clears m_ce.
        if(m_ce != null)
        {
            TutorialManager.Instance.Dialog.ShowArrow(m_ce.transform, Quaternion.Euler(0, 0, 180));
        }
    }
}
