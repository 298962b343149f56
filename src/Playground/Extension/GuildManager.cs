/*
 * Keeps one client-side view of the player's guild: Init, when online, creates the singleton,
 * subscribes to asset updates and asks the "guild" script for the player's guild name. A returned
 * name is registered as a group, wrapped in a Guild model, and its tuning package is downloaded;
 * isReady turns true only after both registration (tracked) and a successful tuning load
 * (hasData). Creating or joining a guild re-runs the same registration on success, while leaving
 * clears the model and unregisters. The optional GuildInited callback travels down this chain and
 * receives the first error or the final load result.
 */
using Playground;
using Playground.App;
using UnityEngine;
using MsgPack;
using MsgPack.Serialization;

namespace Playground.Extension
{
	public class GuildManager : IPlayerDelegate
	{
		private static GuildManager mInstance = null;

		private Group guildGroup;
		private bool hasData = false;
		private bool tracked = false;
		
		/// <summary>
		/// Returns null, after logging a warning, until Init has created the instance, so callers
		/// should check isReady or null first.
		/// </summary>
		public static GuildManager Instance { get {
				if (mInstance == null) {
					Debug.LogWarning ("[Playground.Guild] Attempting to access GuildManager without Initing it.");
				}
				return mInstance;
		}}

		public Guild guild { get; private set; }

		public delegate void GuildInited(Playground.Error err);
		
		public string guildName { get { return guild != null ? guild.name : string.Empty; } }
		
		public static bool isReady { get { return mInstance != null && mInstance.hasData && mInstance.tracked; } }

		private static string sPackageName = "guild";
		private static string sAssetName = "guild";




		/* --------------- Group callbacks */

		public void OnGroupUpdated(string name)
		{
			// Updates for any other group name are ignored; only the current guild's model is
			// refreshed.
			if( guild != null && guild.name == name )
			{
				guild.Update();
			}
		}
		
		public void OnGroupDispatch(string name, string type, object data) {}



		/* ---------------- IPlayerDelegate Implementation */
		
		/*
		 * Playground.IPlayerDelegate
		 */
		public void OnPlayerUpdated() {}
		
		/*
		 * Playground.IPlayerDelegate
		 */
		public void OnPlayerReset() {}
		
		/*
		 * Playground.IPlayerDelegate
		 */
		public void OnPlayerDispatch(string type, object data) {}


		/* -------------- Class Implementation */


		/*
		 * Instatiate the singleton
		 */
		public static void Init( GuildInited callback = null)
		{
			// When offline, Init returns without creating the instance or invoking the callback,
			// so the callback never fires in that case.
			if (!Manager.IsOnline) {
				Debug.LogWarning ("[Playground.Guild] Unable to init, not connected");
				return;
			}
			// Later calls do nothing and their callback is dropped, which keeps the asset-update
			// handler subscribed only once.
			if (mInstance == null) {
				mInstance = new GuildManager();

				Manager.OnAssetUpdate += mInstance.HandlePackageUpdated;

				mInstance.TrackGuildGroup( callback );
			}
		}

		/*
		 * Check if we're in a specific guild
		 */
		public bool IsInGuild(string guildName)
		{
			return IsInGuild () && guild.name == guildName;
		}

		public bool IsInGuild()
		{
			return guild != null;
		}

		/*
		 * Get the Guild Model
		 */
		public Guild GetGuild()
		{
			return guild;
		}
	

		private void HandlePackageUpdated(string packageName)
		{
			// Tuning is fetched again only when the guild package changes and a guild model
			// exists; no callback is passed on this path.
			if (packageName == sPackageName && guild != null) {
				DownloadPackage();
			}
		}
		
		private void DownloadPackage(GuildInited callback = null)
		{
			App.Assets.Load (sPackageName, (err) => {
				if(err == Error.OK)
				{
					// The "guild" asset inside the "guild" package is read raw and deserialized,
					// and the cast expects its root to be a map.
					var dict = (MessagePackObjectDictionary)Manager.Driver.Deserialize(App.Assets.LoadStreamRaw(sPackageName, sAssetName));
					guild.UpdateTuning(dict);
					// Once set, hasData stays true, even after leaving the guild.
					hasData = true;
				}
				else
				{
					Debug.Log ("[Playground] Unable to load guild tuning package: " + err);
				}

				if(callback != null)
				{
					callback (err);
				}
			});
		}


		/*
		 * Attempts to track a group with the guild:<uid> naming convention
		 */
		private void TrackGuildGroup( GuildInited callback = null )
		{
			// get the guild name, we can attempt to register it
			var args = new MessagePackObjectDictionary();
			args.Add("cmd", "getGuildName");
			Manager.LocalPlayer.ScriptRequest<MessagePackObjectDictionary,MessagePackObjectDictionary>("guild", args, (type, results, err) => {
				if(err == Error.OK)
				{
					// An OK reply whose result is unsuccessful means the player has no guild: the
					// callback still receives OK, but isReady stays false.
					if(results .GetSuccess() )
					{
						string guildName =  results.GetData().AsString();
						ServerRegister( guildName, callback );
					}
					else
					{
						// Not in guild, but valid request
						Debug.Log ("Not in guild: " + results.GetResponse());
						if(callback != null)
						{
							callback (err);
						}
					}
				}
				else
				{
					Debug.LogError ("Unable to track guild groups: " + err);
					if(callback != null)
					{
						callback (err);
					}
				}
			});
		}

		// Make requests or do something in this particular guild
		public void GuildRequest(string type, ReqTypeDel<MessagePackObjectDictionary> del)
		{
			GuildRequest( type, new MessagePackObjectDictionary(), del);
		}

		public void GuildRequest(string type, MessagePackObjectDictionary args, ReqTypeDel<MessagePackObjectDictionary> del)
		{
			// The command is written into the caller's args dictionary, which therefore must not
			// already hold a "cmd" key.
			args.Add ("cmd", type);
			// The group is addressed by guildName, which is empty when no guild is held.
			Group.ScriptRequest(guildName, "guild", args, del);
		}
		
		// Create a new guild
		public void CreateGuild(string name, string displayName, bool isPublic, ReqTypeDel<MessagePackObjectDictionary> del)
		{
			CreateGuild (name, displayName, isPublic, new MessagePackObjectDictionary (), del);
		}

		public void CreateGuild(string name, string displayName, bool isPublic, MessagePackObjectDictionary args, ReqTypeDel<MessagePackObjectDictionary> del)
		{
			args.Add ("displayName", displayName);
			args.Add ("public", isPublic);

			// On success the new group is registered without a callback, so del runs right after
			// creation, before registration and the tuning download finish.
			Group.CreateRequest<MessagePackObjectDictionary, MessagePackObjectDictionary> (name, "guild", args, (results, err) => {
				if (err == Error.OK) {
					ServerRegister(name);
				} else {
					Debug.LogError ("[Playground.Guild] Unable to create guild: " + err);
				}
				del (results, err);
			});
		}


		private void ServerRegister( string guildName, GuildInited callback = null )
		{
			Group.Register (guildName, (err) => {
				if (err == Error.OK) {
					guildGroup = Group.Instance (guildName);

					tracked = true; // Group was registered

					guild = new Guild (guildGroup);

					DownloadPackage (callback);
				} else {
					Debug.LogError ("Unable to register guild (" + guildName + "): " + err);
					if(callback != null)
					{
						callback (err);
					}
				}
			});
		}

		
		// Make a join request
		public void JoinGuild(string name, ReqTypeDel<MessagePackObjectDictionary> del)
		{
			JoinGuild (name, null, del);
		}
		
		public void JoinGuild(string name, MessagePackObjectDictionary args, ReqTypeDel<MessagePackObjectDictionary> del)
		{
			Group.JoinRequest<MessagePackObjectDictionary, MessagePackObjectDictionary> (name, args, (results, err) => {
				// Registration runs only when both the transport and the server result succeed;
				// del then gets the original results paired with the registration or tuning error.
				if(err == Error.OK && results.GetSuccess())
				{
					// Join Succeeded - register with the server
					ServerRegister(name, (err2) => { del(results, err2); });
				}
				else
				{
					// Forward results & error
					del (results, err);
				}
			});
		}
		
		
		// Leave Request
		public void LeaveGuild(ReqTypeDel<MessagePackObjectDictionary> del)
		{
			LeaveGuild( new MessagePackObjectDictionary(), del);
		}
		
		public void LeaveGuild(MessagePackObjectDictionary args, ReqTypeDel<MessagePackObjectDictionary> del)
		{
			// Requires a current guild, because its name is read before the request is sent.
			string name = guild.name;
			Group.LeaveRequest<MessagePackObjectDictionary, MessagePackObjectDictionary> (name, args, (results, err) => {
				if(err == Error.OK)
				{
					// Leave Succeeded - unregister with the server
					guild = null;
					// The model was already cleared when the leave succeeded; tracked is reset
					// only if unregistering also succeeds, and del receives the unregister error.
					Group.Unregister(name, (err2) => {
						if(err2 == Error.OK)
						{
							tracked = false;
						}
						del(results, err2);
					});
				}
				else
				{
					// Forward results & error
					del (results, err);
				}
			});
		}
		
	}
}
