// Stand-in for the OneSignal Unity SDK 2.x: no push service; the settings and handlers given to it are kept.
using System.Collections.Generic;

public class OneSignal
{
	public enum LOG_LEVEL { NONE, VERBOSE }
	public enum OSInFocusDisplayOption { Notification }

	public delegate void NotificationReceived(OSNotification notification);
	public delegate void NotificationOpened(OSNotificationOpenedResult result);
	public delegate void IdsAvailableCallback(string playerID, string pushToken);

	public static string AppId;
	public static bool Subscribed = true;
	public static bool Initialized;
	public static LOG_LEVEL LogLevel, VisualLogLevel;
	public static OSInFocusDisplayOption InFocusDisplay;
	public static NotificationReceived OnNotificationReceived;
	public static NotificationOpened OnNotificationOpened;
	public static readonly List<IdsAvailableCallback> IdsAvailableCallbacks = new List<IdsAvailableCallback>();

	public class UnityBuilder
	{
		public UnityBuilder HandleNotificationReceived(NotificationReceived inNotificationReceivedDelegate) { OnNotificationReceived = inNotificationReceivedDelegate; return this; }
		public UnityBuilder HandleNotificationOpened(NotificationOpened inNotificationOpenedDelegate) { OnNotificationOpened = inNotificationOpenedDelegate; return this; }
		public UnityBuilder InFocusDisplaying(OSInFocusDisplayOption display) { InFocusDisplay = display; return this; }
		public void EndInit() { Initialized = true; }
	}

	/// <summary>
	/// googleProjectNumber is ignored, and nothing registers with a push service.
	/// </summary>
	public static UnityBuilder StartInit(string appID, string googleProjectNumber = null)
	{
		AppId = appID;
		return new UnityBuilder();
	}

	/// <summary>
	/// Only stores the callback and never calls it. The OneSignal SDK calls it with the player ID
	/// and push token once they are known.
	/// </summary>
	public static void IdsAvailable(IdsAvailableCallback inIdsAvailableDelegate) { IdsAvailableCallbacks.Add(inIdsAvailableDelegate); }

	public static void SetLogLevel(LOG_LEVEL inLogLevel, LOG_LEVEL inVisualLevel) { LogLevel = inLogLevel; VisualLogLevel = inVisualLevel; }

	public static void SetSubscription(bool enable) { Subscribed = enable; }
}

public class OSNotification
{
	public enum DisplayType { Notification }

	public DisplayType displayType;
	public OSNotificationPayload payload;
}

public class OSNotificationPayload
{
	public string body;
	public Dictionary<string, object> additionalData;
}

public class OSNotificationAction
{
	public string actionID;
}

public class OSNotificationOpenedResult
{
	public OSNotification notification;
	public OSNotificationAction action;
}
