using SmartLocalization;

/// <summary>
/// The player names the team; a team that already has a name skips the step.
/// </summary>
public class TutorialStepTeamScreen : TutorialStep
{
	public TutorialStepTeamScreen() : base(TutorialStepId.TeamScreen, "MainMenu", TutorialStepId.FirstGame, TutorialStepId.LeagueGame1) { }

	public override void Begin()
	{
		base.Begin();
		if (User.Instance.HasName)
		{
			TutorialManager.Instance.CompleteCurrentStep();
			return;
		}
		TutorialManager.Instance.Dialog.ShowNameSelection(LanguageManager.Instance.GetTextValue("ID_TUTO_TEAMNAME"), OnNameSelected);
	}

	private void OnNameSelected(string name)
	{
		User.Instance.SetName(name, (success) =>
		{
			// A refused name keeps the popup open for another try.
			if (!success)
				return;
			MainMenu.Instance.HomePanel.RefreshUserName();
			TutorialManager.Instance.Dialog.Hide();
			TutorialManager.Instance.CompleteCurrentStep();
		});
	}
}
