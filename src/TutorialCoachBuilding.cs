/*
 * Walks the player through opening the coach building, building or finishing its upgrade, hiring a
 * coach and learning a coin-priced skill. Begin turns main-menu input off and subscribes to the
 * home panel's coach-opened event. Each handler then unsubscribes itself, moves the guide arrow
 * and MainMenu.InputTarget to the next control, and subscribes the next handler, so control passes
 * event by event from OnCoachOpened through the upgrade, BeginHireCoach, OnCoachPanelToggled,
 * OnCoachElementExpand and OnSkillLearned. At several points the current building, coach or skill
 * state is checked, and stages already done are skipped by calling the later handler directly. The
 * step ends when the final dialog's callback calls CompleteCurrentStep.
 */
using UnityEngine;

public class TutorialCoachBuilding : TutorialStep
{
    /// <summary>
    /// Set while the arrow must point at the coach building on the island; Update re-places the
    /// arrow each frame because the target is a world position converted to screen space, not a
    /// Transform the dialog could follow itself.
    /// </summary>
    bool m_showCoachArrow;
    public TutorialCoachBuilding() : base(TutorialStepId.CoachUpgrade, "MainMenu", TutorialStepId.LeagueGame2, TutorialStepId.Freebag)
    {

    }
    public override void Begin()
    {
        base.Begin();

        // Main-menu input stays disabled for the whole step; nothing in this class turns it back
        // on.
        MainMenu.Instance.EnableInput = false;

        // Subscribed before the panel is opened below, so that opening it, whether by this code or
        // by the player's tap, can reach OnCoachOpened.
        MainMenu.Instance.HomePanel.OnCoachOpened += OnCoachOpened;

        // A built or upgrading building skips the island prompt and opens the panel directly; only
        // an unbuilt, idle building gets the tap-the-coach guidance.
        if (User.Instance.CoachBuilding.IsBuilt)
        {
            MainMenu.Instance.HomePanel.OpenCoachBuildingPanel();
        }
        else
        {
            if (User.Instance.CoachBuilding.IsUpgrading)
            {
                MainMenu.Instance.HomePanel.OpenCoachBuildingPanel();
            }
            else
            {
                GameAnalyticsSDK.Events.GA_Design.NewEvent("Tutorial:45_CoachBuildingClick");

                TutorialManager.Instance.ShowDialog(SmartLocalization.LanguageManager.Instance.GetTextValue("ID_TUTO_COACH_1"), null, TutorialDialog.DialogPos.Top);

                m_showCoachArrow = true;

                // Limits island taps to the coach building while the prompt is shown;
                // OnCoachOpened clears it again.
                MainMenu.Instance.HomePanel.IslandController.EnableOnlyCoach = true;

                MainMenu.Instance.InputTarget = MainMenu.Instance.HomePanel.IslandClickableArea;
                // A rotation of 180 degrees around Z is used for this arrow and the upgrade-button
                // arrows; the later arrows at the coach tab and list items use no rotation.
                TutorialManager.Instance.Dialog.ShowArrow(MainMenu.Instance.HomePanel.ConvertWorldCoachToScreen(), Quaternion.Euler(0, 0, 180));
            }
            // Subscribed in both not-built branches so that a finished upgrade moves the flow on
            // to hiring; when the building is already built, OnCoachOpened goes straight to
            // BeginHireCoach instead.
            MainMenu.Instance.HomePanel.CoachBuildingPanel.OnCoachBuildingUpgraded += OnCoachBuildingUpgraded;
        }
    }
    public override bool IsComplete()
    {
        // Both conditions must hold: having coaches does not complete the step until the coach
        // with ID coach_mid has at least one learned skill.
        return User.Instance.CoachBuilding.NumCoaches > 0 && User.Instance.Coaches.Find(x => x.ID == "coach_mid").SkillsLearned.Count > 0;
    }
    public override void Update()
    {
        base.Update();
        // The coach's screen position is recomputed every frame while the flag is set, so the
        // arrow stays on the building if the island view moves.
        if(m_showCoachArrow)
        {
            TutorialManager.Instance.Dialog.ShowArrow(MainMenu.Instance.HomePanel.ConvertWorldCoachToScreen(), Quaternion.Euler(0, 0, 180));
        }
    }
    void OnCoachOpened()
    {
        // Unsubscribed first so that opening the panel a second time does not restart the flow.
        MainMenu.Instance.HomePanel.OnCoachOpened -= OnCoachOpened;

        TutorialManager.Instance.CloseDialog();

        m_showCoachArrow = false;
        MainMenu.Instance.HomePanel.IslandController.EnableOnlyCoach = false;

        // Four outcomes are possible. A built building goes to hiring, and an upgrade with time
        // left asks the player to finish it now. A building neither built nor upgrading asks the
        // player to start the upgrade. An upgrade with UpgradeTimeLeft of 0 or less is treated as
        // finished and jumps to OnCoachBuildingUpgraded.
        if (User.Instance.CoachBuilding.IsBuilt)
        {
            BeginHireCoach();
        }
        else if (User.Instance.CoachBuilding.IsUpgrading && User.Instance.CoachBuilding.UpgradeTimeLeft > 0)
        {
            ShowFinishNow();
        }
        else if (!User.Instance.CoachBuilding.IsUpgrading && !User.Instance.CoachBuilding.IsBuilt)
        {
            GameAnalyticsSDK.Events.GA_Design.NewEvent("Tutorial:46_CoachBuildingUpgradeClick");

            TutorialManager.Instance.Dialog.ShowArrow(MainMenu.Instance.HomePanel.CoachBuildingPanel.UpgradeButton.transform, Quaternion.Euler(0, 0, 180));
            TutorialManager.Instance.ShowDialog(SmartLocalization.LanguageManager.Instance.GetTextValue("ID_TUTO_COACH_2"), null, TutorialDialog.DialogPos.Center);
            MainMenu.Instance.InputTarget = MainMenu.Instance.HomePanel.CoachBuildingPanel.UpgradeButton.GetComponent<RectTransform>();

            // Two events chain the upgrade: showing the confirmation popup moves the arrow to its
            // confirm button, and starting the upgrade moves it back to the upgrade button.
            MainMenu.Instance.HomePanel.CoachBuildingPanel.OnCoachBuildingUpgradePopupShow += OnCoachBuildingUpgradePopupShow;
            MainMenu.Instance.HomePanel.CoachBuildingPanel.OnCoachBuildingBeginUpgrade += OnCoachBuildingBeginUpgrade;
        }
        else
        {
            OnCoachBuildingUpgraded();
        }
    }
    void OnCoachBuildingUpgradePopupShow()
    {
        GameAnalyticsSDK.Events.GA_Design.NewEvent("Tutorial:47_CoachBuildingUpgradeConfirm");
        TutorialManager.Instance.Dialog.HideDialog();
        MainMenu.Instance.InputTarget = MainMenu.Instance.HomePanel.CoachBuildingPanel.BuildingUpgradePopup.ConfirmButton.GetComponent<RectTransform>();
        TutorialManager.Instance.Dialog.ShowArrow(MainMenu.Instance.HomePanel.CoachBuildingPanel.BuildingUpgradePopup.ConfirmButton.transform, Quaternion.Euler(0, 0, 180));
        MainMenu.Instance.HomePanel.CoachBuildingPanel.OnCoachBuildingUpgradePopupShow -= OnCoachBuildingUpgradePopupShow;
    }
    void OnCoachBuildingBeginUpgrade()
    {
        GameAnalyticsSDK.Events.GA_Design.NewEvent("Tutorial:48_CoachBuildingUpgradeHurry");
        MainMenu.Instance.HomePanel.CoachBuildingPanel.OnCoachBuildingBeginUpgrade -= OnCoachBuildingBeginUpgrade;
        ShowFinishNow();
    }
    void ShowFinishNow()
    {
        // UpgradeButton is the target again while the upgrade runs; completion is picked up by the
        // OnCoachBuildingUpgraded subscription made in Begin.
        TutorialManager.Instance.Dialog.ShowArrow(MainMenu.Instance.HomePanel.CoachBuildingPanel.UpgradeButton.transform, Quaternion.Euler(0, 0, 180));
        MainMenu.Instance.InputTarget = MainMenu.Instance.HomePanel.CoachBuildingPanel.UpgradeButton.GetComponent<RectTransform>();
        TutorialManager.Instance.ShowDialog(SmartLocalization.LanguageManager.Instance.GetTextValue("ID_TUTO_COACH_3"), null, TutorialDialog.DialogPos.Center);
    }
    void OnCoachBuildingUpgraded()
    {
        GameAnalyticsSDK.Events.GA_Design.NewEvent("Tutorial:49_ClickCoachTab");

        // Removed here so it covers both the event path and the direct call from OnCoachOpened.
        MainMenu.Instance.HomePanel.CoachBuildingPanel.OnCoachBuildingUpgraded -= OnCoachBuildingUpgraded;

        TutorialManager.Instance.CloseDialog();

        BeginHireCoach();
    }
    void BeginHireCoach()
    {
        // Clears the input restriction first; if a coach already exists it stays cleared,
        // otherwise it is narrowed to the coach tab below.
        MainMenu.Instance.InputTarget = null;
        MainMenu.Instance.HomePanel.CoachBuildingPanel.OnCoachPanelToggled += OnCoachPanelToggled;

        if (User.Instance.CoachBuilding.NumCoaches == 0)
        {
            TutorialManager.Instance.ShowDialog(SmartLocalization.LanguageManager.Instance.GetTextValue("ID_TUTO_COACH_4"), null, TutorialDialog.DialogPos.Bottom);
            TutorialManager.Instance.Dialog.ShowArrow(MainMenu.Instance.HomePanel.CoachBuildingPanel.CoachToggle.transform, Quaternion.identity);
            MainMenu.Instance.InputTarget = MainMenu.Instance.HomePanel.CoachBuildingPanel.CoachToggle.GetComponent<RectTransform>();
        }
        else
        {
            // With a coach already hired, the coach tab is switched on directly instead of asking
            // the player to tap it.
            MainMenu.Instance.HomePanel.CoachBuildingPanel.CoachToggle.isOn = true;
        }
    }
    void OnCoachPanelToggled()
    {
        GameAnalyticsSDK.Events.GA_Design.NewEvent("Tutorial:50_HireCoach");

        MainMenu.Instance.HomePanel.CoachBuildingPanel.OnCoachPanelToggled -= OnCoachPanelToggled;

        // Only the list element whose coach ID is coach_mid is used, the same coach IsComplete
        // checks.
        CoachElement ce = MainMenu.Instance.HomePanel.CoachBuildingPanel.CoachElements.Find(x => x.Coach.ID == "coach_mid");
        ce.OnExpand += OnCoachElementExpand;

        // With no coach yet, the player is pointed at that element. Otherwise the element is
        // expanded, and the handler is called directly if it is already open, because setting a
        // Unity Toggle's isOn to its current value raises no change.
        if (User.Instance.CoachBuilding.NumCoaches == 0)
        {
            TutorialManager.Instance.CloseDialog();

            MainMenu.Instance.InputTarget = ce.GetComponent<RectTransform>();
            TutorialManager.Instance.Dialog.ShowArrow(ce.transform, Quaternion.identity);
        }
        else
        {
            if (ce.ToggleExpand.isOn)
            {
                OnCoachElementExpand(ce);
            }
            else
            {
                ce.ToggleExpand.isOn = true;
            }
        }
    }
    void OnCoachElementExpand(CoachElement ce)
    {
        GameAnalyticsSDK.Events.GA_Design.NewEvent("Tutorial:51_LearnSkill");

        ce.OnExpand -= OnCoachElementExpand;

        // Picks the first skill paid in coins; if it is already learned, the flow skips straight
        // to the final dialog.
        SkillElement se = ce.Skills.Find(x => x.Skill.Currency == Currency.coins);
        if (se.Skill.IsLearned)
        {
            OnSkillLearned(se);
        }
        else
        {
            TutorialManager.Instance.Dialog.ShowArrow(se.BuyButton.transform, Quaternion.identity);
            MainMenu.Instance.InputTarget = se.GetComponent<RectTransform>();

            se.OnSkillLearned += OnSkillLearned;
        }
    }
    void OnSkillLearned(SkillElement se)
    {
        GameAnalyticsSDK.Events.GA_Design.NewEvent("Tutorial:52_HurrySkill");

        TutorialManager.Instance.Dialog.HideArrow();
        se.OnSkillLearned -= OnSkillLearned;
        // TutorialDialog invokes this callback on the next left mouse press anywhere; it closes
        // the dialog and the coach panel, then completes the step.
        TutorialManager.Instance.ShowDialog(SmartLocalization.LanguageManager.Instance.GetTextValue("ID_TUTO_COACH_5"), () =>
        {
            GameAnalyticsSDK.Events.GA_Design.NewEvent("Tutorial:53_BackHome");

            TutorialManager.Instance.CloseDialog();

            MainMenu.Instance.HomePanel.CloseCoachBuildingPanel();
            TutorialManager.Instance.CompleteCurrentStep();

        }, TutorialDialog.DialogPos.Center);
        MainMenu.Instance.InputTarget = null;
    }
}
