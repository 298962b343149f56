/// <summary>
/// Tutorial step ids. A step with no step on one side passes None for that side.
/// </summary>
public enum TutorialStepId
{
	None,
	FirstGame,
	TeamScreen,
	LeagueGame1,
	StadiumUpgrade,
	PlayerPackPurchase,
	LeagueGame2,
	CoachUpgrade,
	Freebag,
	End
}
