/*
 * Sets up OneSignal push notifications once at startup, logs received and opened notifications,
 * and forwards the push token to Helpshift. A static EnableNotifications setting is kept in
 * PlayerPrefs and mirrored to the OneSignal subscription. Local notifications are scheduled and
 * cancelled through NotificationManager, and scheduling returns an id that CancelNotification
 * accepts.
 */
using System;
using System.Collections.Generic;

using UnityEngine;
using OneSignalPush.MiniJSON;

using Assets.SimpleAndroidNotifications;

/// <summary>
/// A Monobehaviour that is meant to be setup exactly once during the lifecycle of the game 
/// to handle push notification specific code outside of a Unity context.
/// </summary>
public class PushNotificationController : MonoBehaviour
{
    static string s_appId = "ONESIGNAL_APP_ID";

    static PushNotificationController s_instance;

    public static bool EnableNotifications 
    {
        get 
        {
            // With no stored key, notifications count as enabled.
            return PlayerPrefs.HasKey("notifications") ? 
                PlayerPrefs.GetInt("notifications") > 0 : 
                /*default*/ true;
        }
        set 
        {
            // The OneSignal subscription is updated on every set, and scheduled local
            // notifications are cancelled only when disabling.
            OneSignal.SetSubscription(value);

            if (!value)
                NotificationManager.CancelAll();

            // Stored as 1 or 0, so the getter's "> 0" check reads it back; Save writes it to disk
            // right away.
            PlayerPrefs.SetInt("notifications", value ? 1 : 0);
            PlayerPrefs.Save();
        }
    }

    void Start()
    {
        s_instance = this;

        OneSignal.SetLogLevel(OneSignal.LOG_LEVEL.VERBOSE, OneSignal.LOG_LEVEL.NONE);

        // The handlers and in-focus display option only take effect once EndInit finishes the
        // builder chain.
        OneSignal.StartInit(s_appId, null)
            .HandleNotificationReceived(HandleNotificationReceived)
            .HandleNotificationOpened(HandleNotificationOpened)
            .InFocusDisplaying(OneSignal.OSInFocusDisplayOption.Notification)
            .EndInit();

  		// The callback gives the device's push token to Helpshift so that it can also deliver
  		// notifications.
  		OneSignal.IdsAvailable((string playerId, string pushToken) =>
		{
			Debug.Log("registrationSucceededEvent: " + pushToken);
			Helpshift.HelpshiftLog.e("Helpshift-HS", pushToken);
			Helpshift.HelpshiftSdk.getInstance().registerDeviceToken(pushToken);
		});
    }

    /// <summary>
    /// Gets called when a notification is received.
    /// </summary>
    private static void HandleNotificationReceived(OSNotification notification)
    {
        OSNotificationPayload payload = notification.payload;
        string message = payload.body;

        MonoBehaviour.print("HandleNotificationReceived: " + message);
        MonoBehaviour.print("displayType: " + notification.displayType);

        Dictionary<string, object> additionalData = payload.additionalData;

        // Notifications can arrive without custom data, so the payload is only serialized when it
        // is present.
        if (additionalData == null)
        {
            Debug.Log("[HandleNotificationReceived] Additional Data == null");
        }
        else
        {
            Debug.Log("[HandleNotificationReceived] message " + message + ", additionalData: " + Json.Serialize(additionalData));
        }
    }

    public static void HandleNotificationOpened(OSNotificationOpenedResult result)
    {
        var payload = result.notification.payload;
        var messageBody = payload.body;
        var actionID = result.action.actionID;

        MonoBehaviour.print("HandleNotificationOpened: " + messageBody);

        Dictionary<string, object> additionalData = payload.additionalData;

        if (additionalData == null)
        {
            Debug.Log("[HandleNotificationOpened] Additional Data == null");
        }
        else
        {
            Debug.Log("[HandleNotificationOpened] message " + messageBody + ", additionalData: " + Json.Serialize(additionalData));
        }

        // The button id is logged only when one is present.
        if (actionID != null)
        {
            Debug.Log("Pressed ButtonId: " + actionID);
        }
    }

    public static void CancelNotification(int notificationId)
    {
        NotificationManager.Cancel(notificationId);
    }

    /// <summary>
    /// The notification fires after the given seconds with an empty title and a white bell icon;
    /// the returned id can be passed to CancelNotification.
    /// </summary>
    public static int SendPushNotificationSelf(string contentsText, string language, float seconds)
    {
        return NotificationManager.SendWithAppIcon(TimeSpan.FromSeconds(seconds), string.Empty, contentsText, Color.white, NotificationIcon.Bell);
    }
}
