/// <summary>
/// Tactical card that switches the team to StateTeamSuperSub while the card lasts.
/// </summary>
public class TCSuperSub : TCTeamState<StateTeamSuperSub>
{
}
