/// <summary>
/// Currencies of prices and rewards; COIN and POINT are the coach skill names for coins and coach points.
/// </summary>
public enum Currency
{
	coins,
	fury_points,
	coach_points,
	IAP,
	COIN = coins,
	POINT = coach_points
}
