/// <summary>
/// Four playing positions a player can hold, named by short codes.
/// </summary>
public enum PlayerPosition
{
	GK,
	DEF,
	MID,
	STK
}
