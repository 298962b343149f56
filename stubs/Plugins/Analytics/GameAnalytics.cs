// Stand-in for the GameAnalytics Unity SDK (GameAnalyticsSDK): events are recorded, not sent.
using System.Collections.Generic;

namespace GameAnalyticsSDK
{
	public enum GAResourceFlowType { Source, Sink }
}

namespace GameAnalyticsSDK.Events
{
	public static class GA_Design
	{
		/// <summary>
		/// Events exists only in this stub; the SDK keeps no list of the events it sends that
		/// callers can read.
		/// </summary>
		public static readonly List<KeyValuePair<string, float?>> Events = new List<KeyValuePair<string, float?>>();

		public static void NewEvent(string eventName) { Events.Add(new KeyValuePair<string, float?>(eventName, null)); }
		public static void NewEvent(string eventName, float eventValue) { Events.Add(new KeyValuePair<string, float?>(eventName, eventValue)); }
	}

	public static class GA_Resource
	{
		public class Event
		{
			public GAResourceFlowType flowType;
			public string currency, itemType, itemId;
			public float amount;
		}

		public static readonly List<Event> Events = new List<Event>();

		public static void NewEvent(GAResourceFlowType flowType, string currency, float amount, string itemType, string itemId)
		{
			Events.Add(new Event { flowType = flowType, currency = currency, amount = amount, itemType = itemType, itemId = itemId });
		}
	}
}
