/// <summary>
/// Tactical card that switches the team to StateTeamDownTheChannels while the card lasts.
/// </summary>
public class TCDownTheChannels : TCTeamState<StateTeamDownTheChannels>
{
}
