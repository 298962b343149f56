/*
 * Client-side view of server groups, with a static registry keyed by group name. The static
 * request methods share one pattern: a null name fails with NULL_DATA and an offline Manager with
 * INVALID_STATE; otherwise optional args are serialized, sent through the group or player
 * protocol, and on success the reply is deserialized and the local player's group list updated.
 * Register and Sync add Group objects built from PayloadGroup; Unregister and LeaveRequest remove
 * them. Each instance holds the group's info, a deserialized profile and a nested property map.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;

using Playground.Utils;

using ProtoGroupExternal = Playground.Protocol.Group;

namespace Playground.App
{
	public class Group
	{
		#region Variables

		/// <summary>
		/// Maps a group name to its Group. Entries are added only by Register and Sync callbacks,
		/// and removed by Unregister, LeaveRequest and OnReset.
		/// </summary>
		private static Dictionary<string, Group> mInstances = new Dictionary<string, Group>();

		private InfoGroup pInfo;
		public object Profile;
		private HybridDictionary pGroupProps;

		#endregion Variables

		#region Methods

		public delegate void ReqGroupDel(Group group, Error err);

		public Group(PayloadGroup group)
		{
			Update (group);
		}

		# region Class Methods
		public static Group Instance(string name)
		{
			Group instance = null;
			mInstances.TryGetValue(name, out instance);

			return instance;
		}

		public static Dictionary<string, Group> Instances()
		{
			return mInstances;
		}

		/// <summary>
		/// Each registered group is asked to unregister, then the map is replaced with an empty
		/// one; removals from callbacks that arrive later apply to the new map.
		/// </summary>
		public static void OnReset()
		{
			foreach (Group group in mInstances.Values)
			{
				Unregister(group.Name);
			}
			
			mInstances = new Dictionary<string, Group>();
		}

		# region Group Request Management
		public static void CreateRequest(string name, string type)
		{
			CreateRequest<object, object>(name, type, null, null);
		}

		public static void CreateRequest<T>(string name, string type, ReqTypeDel<T> del) where T : class
		{
			CreateRequest<object, T>(name, type, null, del);
		}

		public static void CreateRequest<T>(string name, string type, T args) where T : class
		{
			CreateRequest<T, object>(name, type, args, null);
		}

		/// <summary>
		/// The only request method that swaps a null del for a no-op, which lets the untyped
		/// overloads pass none. The reply is deserialized straight to T2, with no category. The
		/// name is added to LocalPlayer.Groups once, and the returned player payload is applied
		/// before del runs.
		/// </summary>
		public static void CreateRequest<T1, T2>(string name, string type, T1 args, ReqTypeDel<T2> del) where T1 : class where T2 : class
		{
			if (del == null)
				del = delegate { };

			if (name == null)
			{
				del(null, Error.NULL_DATA);
				return;
			}

			if (!Manager.IsOnline)
			{
				del(null, Error.INVALID_STATE);
				return;
			}

		    byte[] argsData = null;
		    if (args != null) {
		        argsData = Manager.Driver.Serialize<T1>(args);
		    }

		    Manager.Instance.ProtoGroup.RequestCreate(name, type, argsData, delegate(string n, PayloadPlayer player, byte[] data, Error error) {
				if (error == Error.NONE)
				{
					T2 returnData = null;
					if (data != null)
					{
						returnData = Manager.Driver.Deserialize<T2>(data);
					}

					if (!Manager.LocalPlayer.Groups.Contains(name))
					{
						Manager.LocalPlayer.Groups.Add(name);
					}

					Manager.LocalPlayer.OnPlayerUpdate(player);
					del(returnData, error);
				}
				else
				{
					del(null, error);
				}
			});
		}

		/// <summary>
		/// Same flow as CreateRequest, but sent through the player protocol; del is called
		/// directly, so it must not be null.
		/// </summary>
		public static void JoinRequest<T1, T2>(string name, T1 args, ReqTypeDel<T2> del) where T1 : class where T2 : class
		{
			if (name == null)
			{
				del(null, Error.NULL_DATA);
				return;
			}

			if (!Manager.IsOnline)
			{
				del(null, Error.INVALID_STATE);
				return;
			}

            byte[] argsData = null;
            if (args != null)
            {
                argsData = Manager.Driver.Serialize<T1>(args);
            }

            Manager.Instance.ProtoPlayer.RequestGroupJoin(name, argsData, delegate(string n, PayloadPlayer player, byte[] data, Error error) {
				if (error == Error.NONE)
				{
					T2 returnData = null;
					if (data != null)
					{
						returnData = Manager.Driver.Deserialize<T2>(data);
					}

					if (!Manager.LocalPlayer.Groups.Contains(name))
					{
						Manager.LocalPlayer.Groups.Add(name);
					}

					Manager.LocalPlayer.OnPlayerUpdate(player);
					del(returnData, error);
				}
				else
				{
					del(null, error);
				}
			});
		}

		/// <summary>
		/// On success the name leaves both LocalPlayer.Groups and the registry, so Instance(name)
		/// returns null afterwards without a server unregister.
		/// </summary>
		public static void LeaveRequest<T1, T2>(string name, T1 args, ReqTypeDel<T2> del) where T1 : class where T2 : class
		{
			if (name == null)
			{
				del(null, Error.NULL_DATA);
				return;
			}

			if (!Manager.IsOnline)
			{
				del(null, Error.INVALID_STATE);
				return;
			}

            byte[] argsData = null;
            if (args != null)
            {
                argsData = Manager.Driver.Serialize<T1>(args);
            }

            Manager.Instance.ProtoPlayer.RequestGroupLeave(name, argsData, delegate(string n, PayloadPlayer player, byte[] data, Error error) {
				if (error == Error.NONE)
				{
					T2 returnData = null;
					if (data != null)
					{
						returnData = Manager.Driver.Deserialize<T2>(data);
					}

					if (Manager.LocalPlayer.Groups.Contains(name))
					{
						Manager.LocalPlayer.Groups.Remove(name);
					}

					if (mInstances.ContainsKey(name))
					{
						mInstances.Remove(name);
					}

					Manager.LocalPlayer.OnPlayerUpdate(player);
					del(returnData, error);
				}
				else
				{
					del(null, error);
				}
			});
		}

		/// <summary>
		/// The profile is deserialized as the GROUP "profile" type and cast with as, so a profile
		/// of another type reaches del as null with err NONE.
		/// </summary>
		public static void Lookup<T>(string name, string type, ReqTypeDel<T> del) where T : class
		{
			if (name == null)
			{
				del(null, Error.NULL_DATA);
				return;
			}

			if (!Manager.IsOnline)
			{
				del(null, Error.INVALID_STATE);
				return;
			}

			Manager.Instance.ProtoGroup.RequestProfile(name, type, delegate (byte[] profile, Error err) {
				if (del != null)
				{
					T obj = null;
					if (err == Error.NONE)
					{
						obj = Manager.Driver.Deserialize(Category.GROUP, "profile", profile) as T;
					}
					   
					del(obj, err);
				}
			});
		}

		public static void ScriptRequest<T>(string name, string type, ReqTypeDel<T> del) where T : class
		{
			ScriptRequest<object, T>(name, type, null, del);
		}

		public static void ScriptRequest<T1, T2>(string name, string type, T1 args, ReqTypeDel<T2> del) where T1 : class where T2 : class
		{
			if (name == null)
			{
				del(null, Error.NULL_DATA);
				return;
			}

			if (!Manager.IsOnline)
			{
				del(null, Error.INVALID_STATE);
				return;
			}

			byte[] argsData = null;
			if (args != null)
			{
				argsData = Manager.Driver.Serialize<T1>(args);
			}

			// The returned group payload updates the cached instance only if that name is
			// registered.
			Manager.Instance.ProtoGroup.RequestScriptRequest(name, type, argsData, delegate(string n, PayloadGroup group, string type2, byte[] data, Error error){
				if (error == Error.NONE)
				{
					if (group != null)
					{
						Group g = null;
						if (mInstances.TryGetValue(name, out g)) {
                            g.Update(group);
                        }
					}
					         
					T2 returnData = null;
					if (data != null)
					{
						returnData = Manager.Driver.Deserialize<T2>(data);
					}

					del(returnData, error);
				}
				else
				{
					del(null, error);
				}
			});
		}

		public static void ScriptMessage(string name, string type)
		{
			ScriptMessage<object>(name, type, null);
		}

		public static void ScriptMessage<T1>(string name, string type, T1 args) where T1 : class
		{
			// Offline, or with a null name, the message is dropped silently.
			if ((name != null) && (Manager.IsOnline))
			{
				byte[] argsData = null;
				if (args != null)
				{
					argsData = Manager.Driver.Serialize<T1>(args);
				}

				Manager.Instance.ProtoGroup.RequestScriptMessage(name, type, argsData);
			}
		}
		#endregion Group Request Management

		public static void Register(string name, ReqDel del = null)
		{
			// Returns without calling del when the name is null, already registered, or offline.
			// On success the new Group is stored under the requested name.
			if (name == null || mInstances.ContainsKey(name) || !Manager.IsOnline)
				return;

			Manager.Instance.ProtoGroup.RequestRegister(name, delegate(string n, PayloadGroup group, Error error) {
				if (error == Error.NONE)
				{
					mInstances[name] = new Group(group);
				}

				if (del != null)
				{
					del(error);
				}
			});
		}

		public static void Sync(string name, ReqDel del = null)
		{
			// Uses the same guard as Register, so it only runs for names not yet in the registry;
			// on success it also tells the local player's listeners that the group was updated.
			if (name == null || mInstances.ContainsKey(name) || !Manager.IsOnline)
				return;

			Manager.Instance.ProtoGroup.RequestSync(name, delegate(string n, PayloadGroup group, Error error) {
				if (error == Error.NONE)
				{
					mInstances[name] = new Group(group);
					Manager.LocalPlayer.Notify(delegate(IPlayerDelegate d) {
                        d.OnGroupUpdated(name);
                    });
				}

				if (del != null)
				{
					del(error);
				}
			});
		}

		public static void Unregister(string name, ReqDel del = null)
		{
		    // A name that is not registered counts as already unregistered and reports NONE, while
		    // a null name reports GROUP_DOES_NOT_EXISTS. Offline, the call returns without calling
		    // del. The entry is removed only after the server confirms.
		    if (name == null || !mInstances.ContainsKey(name)) {
		        if (del != null)
		            del(name == null ? Error.GROUP_DOES_NOT_EXISTS : Error.NONE);
		        return;
		    }

            if (!Manager.IsOnline)
				return;

			UnityEngine.Debug.Log("Unregister");

			Manager.Instance.ProtoGroup.RequestUnregister(name, delegate(string n, PayloadGroup group, Error error) {
				UnityEngine.Debug.Log("Unregister callback: " + error);
				if (error == Error.NONE)
				{
					mInstances.Remove(name);
				}

				if (del != null)
				{
                    del(error);
				}
			});
		}
		#endregion Class Methods

		/// <summary>
		/// Unlike the PayloadGroup overload, props is always passed on to SetProps, which ignores
		/// null.
		/// </summary>
		public void Update(InfoGroup group, byte[] props, byte[] profile)
		{
			// Whoo!  Now we have data, so let's munge it all into place.
			if (group != null)
			{
				pInfo = group as InfoGroup;
			}

			if (profile != null)
			{
				Profile = Manager.Driver.Deserialize(Category.GROUP, "profile", profile);
			}

			SetProps(props);
		}

		/// <summary>
		/// Only parts present in the payload overwrite the current state, so a partial payload
		/// keeps the earlier info, profile and props.
		/// </summary>
		public void Update(PayloadGroup group)
		{
			if (group.Base != null)
			{
				pInfo = group.Base;
			}

			if (group.Profile != null)
			{
				Profile = Manager.Driver.Deserialize(Category.GROUP, "profile", group.Profile);
			}

			if (group.Props != null)
			{
				SetProps(group.Props);
			}
		}

		public void ScriptRequest<T1, T2>(string type, T1 args, ReqTypeDel<T2> del) where T1 : class where T2 : class
		{
			Group.ScriptRequest(Name, type, args, del);
		}

		public void ScriptMessage<T1>(string type, T1 args) where T1 : class
		{
			Group.ScriptMessage(Name, type, args);
		}

        public object Property(string key)
        {
            object o = null;
            if (pGroupProps != null)
                o = pGroupProps[key];
            return o;
        }

        /// <summary>
        /// Walks nested dictionaries: key "stats" with idxs ["a","b"] returns
        /// props["stats"]["a"]["b"]. The top value must be a HybridDictionary, or the result is
        /// null even with empty idxs; a missing key or a non-dictionary partway along also gives
        /// null.
        /// </summary>
        public object Property(string key, string[] idxs)
        {
            object o = null;
            if (pGroupProps != null)
            {
                o = pGroupProps[key] as HybridDictionary;
                for (int i = 0, l = idxs.Length; i < l && o != null; ++i)
                {
                    string si = idxs[i];
                    o = o is HybridDictionary ? ((HybridDictionary)o)[si] : null;
                }
            }
            return o;
        }

        public object Property(string key, List<string> idxs)
        {
            object o = null;
            if (pGroupProps != null) {
                o = pGroupProps[key] as HybridDictionary;
                for (int i = 0, l = idxs.Count; i < l && o != null; ++i)
                {
                    string si = idxs[i];
                    o = o is HybridDictionary ? ((HybridDictionary)o)[si] : null;
                }
            }
            return o;
        }

		/// <summary>
		/// The stored value is cast directly to T, so a value of another type throws
		/// InvalidCastException; only a missing key returns defaultValue.
		/// </summary>
		public T Property<T>(string key, T defaultValue)
		{
			if (pGroupProps != null && pGroupProps.Contains(key))
			{
				return (T)pGroupProps[key];
			}
			else
			{
				return defaultValue;
			}
		}

		#endregion Methods

		#region Special Getters/Setters

		/// <summary>
		/// These getters dereference pInfo, which stays null if the constructing payload had no
		/// Base.
		/// </summary>
		public string Name { get { return pInfo.Name; } }

		public List<Int64> Members { get { return pInfo.Members; } }

		public int Rank { get { return pInfo.Rank; } }

		public string Status { get { return pInfo.Status; } }

		public string Type { get { return pInfo.Type; } }

		public GroupMode Mode { get { return pInfo.Mode; } }

		#endregion Special Getters/Setters

		/// <summary>
		/// The converted props are merged into the existing map by ProcessPropsMap, and its result
		/// replaces the field; null data leaves the map unchanged.
		/// </summary>
		private void SetProps(byte[] data)
		{
			if(data != null)
			{
				if (pGroupProps == null)
				{
					pGroupProps = new HybridDictionary();
				}
				pGroupProps = Utils.Convert.ProcessPropsMap(pGroupProps, Utils.Convert.ToProps(data));
			}
		}
	}
}
