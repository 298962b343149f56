/*
 * Sends game profile, script request and script message calls through the shared service manager,
 * and decodes the replies and server pushes that come back. Each request passes its callback to
 * Send, and the manager returns it as callbackArgs to OnReceive or OnError, where it is cast back
 * to the delegate matching the message type. Replies and errors are accepted only for types 601 to
 * 700. Pushed dispatch, update, shutdown and announcement messages are broadcast to every
 * IGameDelegate through Notify. A manager must be set, through the constructor or TransManager,
 * before any request is sent.
 */
using Thrift.Protocol;
using Thrift.Transport;
using System;
using Playground.Utils;
using Transport = Playground.Transport;

namespace Playground
{
namespace Protocol
{
    public class Game : Notifier<IGameDelegate>, IProtocol, Transport.IManagerDelegate
    {
        #region Callback_Delagates
        /// <summary>
        /// Profile callback; on failure both the game and the profile are null.
        /// </summary>
        public delegate void ReqGameProfileDel(InfoGame game, byte[] profile, Error err);
        /// <summary>
        /// Script request callback: gets the reply's type and data plus the current game state, or
        /// all nulls along with the error.
        /// </summary>
        public delegate void ReqGameScriptRequestDel(string type, byte[] results, InfoGame game, byte[] profile, Error err);
        #endregion

        private Transport.ServiceManager mTransManager;

        // don't use this constructor unless, createing a protocol to handle dispatching messages
        public Game() {
            mTransManager = null;
        }

        public Game(Transport.ServiceManager mgr) {
            mTransManager = mgr;
            mTransManager.Register(this);
        }

        public Transport.ServiceManager TransManager
        {
            get { return mTransManager; }
            // Unregisters from the previous manager before registering with the new one.
            set {
                if (TransManager != null) {
                    mTransManager.Unregister(this);
                }
                mTransManager = value;
                mTransManager.Register(this);
            }
        }

		public void RequestProfile(string type, ReqGameProfileDel del = null)
		{
			ReqGameProfile req = new ReqGameProfile();
            req.Type = type;
			TransManager.Send(CommType.REQ_GAME_PROFILE, req, del);
		}
		public void RequestScriptRequest(string type, byte[] data, ReqGameScriptRequestDel del = null)
		{
			ReqGameRequest req = new ReqGameRequest();
            req.Type = type;
            req.Data = data;
			TransManager.Send(CommType.REQ_GAME_REQUEST, req, del);
		}

        /// <summary>
        /// Fire-and-forget: a null callback is sent, so nothing is matched to a reply.
        /// </summary>
        public void RequestScriptMessage(string type, byte[] data=null)
        {
            ReqGameMessage req = new ReqGameMessage();
            req.Type = type;
            req.Data = data;
            TransManager.Send(CommType.MSG_GAME_DISPATCH, req, null);
        }

        /// <summary>
        /// The range check comes before the Thrift buffer is built, so messages for other protocols
        /// return false without any decoding. The body is compact-encoded Thrift starting at
        /// offset.
        /// </summary>
        public bool OnReceive(int type, byte[] data, int offset, object callbackArgs)
        {
            if (!IsCommType(type)) {
                return false;
            }
            TMemoryBuffer tr_req   = new TMemoryBuffer(data, offset);
            TCompactProtocol tp_req = new TCompactProtocol(tr_req);
            bool ret = true;
            switch((CommType)type) {
                case CommType.RSP_GAME_PROFILE:
                    RspGameProfile rmsgprof = TMemoryBuffer.DeSerialize<RspGameProfile>(tp_req);
                    OnRequestProfile(rmsgprof, callbackArgs);
                break;
                case CommType.RSP_GAME_REQUEST:
                    RspGameRequest rmsgreq = TMemoryBuffer.DeSerialize<RspGameRequest>(tp_req);
                    OnRequestScriptRequest(rmsgreq, callbackArgs);
                    break;
                  
                // GAME_MSG_START carries a dispatch payload and is decoded as MsgGameDispatch.
                case CommType.GAME_MSG_START:
                    MsgGameDispatch msgdisp = TMemoryBuffer.DeSerialize<MsgGameDispatch>(tp_req);
                    OnMsgDispatch(msgdisp);
                break;
                case CommType.MSG_GAME_UPDATE:
                    MsgGameUpdate msgup = TMemoryBuffer.DeSerialize<MsgGameUpdate>(tp_req);
                    OnMsgUpdate(msgup);
                break;
                case CommType.MSG_GAME_SHUTDOWN:
                    MsgGameShutdown msgshut =  TMemoryBuffer.DeSerialize<MsgGameShutdown>(tp_req);
                    OnMsgShutdown(msgshut);
                break;
                case CommType.MSG_GAME_ANNOUNCEMENT:
                    MsgGameAnnouncement msgmotd = TMemoryBuffer.DeSerialize<MsgGameAnnouncement>(tp_req);
                    OnMsgAnnouncement(msgmotd);
                break;
                default:
                    ret = false;
                break;
            }
            return ret;
        }

		/// <summary>
		/// Only the two request types that carry callbacks report errors to them; other errors in
		/// this protocol's range are logged.
		/// </summary>
		public void OnError(int type, object cb, Error err)
		{
            if (!IsCommType(type)) {
                return;
            }
            switch ((CommType)type) {
                case CommType.REQ_GAME_PROFILE:
                    if (cb != null) {
                        ReqGameProfileDel del = (ReqGameProfileDel)cb;
                        del(null, null, err);
                    }
                    break;
                case CommType.REQ_GAME_REQUEST:
                    if (cb != null) {
                        ReqGameScriptRequestDel del = (ReqGameScriptRequestDel)cb;
                        del(null, null, null, null, err);
                    }
                    break;
                default:
                    UnityEngine.Debug.Log("Unhandled GameProtocol Error: " + (CommType)type);
                    break;
            }
		}

        private static bool IsCommType(int commType)
        {
            // Game types are 601 through 700.
            return (commType >= 601 && commType < 701);
        }

        /// <summary>
        /// On success the game's base info and profile are split out for the callback; otherwise
        /// both are null and the reply's error is passed on.
        /// </summary>
        private static void OnRequestProfile(RspGameProfile rsp, object cb)
        {
            if (cb != null) {
                ReqGameProfileDel del = (ReqGameProfileDel)cb;
                if (rsp.Results == Error.NONE) {
                    del(rsp.Game.Base, rsp.Game.Profile, Error.NONE);
                } else {
                    del(null, null, rsp.Results);
                }
            }
        }

        /// <summary>
        /// Same pattern as OnRequestProfile, with the reply's type and data added ahead of the game
        /// state.
        /// </summary>
        private static void OnRequestScriptRequest(RspGameRequest rsp, object cb)
        {
            if (cb != null) {
                ReqGameScriptRequestDel del = (ReqGameScriptRequestDel)cb;
                if (rsp.Results == Error.NONE) {
                    del(rsp.Type, rsp.Data, rsp.Game.Base, rsp.Game.Profile, Error.NONE);
                } else {
                    del(null, null, null, null, rsp.Results);
                }
            }
        }

        private void OnMsgDispatch(MsgGameDispatch msg) 
        {
            Notify(d=>d.OnGameDispatch(msg.Type, msg.Data));
        }

        private void OnMsgUpdate(MsgGameUpdate msg)
        {
            Notify(d=>d.OnGameUpdate(msg.Game.Base, msg.Game.Profile));
        }
        private void OnMsgShutdown(MsgGameShutdown msg)
        {
            Notify(d=>d.OnGameShuttingDown(msg.Reason, msg.Time));
        }
        private void OnMsgAnnouncement(MsgGameAnnouncement msg)
        {
            Notify(d=>d.OnGameAnnouncement(msg.Announcement));
        }
    }
}
}
