/*
 * Step for the second league match, spanning several scenes. In the main menu it points at the
 * league button and then the play button, and in Prematch at the kickoff button. During the
 * simulation it hides the dialog. In Results it waits for the continue button before completing.
 */
using GameAnalyticsSDK.Events;
using SmartLocalization;
using UnityEngine;
using UnityEngine.UI;

public class TutorialSecondLeagueGame : TutorialStep
{
    private CardElement m_ce;

    public TutorialSecondLeagueGame() : base(TutorialStepId.LeagueGame2, "MainMenu", TutorialStepId.PlayerPackPurchase, TutorialStepId.CoachUpgrade) { }

    public override void OnSceneEnter(string scene)
    {
        base.OnSceneEnter(scene);
        if (scene == "Prematch")
        {
            // Prematch sets HasStarted here because the base method starts the step only in
            // MainMenu; without it TutorialManager.Update would skip this step.
            HasStarted = true;
            BeginPrematch();
        }
        else if (scene == "Simulation")
        {
            TutorialManager.Instance.Dialog.Hide();
        }
        else if (scene == "Results")
        {
            GA_Design.NewEvent("Tutorial:44_PostMatchContinue");
            ResultsPanel.Instance.OnContinueButtonEnable += OnContinueButtonEnable;
        }
    }

    public override bool IsComplete()
    {
        // Done once the league is not amateur or more than one game was played. For example, two
        // amateur games played counts as done.
        return User.Instance.League.ID != "amateur" || User.Instance.League.PlayedGames > 1;
    }

    /// <summary>
    /// Called when the results screen enables its continue button. Clicking continue hides the
    /// dialog and completes the step, moving on to CoachUpgrade.
    /// </summary>
    private void OnContinueButtonEnable(Button continueButton)
    {
        TutorialManager.Instance.Dialog.ShowDialog(LanguageManager.Instance.GetTextValue("ID_TUTO_FIRSTLEAGUE_END"), null, TutorialDialog.DialogPos.Center);
        TutorialManager.Instance.Dialog.ShowArrow(continueButton.transform, Quaternion.Euler(0, 0, 180));
        ResultsPanel.Instance.OnContinueClicked += () => {
            TutorialManager.Instance.Dialog.Hide();
            TutorialManager.Instance.CompleteCurrentStep();
        };
    }

    public override void Begin()
    {
        base.Begin();
        TutorialManager.Instance.Dialog.ShowDialog(LanguageManager.Instance.GetTextValue("ID_TUTO_2NDLEAGUE_1"), null, TutorialDialog.DialogPos.Center);
        TutorialManager.Instance.Dialog.ShowArrow(MainMenu.Instance.HomePanel.LeagueButton.transform, Quaternion.Euler(0, 0, 180));
        UIManager.Instance.InputTarget = MainMenu.Instance.HomePanel.LeagueButton.GetComponent<RectTransform>();
        MainMenu.Instance.HomePanel.OnLeaguePanelOpen += OnLeaguePanelOpen;
    }

    private void OnLeaguePanelOpen()
    {
        GA_Design.NewEvent("Tutorial:41_ClickPlayButton");
        TutorialManager.Instance.Dialog.HideDialog();
        MainMenu.Instance.HomePanel.OnLeaguePanelOpen -= OnLeaguePanelOpen;
        TutorialManager.Instance.Dialog.ShowArrow(MainMenu.Instance.HomePanel.LeaguePanel.PlayButton.transform, Quaternion.Euler(0, 0, 180));
        // Input is limited to the play button; the step goes on in Prematch through OnSceneEnter.
        UIManager.Instance.InputTarget = MainMenu.Instance.HomePanel.LeaguePanel.PlayButton.GetComponent<RectTransform>();
    }

    private void BeginPrematch()
    {
        GA_Design.NewEvent("Tutorial:42_ClickKickOff");
        TutorialManager.Instance.Dialog.HideDialog();
        TutorialManager.Instance.Dialog.ShowArrow(PrematchMenu.Instance.KickoffButton.transform, Quaternion.Euler(0, 0, 180));
        UIManager.Instance.InputTarget = PrematchMenu.Instance.KickoffButton.GetComponent<RectTransform>();
    }
}
