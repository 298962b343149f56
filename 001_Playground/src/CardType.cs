public enum CardType
{
}
