public enum NavBarTab
{
	Home,
	Team,
	Shop,
	Club,
	Inventory
}
