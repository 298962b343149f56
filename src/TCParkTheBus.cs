/// <summary>
/// Tactical card that switches the team to StateTeamParkTheBus while the card lasts.
/// </summary>
public class TCParkTheBus : TCTeamState<StateTeamParkTheBus>
{
}
