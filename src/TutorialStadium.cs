/*
 * Main-menu step that leads the player through a stadium upgrade from level 1. Begin starts at the
 * matching stage: an upgrade in progress opens the stadium panel and waits, a level above 1 jumps
 * to the closing dialog, and otherwise the player is sent to tap the stadium on the island.
 * Opening the panel points at the upgrade button and its confirm popup, then at the button again
 * to finish. OnStadiumUpgraded shows the last dialog, whose click closes the panel and completes.
 */
using GameAnalyticsSDK.Events;
using SmartLocalization;
using UnityEngine;

public class TutorialStadium : TutorialStep
{
    private bool m_showStadiumArrow;

    public TutorialStadium() : base(TutorialStepId.StadiumUpgrade, "MainMenu", TutorialStepId.LeagueGame1, TutorialStepId.PlayerPackPurchase) { }

    public override void Begin()
    {
        base.Begin();
        MainMenu.Instance.EnableInput = false;
        // Removing before adding keeps a single subscription if Begin runs more than once.
        MainMenu.Instance.HomePanel.OnStadiumOpened -= OnStadiumOpened;
        MainMenu.Instance.HomePanel.OnStadiumOpened += OnStadiumOpened;
        if(User.Instance.Stadium.IsUpgrading)
        {
            MainMenu.Instance.HomePanel.StadiumPanel.OnStadiumUpgraded += OnStadiumUpgraded;
            MainMenu.Instance.HomePanel.OpenStadiumPanel();
        }
        else if(User.Instance.Stadium.Level > 1)
        {
            OnStadiumUpgraded();
        }
        else { 
            MainMenu.Instance.HomePanel.StadiumPanel.OnStadiumUpgraded += OnStadiumUpgraded;
            TutorialManager.Instance.ShowDialog(LanguageManager.Instance.GetTextValue("ID_TUTO_STADIUM_1"), null, TutorialDialog.DialogPos.Top);
            // Set only here. Update then moves the arrow to the stadium's current screen position
            // every frame until the stadium opens.
            m_showStadiumArrow = true;
            MainMenu.Instance.HomePanel.IslandController.EnableOnlyStadium = true;
            MainMenu.Instance.InputTarget = MainMenu.Instance.HomePanel.IslandClickableArea;
            TutorialManager.Instance.Dialog.ShowArrow((Vector2)MainMenu.Instance.HomePanel.ConvertWorldStadiumToScreen(), Quaternion.Euler(0, 0, 180));
        }
    }

    public override bool IsComplete()
    {
        // A level above 1 counts as done, as in Begin's shortcut.
        return User.Instance.Stadium.Level > 1;
    }

    public override void Update()
    {
        base.Update();
        if (m_showStadiumArrow)
        {
         TutorialManager.Instance.Dialog.ShowArrow((Vector2)MainMenu.Instance.HomePanel.ConvertWorldStadiumToScreen(), Quaternion.Euler(0, 0, 180));
        }
    }

    private void OnStadiumOpened()
    {
        TutorialManager.Instance.CloseDialog();
        m_showStadiumArrow = false;
        // An upgrade with time left gets the finish-now prompt, and a level-1 stadium not
        // upgrading gets the upgrade button. Any other case, such as an upgrade with no time left
        // or a higher level, goes straight to the end.
        if (User.Instance.Stadium.IsUpgrading && User.Instance.Stadium.UpgradeTimeLeft > 0)
        {
            ShowFinishNow();
        }
        else if (!User.Instance.Stadium.IsUpgrading && User.Instance.Stadium.Level == 1)
        {
            TutorialManager.Instance.Dialog.ShowArrow(MainMenu.Instance.HomePanel.StadiumPanel.UpgradeButton.transform, Quaternion.Euler(0, 0, 180));
            MainMenu.Instance.InputTarget = MainMenu.Instance.HomePanel.StadiumPanel.UpgradeButton.GetComponent<RectTransform>();
            MainMenu.Instance.HomePanel.StadiumPanel.OnStadiumUpgradePopupShow += OnStadiumUpgradePopupShow;
            MainMenu.Instance.HomePanel.StadiumPanel.OnStadiumBeginUpgrade += OnStadiumBeginUpgrade;
        }
        else
        {
            OnStadiumUpgraded();
        }
    }

    private void OnStadiumUpgradePopupShow()
    {
        TutorialManager.Instance.Dialog.HideDialog();
        MainMenu.Instance.InputTarget = MainMenu.Instance.HomePanel.StadiumPanel.BuildingUpgradePopup.ConfirmButton.GetComponent<RectTransform>();
        TutorialManager.Instance.Dialog.ShowArrow(MainMenu.Instance.HomePanel.StadiumPanel.BuildingUpgradePopup.ConfirmButton.transform, Quaternion.Euler(0, 0, 180));
        MainMenu.Instance.HomePanel.StadiumPanel.OnStadiumUpgradePopupShow -= OnStadiumUpgradePopupShow;
        GA_Design.NewEvent("Tutorial:29_ClickStadiumUpgrade");
    }

    private void OnStadiumBeginUpgrade()
    {
        MainMenu.Instance.HomePanel.StadiumPanel.OnStadiumBeginUpgrade -= OnStadiumBeginUpgrade;
        ShowFinishNow();
    }

    private void ShowFinishNow()
    {
        TutorialManager.Instance.Dialog.ShowArrow(MainMenu.Instance.HomePanel.StadiumPanel.UpgradeButton.transform, Quaternion.Euler(0, 0, 180));
        MainMenu.Instance.InputTarget = MainMenu.Instance.HomePanel.StadiumPanel.UpgradeButton.GetComponent<RectTransform>();
        TutorialManager.Instance.ShowDialog(LanguageManager.Instance.GetTextValue("ID_TUTO_STADIUM_2"), null, TutorialDialog.DialogPos.Center);
        GameAnalyticsSDK.Events.GA_Design.NewEvent("Tutorial:30_StadiumUpgradeConfirm");
    }

    private void OnStadiumUpgraded()
    {
        GameAnalyticsSDK.Events.GA_Design.NewEvent("Tutorial:31_StadiumUpgradeHurry");
        TutorialManager.Instance.Dialog.HideArrow();
        // Removing a handler that was never added does nothing, as in Begin's Level > 1 path.
        MainMenu.Instance.HomePanel.StadiumPanel.OnStadiumUpgraded -= OnStadiumUpgraded;
        MainMenu.Instance.HomePanel.OnStadiumOpened -= OnStadiumOpened;
        TutorialManager.Instance.ShowDialog(LanguageManager.Instance.GetTextValue("ID_TUTO_STADIUM_3"), () => {
            GameAnalyticsSDK.Events.GA_Design.NewEvent("Tutorial:32_LeaveStadium");
            // The click clears the input target, closes the stadium panel and completes the step,
            // moving on to PlayerPackPurchase.
            MainMenu.Instance.InputTarget = null;
            MainMenu.Instance.HomePanel.CloseStadiumPanel();
            TutorialManager.Instance.CloseDialog();
            TutorialManager.Instance.CompleteCurrentStep();
        }, TutorialDialog.DialogPos.Center);
    }
}
