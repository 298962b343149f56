/// <summary>
/// Tactical card that switches the team to StateTeamLongBall while the card lasts.
/// </summary>
public class TCLongBall : TCTeamState<StateTeamLongBall>
{
}
