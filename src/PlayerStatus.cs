/// <summary>
/// Three player status tiers; amateur is 0, pro 1, legend 2.
/// </summary>
public enum PlayerStatus
{
	amateur,
	pro,
	legend
}
