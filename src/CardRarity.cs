/// <summary>
/// Card rarity grades, numbered 0 to 2 in declaration order.
/// </summary>
public enum CardRarity
{
	common,
	rare,
	epic
}
