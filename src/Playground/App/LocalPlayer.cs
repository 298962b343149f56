/*
 * Keeps the local copy of the signed-in player and passes each change to its listeners. Every
 * source of player state, whether a push, a reset or a request reply, goes through Update, which
 * changes only the parts that are not null and reports whether anything changed; callers then send
 * OnPlayerUpdated. The props map in mProps is shared state: updates merge into it, and
 * OnPlayerReset clears it first. The constructor registers with Manager.Instance.ProtoPlayer and
 * ProtoGroup, so both must exist before a LocalPlayer is built.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;

using Playground.Utils;

namespace Playground.App
{
	/// <summary>
	/// The signed-in player: info, props, profile, groups and areas as the server last sent them. It listens to the
	/// player and group pushes and tells its IPlayerDelegate listeners; its requests go through ProtoPlayer and fold
	/// the player payload of each reply in before the caller's callback runs.
	/// </summary>
	public class LocalPlayer : Notifier<IPlayerDelegate>, Protocol.IPlayerDelegate, Protocol.IGroupDelegate
	{
		/// <summary>
		/// Each props update stores the result of ProcessPropsMap here; OnPlayerReset swaps in an
		/// empty map.
		/// </summary>
		private HybridDictionary mProps = new HybridDictionary();

		public LocalPlayer(InfoPlayer info, byte[] props, byte[] profile, List<string> groups, List<string> areas)
		{
			// Created before Update, so a null groups or areas argument leaves an empty list
			// rather than null, which Contains and Add in the group handlers rely on.
			Groups = new List<string>();
			Areas = new List<string>();
			Update(info, props, profile, groups, areas);
			Manager.Instance.ProtoPlayer.Register(this);
			Manager.Instance.ProtoGroup.Register(this);
		}

		public InfoPlayer Info { get; private set; }
		public object Profile { get; private set; }
		public List<string> Groups { get; private set; }
		public List<string> Areas { get; private set; }

		/// <summary>
		/// These read Info without a check, so they assume the player was built or updated with a
		/// non-null info.
		/// </summary>
		public long Key { get { return Info.PKey; } }
		public string Name { get { return Info.Name; } }
		public bool IsNameSet { get { return !string.IsNullOrEmpty(Info.Name); } }

		/// <summary>
		/// Null parts are kept; props are merged into the current ones. Returns true if anything was replaced.
		/// </summary>
		public bool Update(InfoPlayer info, byte[] props, byte[] profile, List<string> groups, List<string> areas)
		{
			bool updated = false;
			if (info != null) {
				Info = info;
				updated = true;
			}
			if (props != null) {
				// The incoming bytes are decoded into a props map, and ProcessPropsMap combines it
				// with the current map.
				mProps = Utils.Convert.ProcessPropsMap(mProps, Utils.Convert.ToProps(props));
				updated = true;
			}
			if (profile != null) {
				Profile = Manager.Driver.Deserialize(Category.PLAYER, "profile", profile);
				updated = true;
			}
			if (groups != null) {
				Groups = groups;
				updated = true;
			}
			if (areas != null) {
				Areas = areas;
				updated = true;
			}
			return updated;
		}

		/// <summary>
		/// The argument may be null, which changes nothing.
		/// </summary>
		public void OnPlayerUpdate(PayloadPlayer player)
		{
			// Notifies only when Update reports that some part was replaced.
			if (player != null && Update(player.Base, player.Props, player.Profile, player.Groups, player.Areas))
				Notify(d => d.OnPlayerUpdated());
		}

		public object Property(string key)
		{
			return mProps[key];
		}

		/// <summary>
		/// A missing key gives defaultValue; a number is converted to the numeric type asked for.
		/// </summary>
		public T Property<T>(string key, T defaultValue)
		{
			object o = mProps[key];
			if (o == null)
				return defaultValue;
			// Example: a prop stored as a long 5 read as Property<int> is converted by ChangeType
			// to 5. A plain cast of a boxed long to int would throw InvalidCastException.
			if (!(o is T) && o is IConvertible && typeof(IConvertible).IsAssignableFrom(typeof(T)))
				return (T)System.Convert.ChangeType(o, typeof(T), System.Globalization.CultureInfo.InvariantCulture);
			// A mismatched type that cannot be converted throws InvalidCastException here.
			return (T)o;
		}

		#region Requests

		public void ScriptRequest<T>(string type, ReqScriptRequestDel<T> del) where T : class
		{
			ScriptRequest<object, T>(type, null, del);
		}

		public void ScriptRequest<T1, T2>(string key, T1 requestData, ReqScriptRequestDel<T2> callback) where T2 : class
		{
			// A null requestData sends no payload.
			byte[] data = requestData != null ? Manager.Driver.Serialize<T1>(requestData) : null;
			Manager.Instance.ProtoPlayer.RequestScriptRequest(key, data, delegate(string typeOut, byte[] dataOut, InfoPlayer info,
				byte[] props, byte[] profile, List<string> groups, List<string> areas, Error err) {
				if (err == Error.NONE) {
					// State is updated first, then the callback runs, then listeners are notified.
					// This lets the callback read the new state before listeners hear of it.
					bool updated = Update(info, props, profile, groups, areas);
					T2 obj = dataOut != null ? Manager.Driver.Deserialize<T2>(Category.PLAYER, typeOut, dataOut) : null;
					if (callback != null)
						callback(typeOut, obj, err);
					if (updated)
						Notify(d => d.OnPlayerUpdated());
				} else if (callback != null) {
					// On failure, the callback receives the request key as its type and a null
					// object.
					callback(key, null, err);
				}
			});
		}

		public void ScriptMessage(string type)
		{
			Manager.Instance.ProtoPlayer.RequestScriptMessage(type, null);
		}

		public void ScriptMessage<T>(string type, T args)
		{
			Manager.Instance.ProtoPlayer.RequestScriptMessage(type, Manager.Driver.Serialize<T>(args));
		}

		public void SetNameRequest(string name, ReqDel del = null)
		{
			Manager.Instance.ProtoPlayer.RequestSetName(name, delegate(string nameOut, Error err) {
				// Only Info.Name changes here, and listeners are not notified.
				if (err == Error.NONE)
					Info.Name = nameOut;
				if (del != null)
					del(err);
			});
		}

		/// <summary>
		/// Has the server validate a store receipt and credit the product.
		/// </summary>
		public void Purchase(string productId, string receipt, ReqDel del)
		{
			Manager.Instance.ProtoPlayer.RequestPurchase(productId, receipt, delegate(InfoPlayer info, byte[] props, byte[] profile,
				List<string> groups, List<string> areas, Error err) {
				// The && operator skips Update when err is not NONE, so a failed purchase leaves
				// the state unchanged.
				bool updated = err == Error.NONE && Update(info, props, profile, groups, areas);
				if (del != null)
					del(err);
				if (updated)
					Notify(d => d.OnPlayerUpdated());
			});
		}

		#endregion

		#region Protocol.IPlayerDelegate

		public void OnPlayerUpdate(InfoPlayer info, byte[] props, byte[] profile, List<string> groups, List<string> areas)
		{
			if (Update(info, props, profile, groups, areas))
				Notify(d => d.OnPlayerUpdated());
		}

		/// <summary>
		/// The server's state replaces the local one: props are not merged.
		/// </summary>
		public void OnPlayerReset(InfoPlayer info, byte[] props, byte[] profile, List<string> groups, List<string> areas)
		{
			// Clearing the map first makes the incoming props replace the old ones instead of
			// merging. OnPlayerReset is sent even if Update changed nothing.
			mProps = new HybridDictionary();
			Update(info, props, profile, groups, areas);
			Notify(d => d.OnPlayerReset());
		}

		public void OnPlayerTerminate(string reason)
		{
			UnityEngine.Debug.LogWarning("[Playground] Player session terminated: " + reason);
		}

		public void OnPlayerGroupJoined(string name, long pKey, string group)
		{
			// Groups changes only when pKey is this player's, yet listeners are told for any
			// player joining the group.
			if (pKey == Key && !Groups.Contains(group))
				Groups.Add(group);
			Notify(d => d.OnGroupUpdated(group));
		}

		public void OnPlayerGroupLeft(string name, long pKey, string group)
		{
			if (pKey == Key)
				Groups.Remove(group);
			Notify(d => d.OnGroupUpdated(group));
		}

		public void OnPlayerDispatch(string type, byte[] data)
		{
			// With null data, listeners receive null args.
			object args = data != null ? Manager.Driver.Deserialize(Category.PLAYER, type, data) : null;
			Notify(d => d.OnPlayerDispatch(type, args));
		}

		#endregion

		#region Protocol.IGroupDelegate

		public void OnGroupUpdate(string name, InfoGroup info, byte[] props, string type, byte[] profile)
		{
			// Group.Instance may return null, for example for a group not held locally. Listeners
			// are told by name in either case.
			Group group = Group.Instance(name);
			if (group != null)
				group.Update(info, props, profile);
			Notify(d => d.OnGroupUpdated(name));
		}

		public void OnGroupDispatch(string name, string type, byte[] data)
		{
			// Decoded under the GROUP category, while player dispatches use PLAYER.
			object args = data != null ? Manager.Driver.Deserialize(Category.GROUP, type, data) : null;
			Notify(d => d.OnGroupDispatch(name, type, args));
		}

		#endregion
	}
}
