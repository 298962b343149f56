// Stand-in for Simple Android Notifications (Assets.SimpleAndroidNotifications): local notifications are kept in a list.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Assets.SimpleAndroidNotifications
{
	public enum NotificationIcon { Bell }

	public static class NotificationManager
	{
		public class Notification
		{
			public int id;
			public string title, message;
			public DateTime time;
			public Color smallIconColor;
			public NotificationIcon smallIcon;
		}

		public static readonly List<Notification> Scheduled = new List<Notification>();
		static int s_lastId;

		/// <summary>
		/// Only records the notification and shows nothing, where the plugin schedules an Android
		/// notification.
		/// </summary>
		public static int SendWithAppIcon(TimeSpan delay, string title, string message, Color smallIconColor, NotificationIcon smallIcon = NotificationIcon.Bell)
		{
			var n = new Notification { id = ++s_lastId, title = title, message = message, time = DateTime.UtcNow + delay, smallIconColor = smallIconColor, smallIcon = smallIcon };
			Scheduled.Add(n);
			return n.id;
		}

		public static void Cancel(int id) { Scheduled.RemoveAll(n => n.id == id); }

		public static void CancelAll() { Scheduled.Clear(); }
	}
}
