// Stand-in for the Helpshift Unity SDK (HelpshiftSdk, HelpshiftLog): no help desk, calls are recorded.
using System.Collections.Generic;
using UnityEngine;

namespace Helpshift
{
	public class HelpshiftSdk
	{
		static HelpshiftSdk s_instance;

		public static int UnreadCount;
		public static string ApiKey, DomainName, AppId, UserIdentifier, DeviceToken, PushKey;
		public static Dictionary<string, object> Config;
		public static readonly List<Dictionary<string, object>> FaqsShown = new List<Dictionary<string, object>>();

		public static HelpshiftSdk getInstance() { return s_instance ?? (s_instance = new HelpshiftSdk()); }

		public void install(string apiKey, string domainName, string appId, Dictionary<string, object> config)
		{
			ApiKey = apiKey; DomainName = domainName; AppId = appId; Config = config;
		}

		public int getNotificationCount(bool isAsync)
		{
			object listener;
			if (isAsync && Config != null && Config.TryGetValue("unityGameObject", out listener))
			{
				var go = GameObject.Find(listener.ToString());
				// The stub sends the count to the game object within this call, while the SDK
				// replies to it later.
				if (go != null) go.SendMessage("didReceiveInAppNotificationCount", UnreadCount.ToString());
			}
			return UnreadCount;
		}

		public void registerDeviceToken(string deviceToken) { DeviceToken = deviceToken; }
		public void registerForPush(string gcmId) { PushKey = gcmId; }
		public void setUserIdentifier(string identifier) { UserIdentifier = identifier; }
		public void showFAQsWithMeta(Dictionary<string, object> metaMap) { FaqsShown.Add(metaMap); }
	}

	public static class HelpshiftLog
	{
		public static readonly List<string> Logs = new List<string>();

		public static int e(string tag, string log) { Logs.Add(tag + ": " + log); return 0; }
	}
}
