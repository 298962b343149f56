// Stand-in for the Google Analytics v4 Unity plug-in component: screens and session calls are recorded, not sent.
using System.Collections.Generic;
using UnityEngine;

public class GoogleAnalyticsV4 : MonoBehaviour
{
	public static readonly List<string> Screens = new List<string>();
	public static string UserId;
	public static int Sessions;

	public void LogScreen(string title) { Screens.Add(title); }
	public void SetUserIDOverride(string userID) { UserId = userID; }
	public void StartSession() { Sessions++; }
}
