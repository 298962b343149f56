public enum ItemType
{
	/// <summary>
	/// Unknown is 0, so a default ItemType reads as Unknown.
	/// </summary>
	Unknown,
	Currency,
	TacticalCard,
	Contract
}
