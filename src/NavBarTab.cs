// In the order MainMenu.OnNavBarToggled handles the tabs.
public enum NavBarTab
{
	Shop,
	Team,
	Home,
	Club,
	Inventory
}
