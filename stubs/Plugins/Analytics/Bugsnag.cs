// Stand-in for the Bugsnag Unity notifier (global static class Bugsnag): reports are recorded, not sent.
using System;
using System.Collections.Generic;

public static class Bugsnag
{
	public static readonly List<Exception> Reports = new List<Exception>();
	public static string UserId, UserName, UserEmail;

	public static void Notify(Exception e) { Reports.Add(e); }

	public static void SetUser(string userId, string userName, string userEmail)
	{
		UserId = userId; UserName = userName; UserEmail = userEmail;
	}
}
