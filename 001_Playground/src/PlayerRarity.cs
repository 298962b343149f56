public enum PlayerRarity
{
	bronze,
	silver,
	gold,
	epic,
	legendary
}
