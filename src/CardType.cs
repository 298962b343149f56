/// <summary>
/// Declares no named values, so every CardType other than zero comes from a cast.
/// </summary>
public enum CardType
{
}
