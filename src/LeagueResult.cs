public enum LeagueResult
{
	/// <summary>
	/// noChange is 0, the value of a default LeagueResult.
	/// </summary>
	noChange,
	promotion,
	playOffs
}
