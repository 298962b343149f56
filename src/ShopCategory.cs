/// <summary>
/// Names the three shop categories: coins, fury points and bags.
/// </summary>
public enum ShopCategory
{
	coins,
	fury_points,
	bags
}
