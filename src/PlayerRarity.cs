/// <summary>
/// Three player rarity tiers; gold is 0, epic 1, legendary 2.
/// </summary>
public enum PlayerRarity
{
	gold,
	epic,
	legendary
}
