using SmartLocalization;
using UnityEngine;

/// <summary>
/// The first game starts frozen in the second half; the player plays a tactical card, which turns
/// the game with a late goal. Simulation completes the step at full time.
/// </summary>
public class TutorialStepFirstGame : TutorialStep
{
	public TutorialStepFirstGame() : base(TutorialStepId.FirstGame, "Simulation", TutorialStepId.None, TutorialStepId.TeamScreen) { }

	public override void Begin()
	{
		base.Begin();
		TutorialManager.Instance.ShowDialog(LanguageManager.Instance.GetTextValue("ID_TUTO_FIRSTGAME_1"), ShowCard, TutorialDialog.DialogPos.Center);
	}

	private void ShowCard()
	{
		CardElement card = GameHUD.Instance.PlayerCards[0];
		card.Interactable = true;
		UIManager.Instance.InputTarget = card.GetComponent<RectTransform>();
		TutorialManager.Instance.ShowDialog(LanguageManager.Instance.GetTextValue("ID_TUTO_FIRSTGAME_2"), null, TutorialDialog.DialogPos.Top);
		TutorialManager.Instance.Dialog.ShowSwipeAnim(card.transform.position, GameHUD.Instance.UserCardDropPosition);
		GameHUD.Instance.OnCardDroppedCallBack += OnCardDropped;
	}

	private void OnCardDropped(TacticalCard card)
	{
		GameHUD.Instance.OnCardDroppedCallBack -= OnCardDropped;
		TutorialManager.Instance.Dialog.StopSwipeAnim();
		TutorialManager.Instance.CloseDialog();
		UIManager.Instance.InputTarget = null;

		// Simulation re-reads the goals when the card lands.
		MatchController.Instance.Goals.Add(new GoalEvent { team = 0, playerID = MatchController.Instance.Team.GetPlayerFromPitchosition(11).ID, minute = 80 });
		Time.timeScale = 1f;
	}
}
