public enum MatchResult
{
	/// <summary>
	/// Win is 0, so a default MatchResult reads as Win.
	/// </summary>
	Win,
	Draw,
	Loss
}
