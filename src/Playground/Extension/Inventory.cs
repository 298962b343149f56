using System;
using System.Collections.Specialized;
using Playground.App;

namespace Playground.Extension
{
	/// <summary>
	/// The player's items, kept from the "inventory" prop the server sends with the player. Each entry is a count,
	/// or, for an item that recharges, a map {count, max, next: server ms of the next refill, interval: ms between
	/// refills}; such an item gains one each interval until it reaches max.
	/// </summary>
	public class Inventory : IPlayerDelegate
	{
		private const string PropName = "inventory";

		private static Inventory sInstance;
		private HybridDictionary mItems;

		public static bool hasData { get { return sInstance != null && sInstance.mItems != null; } }

		public static void Init(ReqDel del)
		{
			if (!Manager.IsOnline) {
				if (del != null)
					del(Error.INVALID_STATE);
				return;
			}
			if (sInstance == null)
				sInstance = new Inventory();
			Manager.LocalPlayer.Register(sInstance);
			sInstance.OnPlayerUpdated();
			if (del != null)
				del(hasData ? Error.NONE : Error.NULL_DATA);
		}

		public static void Destroy()
		{
			if (sInstance != null && Manager.LocalPlayer != null)
				Manager.LocalPlayer.Unregister(sInstance);
			sInstance = null;
		}

		public static long GetCount(string id, long defaultValue = 0)
		{
			object item = Item(id);
			if (item == null)
				return defaultValue;
			HybridDictionary recharge = item as HybridDictionary;
			if (recharge == null)
				return System.Convert.ToInt64(item);
			long count = Field(recharge, "count");
			long max = Field(recharge, "max");
			long interval = Field(recharge, "interval");
			long late = Manager.ServerNowUtc - Field(recharge, "next");
			if (count >= max || late < 0 || interval <= 0)
				return count;
			return Math.Min(max, count + 1 + late / interval);
		}

		public static long GetRechargeMax(string id)
		{
			HybridDictionary recharge = Item(id) as HybridDictionary;
			return recharge != null ? Field(recharge, "max") : 0;
		}

		/// <summary>
		/// Milliseconds until the item's next refill; 0 when it is full or does not recharge.
		/// </summary>
		public static long GetNextRecharge(string id)
		{
			HybridDictionary recharge = Item(id) as HybridDictionary;
			if (recharge == null || GetCount(id) >= Field(recharge, "max"))
				return 0;
			long interval = Field(recharge, "interval");
			long wait = Field(recharge, "next") - Manager.ServerNowUtc;
			if (wait < 0 && interval > 0)
				wait = interval - (-wait % interval);
			return Math.Max(0, wait);
		}

		private static object Item(string id)
		{
			// Taken again from the player: a request's callback runs before the listeners hear of its answer.
			if (hasData && Manager.LocalPlayer != null)
				sInstance.OnPlayerUpdated();
			return hasData ? sInstance.mItems[id] : null;
		}

		private static long Field(HybridDictionary d, string key)
		{
			return d[key] != null ? System.Convert.ToInt64(d[key]) : 0;
		}

		public void OnPlayerUpdated()
		{
			mItems = Manager.LocalPlayer.Property<HybridDictionary>(PropName, null);
		}

		public void OnPlayerReset()
		{
			OnPlayerUpdated();
		}

		public void OnPlayerDispatch(string type, object data) { }

		public void OnGroupUpdated(string name) { }

		public void OnGroupDispatch(string name, string type, object data) { }
	}
}
