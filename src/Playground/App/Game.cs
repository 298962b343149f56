/*
 * Keeps the app-side copy of the game's info and deserialized profile, and raises OnGameUpdated to
 * IGameDelegate listeners when they change. Sync, ScriptRequest and server pushes all pass
 * returned data through Update, which reports whether anything arrived; listeners are notified
 * only then. ScriptMessage sends without waiting for a reply. Each instance registers itself with
 * Manager.Instance.ProtoGame on construction, so Manager.Instance must exist first.
 */
using System;
using UnityEngine;

using Playground.Utils;

using ProtoGameExternal = Playground.Protocol.Game;
using Playground.Protocol;

namespace Playground.App
{
	public class Game: Notifier<IGameDelegate>, Protocol.IGameDelegate
	{
        # region Local Data
        public InfoGame Info { get; set; }
		public object Profile { get; set; }
        public string Version { get; set; }
        #endregion

        # region Instanced Methods

        public Game ()
		{
			Manager.Instance.ProtoGame.Register(this);
		}

		public Game (InfoGame game, byte[] profile)
		{
			Manager.Instance.ProtoGame.Register(this);
			Update(game, profile);
		}
			
		/// <summary>
		/// Update is applied to whatever the "public" profile reply carries, even alongside an
		/// error, since it ignores null parts. The caller's del runs before listeners are notified.
		/// </summary>
		public void Sync(ReqDel del = null)
		{
			Game self = this;

            Manager.Instance.ProtoGame.RequestProfile("public", delegate(InfoGame game, byte[] profile, Error err)
            {
                bool hasUpdated = self.Update(game, profile);

                if (del != null)
                    del(err);

                if (hasUpdated)
                    self.Notify(delegate (IGameDelegate d) {
                        d.OnGameUpdated(self);
                    });
            });
		}
				
		/// <summary>
		/// Only a successful reply is applied; a failure is dropped because this overload has no
		/// callback.
		/// </summary>
		public void ScriptRequest(string type)
		{
			Game self = this;

			Manager.Instance.ProtoGame.RequestScriptRequest(type, null, delegate(string typeOut, byte[] dataOut, InfoGame gameOut, byte[] profileOut, Error err){
				if (err == Error.NONE)
				{
					bool hasUpdated = self.Update(gameOut, profileOut);

					if (hasUpdated)
						self.Notify(delegate (IGameDelegate d) {
							d.OnGameUpdated(self);
						});
				}
			});
		}

		/// <summary>
		/// The reply data is deserialized under the type name the server returned (typeOut). On
		/// failure, del instead gets the type originally requested and null. The caller's del runs
		/// before OnGameUpdated.
		/// </summary>
		public void ScriptRequest<T>(string type, ReqScriptRequestDel<T> del) where T : class
		{
			Game self = this;

			Manager.Instance.ProtoGame.RequestScriptRequest(type, null, delegate(string typeOut, byte[] dataOut, InfoGame gameOut, byte[] profileOut, Error err){
				if (err == Error.NONE)
				{
					bool hasUpdated = self.Update(gameOut, profileOut);
					T obj = Manager.Driver.Deserialize<T>(Category.GAME, typeOut, dataOut);

					del(typeOut, obj, err);

					if (hasUpdated)
						self.Notify(delegate (IGameDelegate d) {
							d.OnGameUpdated(self);
						});
				}
				else
				{
					del(type, null, err);
				}
			});
		}

		/// <summary>
		/// The args are serialized before sending; like the untyped overload, errors are not
		/// reported.
		/// </summary>
		public void ScriptRequest<T>(string type, T args) where T : class
		{
			Game self = this;

			byte[] argsData = Manager.Driver.Serialize<T>(args);

			Manager.Instance.ProtoGame.RequestScriptRequest(type, argsData, delegate(string typeOut, byte[] dataOut, InfoGame gameOut, byte[] profileOut, Error err){
				if (err == Error.NONE)
				{
					bool hasUpdated = self.Update(gameOut, profileOut);

					if (hasUpdated)
						self.Notify(delegate (IGameDelegate d) {
							d.OnGameUpdated(self);
						});
				}
			});
		}

		public void ScriptRequest<T1, T2>(string type, T1 args, ReqScriptRequestDel<T2> del) where T1 : class where T2 : class
		{
			Game self = this;

			byte[] argsData = Manager.Driver.Serialize<T1>(args);

			Manager.Instance.ProtoGame.RequestScriptRequest(type, argsData, delegate(string typeOut, byte[] dataOut, InfoGame gameOut, byte[] profileOut, Error err){
				if (err == Error.NONE)
				{
					bool hasUpdated = self.Update(gameOut, profileOut);
					T2 obj = Manager.Driver.Deserialize<T2>(Category.GAME, typeOut, dataOut);

					del(typeOut, obj, err);

					if (hasUpdated)
						self.Notify(delegate (IGameDelegate d) {
							d.OnGameUpdated(self);
						});
				}
				else
				{
					del(type, null, err);
				}
			});
		}

		public void ScriptMessage(string type)
		{
			Manager.Instance.ProtoGame.RequestScriptMessage(type, null);
		}
			
		public void ScriptMessage<T>(string type, T args)
		{
			byte[] argsData = Manager.Driver.Serialize<T>(args);

			Manager.Instance.ProtoGame.RequestScriptMessage(type, argsData);
		}
		#endregion

		#region Class Methods

		/// <summary>
		/// Returns true if either part was present. Info is replaced as a whole, and Profile is
		/// deserialized as the GAME "profile" type. Example: (info, null) gives true and replaces
		/// Info but keeps the old Profile; (null, null) gives false, so callers send no
		/// notification.
		/// </summary>
		public bool Update(InfoGame info, byte[] profile)
		{
			var hasUpdated = false;

			// Whoo!  Now we have data, so let's munge it all into place.
			if (info != null)
			{
				this.Info = info;

				hasUpdated = true;
			}
			if (profile != null)
			{
				this.Profile = Manager.Driver.Deserialize(Category.GAME, "profile", profile);
				hasUpdated = true;
			}

			return hasUpdated;
		}

        #endregion Class Methods

        #region Events
        public void OnGameShuttingDown(string msg, long time)
        {
            Notify(delegate (IGameDelegate d) {
                d.OnGameShuttingDown(msg, time);
            });
        }

        public void OnGameAnnouncement(string msg)
        {
            // Null announcements are dropped without notification.
            if (msg != null)
            {
                Notify(delegate (IGameDelegate d) {
                    d.OnGameAnnouncement(msg);
                });
            }
        }

		public void OnGameDispatch(string type, byte[] data)
        {
		    // When a push carries no data, listeners receive null args; otherwise the type name
		    // chooses how the data is deserialized.
		    object args = null;
		    if(data != null)
		    {
		        args = Manager.Driver.Deserialize(Category.GAME, type, data);
		    }

		    Notify(delegate (IGameDelegate d) {
				d.OnGameDispatch(type, args);
			});
		}

		public void OnGameUpdate(InfoGame info, byte[] data)
		{
			if (Update(info, data))
			{
				Notify(
					delegate (IGameDelegate d) {
						d.OnGameUpdated(this);
					}
				);
			}
		}
        #endregion
    }
}
