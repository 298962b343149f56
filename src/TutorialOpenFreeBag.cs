/*
 * Last tutorial step, in the main menu. It points at the free bag button, waits for the bag reward
 * panel to open and then for its animation to finish. After a dialog click it closes the panel and
 * completes, which ends the tutorial because NextStep is None.
 */
using GameAnalyticsSDK.Events;
using SmartLocalization;
using UnityEngine;

public class TutorialOpenFreeBag : TutorialStep
{
    public TutorialOpenFreeBag() : base(TutorialStepId.Freebag, "MainMenu", TutorialStepId.CoachUpgrade, TutorialStepId.None)
    {
    }

    public override void Begin()
    {
        base.Begin();

        // With no free bag to open, the step completes at once.
        if(User.Instance.Inventory.FreeBagsCount == 0)
        {
            TutorialManager.Instance.CompleteCurrentStep();
        }
        else
        {
            MainMenu.Instance.InputTarget = MainMenu.Instance.HomePanel.FreeBagButton.GetComponent<RectTransform>();
            TutorialManager.Instance.Dialog.ShowArrow(MainMenu.Instance.HomePanel.FreeBagButton.transform, Quaternion.identity);
            MainMenu.Instance.ShopPanel.BagRewardPanel.OnBagRewardPanelOpened += OnBagRewardPanelOpened;
        }

    }

    private void OnBagRewardPanelOpened()
    {
        GA_Design.NewEvent("Tutorial:54_Tut_OpenBagClick");
        MainMenu.Instance.InputTarget = null;
        // Each handler unsubscribes itself before subscribing the next, so each event is handled
        // once.
        MainMenu.Instance.ShopPanel.BagRewardPanel.OnBagRewardPanelOpened -= OnBagRewardPanelOpened;
        TutorialManager.Instance.Dialog.HideArrow();
        MainMenu.Instance.ShopPanel.BagRewardPanel.OnBagRewardAnimationFinished += OnBagRewardAnimationFinished;
    }

    private void OnBagRewardAnimationFinished()
    {
        GA_Design.NewEvent("Tutorial:55_ContinueAfterBag");
        MainMenu.Instance.ShopPanel.BagRewardPanel.OnBagRewardAnimationFinished -= OnBagRewardAnimationFinished;
        TutorialManager.Instance.ShowDialog(LanguageManager.Instance.GetTextValue("ID_TUTO_FREEBAG_1"), () => {
            TutorialManager.Instance.CloseDialog();
            MainMenu.Instance.ShopPanel.BagRewardPanel.Close();
            TutorialManager.Instance.CompleteCurrentStep();
        }, TutorialDialog.DialogPos.Top);
    }
}
