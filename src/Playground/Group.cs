/*
 * Client side of group calls over the shared service manager: creating a group, reading its
 * profile, syncing, registering or unregistering as a listener, script requests, script messages
 * and invites. Each call sends a Thrift request with its callback as context. OnReceive decodes
 * the compact-encoded reply for types 301 to 399 and casts that context back to the delegate
 * matching the reply type. Pushed group updates and dispatches go to every IGroupDelegate through
 * Notify. OnError does nothing, so callbacks fire only when a reply arrives.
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
    public class Group : Notifier<IGroupDelegate>, IProtocol, Transport.IManagerDelegate
    {
        #region Callback_Definitions
        /// <summary>
        /// Create callback: receives the group name, a player payload, the reply data and the
        /// result.
        /// </summary>
        public delegate void ReqGroupCreateDel(string name, PayloadPlayer player, byte[] data, Error err );
        public delegate void ReqGroupProfileDel(string name, PayloadGroup player, Error err );
        public delegate void ReqGroupRequestDel(string name, PayloadGroup group, string type, byte[] data, Error err );
        #endregion

        private Transport.ServiceManager mTransManager;

        /// <summary>
        /// Leaves mTransManager null; TransManager must be set before any request is sent.
        /// </summary>
        public Group() {}

        public Group(Transport.ServiceManager mgr) {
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

		public void RequestCreate(string name, string type, byte[] args, ReqGroupCreateDel del)
		{
			ReqGroupCreate req = new ReqGroupCreate(name);
            req.Type = type;
            req.Data = args;
			TransManager.Send(CommType.REQ_GROUP_CREATE, req, del);
		}

        /// <summary>
        /// Defaults the profile type to "public".
        /// </summary>
        public void RequestProfile(string name, ReqByteDel del) 
        {
            RequestProfile(name, "public", del);
        }

        /// <summary>
        /// The callback is a ReqByteDel because OnGroupProfile hands back the raw profile bytes
        /// rather than a decoded group.
        /// </summary>
        public void RequestProfile(string name, string type, ReqByteDel del) 
        {
            ReqGroupProfile req = new ReqGroupProfile();
            req.Name = name;
            req.Type = type;
            TransManager.Send(CommType.REQ_GROUP_PROFILE, req, del);
        }

		/// <summary>
		/// Sync and listener registration replies both deliver the group payload through
		/// ReqGroupProfileDel.
		/// </summary>
		public void RequestSync(string name, ReqGroupProfileDel del)
		{
			ReqGroupSync req = new ReqGroupSync(name);
			TransManager.Send(CommType.REQ_GROUP_SYNC, req, del);
		}
		public void RequestRegister(string name, ReqGroupProfileDel del)
		{
			ReqGroupListenerRegister req = new ReqGroupListenerRegister(name);
			TransManager.Send(CommType.REQ_GROUP_LISTENER_REGISTER, req, del);
		}
		/// <summary>
		/// Stops the group's updates to this player.
		/// </summary>
		public void RequestUnregister(string name, ReqGroupProfileDel del)
		{
			ReqGroupListenerRegister req = new ReqGroupListenerRegister(name);
			TransManager.Send(CommType.REQ_GROUP_LISTENER_UNREGISTER, req, del);
		}
		/// <summary>
		/// The reply goes to OnGroupRequest, which passes back the group along with the reply's
		/// type and data.
		/// </summary>
		public void RequestScriptRequest(string name, string type, byte[] args, ReqGroupRequestDel del)
        {
			ReqGroupRequest req = new ReqGroupRequest(name, type);
            req.Data = args;
			TransManager.Send(CommType.REQ_GROUP_REQUEST, req, del);
        }

        public void RequestScriptMessage(string name, string type, byte[] args)
        {
            ReqGroupMessage req = new ReqGroupMessage(name, type);
            req.Data = args;
            // don't send a reference just send null
            TransManager.Send(CommType.MSG_GROUP_DISPATCH, req, null);
        }
        /// <summary>
        /// Invites the given player key to the group; the RSP_GROUP_INVITE reply calls del with
        /// just the result.
        /// </summary>
        public void RequestScriptInvite(string name, long pKey, byte[] args, ReqDel del)
        {
            ReqGroupInvite req = new ReqGroupInvite(name, pKey);
            req.Data = args;
            TransManager.Send(CommType.MSG_GROUP_INVITE, req, del);
        }
        /// <summary>
        /// Each reply casts callbackArgs to the delegate type its request method passed, so sending
        /// a different delegate type for a request would throw InvalidCastException here.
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
                
                case CommType.RSP_GROUP_CREATE:
                    RspGroupCreate rmsgcre = TMemoryBuffer.DeSerialize<RspGroupCreate>(tp_req);
                    OnGroupCreate(rmsgcre, callbackArgs);
                break;
                case CommType.RSP_GROUP_PROFILE:
                    RspGroupProfile rmsgprof = TMemoryBuffer.DeSerialize<RspGroupProfile>(tp_req);
                    OnGroupProfile(rmsgprof, callbackArgs);
                    break;
                case CommType.RSP_GROUP_SYNC:
                    RspGroupSync rmsgsync = TMemoryBuffer.DeSerialize<RspGroupSync>(tp_req);
                    OnGroupSync(rmsgsync, callbackArgs);
                break;
                case CommType.RSP_GROUP_REQUEST:
                    RspGroupRequest rmsgreq = TMemoryBuffer.DeSerialize<RspGroupRequest>(tp_req);
                    OnGroupRequest(rmsgreq, callbackArgs);
                break;
                // Accepted and reported as handled, but its body is not decoded.
                case CommType.RSP_GROUP_MESSAGE:
                break;
                case CommType.RSP_GROUP_INVITE:
                    RspGroupInvite rmsginv = TMemoryBuffer.DeSerialize<RspGroupInvite>(tp_req);
                    OnGroupInvite(rmsginv, callbackArgs);
				break;
				case CommType.RSP_GROUP_LISTENER_REGISTER:
					RspGroupListenerRegister rmsgreg = TMemoryBuffer.DeSerialize<RspGroupListenerRegister>(tp_req);
					OnGroupListenerRegister(rmsgreg, callbackArgs);
				break;
				case CommType.RSP_GROUP_LISTENER_UNREGISTER:
					RspGroupListenerUnregister rmsgunreg = TMemoryBuffer.DeSerialize<RspGroupListenerUnregister>(tp_req);
					OnGroupListenerUnregister(rmsgunreg, callbackArgs);
				break;
                // GROUP_MSG_START carries a group update push.
                case CommType.GROUP_MSG_START:
                    MsgGroupUpdate msgup = TMemoryBuffer.DeSerialize<MsgGroupUpdate>(tp_req);
                    OnGroupUpdate(msgup);
				break;
                case CommType.MSG_GROUP_DISPATCH: {
                    MsgGroupDispatch msgdisp = TMemoryBuffer.DeSerialize<MsgGroupDispatch>(tp_req);
                    OnGroupDispatch(msgdisp);
                    }
                    break;
                default:
                    ret = false;
                break;
            }
            return ret;
        }

		/// <summary>
		/// Empty, so failures for group requests never reach their callbacks through this path.
		/// </summary>
		public void OnError(int type, object cb, Error err) 
		{ 
		}


        private void OnGroupCreate(RspGroupCreate rsp, object cb)
        {
            if (cb != null) {
                ReqGroupCreateDel del = (ReqGroupCreateDel)cb;
                del(rsp.Name, rsp.Player, rsp.Data, rsp.Results);
            }
        }

        private void OnGroupProfile(RspGroupProfile rsp, object cb)
        {
            if (cb != null) {
                ReqByteDel del = (ReqByteDel)cb;
                del(rsp.Data, rsp.Results);
            }
        }

        private void OnGroupSync(RspGroupSync rsp, object cb)
        {
            if (cb != null) {
                ReqGroupProfileDel del = (ReqGroupProfileDel)cb;
                del(rsp.Name, rsp.Group, rsp.Results);
            }
        }

		private void OnGroupListenerRegister(RspGroupListenerRegister rsp, object cb)
		{
            if (cb != null) {
                ReqGroupProfileDel del = (ReqGroupProfileDel)cb;
                del(rsp.Name, rsp.Group, rsp.Results);
            }
        }

		private void OnGroupListenerUnregister(RspGroupListenerUnregister rsp, object cb)
		{
            if (cb != null) {
                ReqGroupProfileDel del = (ReqGroupProfileDel)cb;
                // Unregistration carries no group payload, so null is passed in its place.
                del(rsp.Name, null, rsp.Results);
            }
        }

        private void OnGroupRequest(RspGroupRequest rsp, object cb)
        {
            if (cb != null) {
                ReqGroupRequestDel del = (ReqGroupRequestDel)cb;
                del(rsp.Name, rsp.Group, rsp.Type, rsp.Data, rsp.Results);
            }
        }

        private void OnGroupInvite(RspGroupInvite rsp, object cb)
        {
            if (cb != null) {
                ReqDel del = (ReqDel)cb;
                del(rsp.Results);
            }
        }

        private void OnGroupUpdate(MsgGroupUpdate msg)
        {
            // Splits the pushed group into base, props, type and profile for listeners.
            Notify(d=> d.OnGroupUpdate(msg.Name, msg.Group.Base, msg.Group.Props, msg.Group.Type, msg.Group.Profile));
        }

        private void OnGroupDispatch(MsgGroupDispatch msg)
        {
            Notify(d=> d.OnGroupDispatch(msg.Name, msg.Type, msg.Data));
        }

        private static bool IsCommType(int commType)
        {
            // Group types are 301 through 399; 400 is excluded.
            return commType > 300 && commType < 400;
        }
    }
}
}
