/// <summary>
/// Tactical card that switches the team to StateTeamSuperStar while the card lasts.
/// </summary>
public class TCSuperStar : TCTeamState<StateTeamSuperStar>
{
}
