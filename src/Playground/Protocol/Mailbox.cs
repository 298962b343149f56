/*
 * Sends mailbox requests (load, send, delete, execute and fetch body) through a ServiceManager and
 * turns the replies into calls on the caller's delegate. Requests go out even when no delegate is
 * given, and the reply and error handlers then skip the callback when it is null. OnReceive
 * accepts type codes 701 to 800, decodes each payload with Thrift's compact protocol and
 * dispatches it. The MAILBOX_MSG_START code carries an update that nobody requested; instead of
 * going to a callback, it is handed to Notify on the Notifier base for its IMailboxDelegate
 * listeners. OnError calls the request's delegate with null payloads and the error.
 */
using System;
using System.Text;
using System.Collections.Generic;
using Playground.Transport;
using Playground.Utils;
using Thrift.Protocol;
using Thrift.Transport;

namespace Playground.Protocol
{
	public class Mailbox : Notifier<IMailboxDelegate>, IProtocol, IManagerDelegate
	{
		public delegate void ReqMailLoadDel (InfoMailbox box, Error err);

		public delegate void ReqMailBodyDel (string message, byte[] data, Error err);

		/// <summary>
		/// On success the first five arguments come from the reply's Player fields and data from
		/// the reply itself; on error all six are null.
		/// </summary>
		public delegate void ReqMailExecDel (InfoPlayer infoPlayer, byte[] props, byte[] profile, List<string> groups, List<string> areas, byte[] data, Error err);

		/// <summary>
		/// Null after the parameterless constructor, so TransManager must be assigned before any
		/// Request call.
		/// </summary>
		private ServiceManager mTransManager;

		public Mailbox()
		{
			mTransManager = null;
		}

		public Mailbox(ServiceManager mgr)
		{
			mTransManager = mgr;
			mTransManager.Register(this);
		}

		public ServiceManager TransManager {
			get { return mTransManager; }
			set {
                // Leaves the old manager before joining the new one; value must be non-null, since
                // Register is called on it.
                if (TransManager != null) {
				    mTransManager.Unregister(this);
				}
				mTransManager = value;
				mTransManager.Register(this);
			}
		}


		public void RequestLoad (ReqMailLoadDel del = null)
		{
			ReqMailbox req = new ReqMailbox ();
			TransManager.Send ((int)CommType.REQ_MAILBOX, req, del);
		}

		public void RequestSend (long to, string title, string message, string data, int expires, List<string> tags, ReqDel del = null)
		{
			// data is encoded as UTF-8 before it goes to the byte[] overload, so it must not be
			// null: Encoding.GetBytes throws on a null string.
			RequestSend (to, title, message, Encoding.UTF8.GetBytes (data), expires, tags, del);
		}

		public void RequestSend (long to, string title, string message, byte[] data, int expires, List<string> tags, ReqDel del = null)
		{
			ReqMailSend req = new ReqMailSend (to);
		    req.Title = title;
			req.Message = message;
			req.Data = data;
			req.Expires = expires;
			req.Tags = tags;
			req.Tags = tags;
			TransManager.Send ((int)CommType.REQ_MAIL_SEND, req, del);
		}

		public void RequestDelete (long mailKey, ReqDel del = null)
		{
			ReqMailDelete req = new ReqMailDelete (mailKey);
			TransManager.Send ((int)CommType.REQ_MAIL_DELETE, req, del);
		}

		public void RequestExecute (long mailKey, ReqMailExecDel del = null)
		{
			// The cast selects the byte[] overload. A bare null literal would be ambiguous between
			// the string and byte[] overloads and would not compile.
			RequestExecute (mailKey, (byte[])null, del);
		}
		
		public void RequestExecute (long mailKey, string data, ReqMailExecDel del = null)
		{
			// data must be non-null for the UTF-8 encoding; use the overload without data to send
			// none.
			RequestExecute (mailKey, Encoding.UTF8.GetBytes (data), del);
		}

		public void RequestExecute (long mailKey, byte[] data, ReqMailExecDel del = null)
        {
			ReqMailExecute req = new ReqMailExecute (mailKey);
			req.Data = data;
			TransManager.Send ((int)CommType.REQ_MAIL_EXECUTE, req, del);
		}

		public void RequestMailBody (long mailKey, ReqMailBodyDel del = null)
		{
			ReqMailBody req = new ReqMailBody (mailKey);
			TransManager.Send ((int)CommType.REQ_MAIL_BODY, req, del);
		}


		public bool OnReceive (int type, byte[] data, int offset, object callbackArgs)
		{
			if (false == IsCommType (type)) {
				return false;
			}
			// Decoding starts at offset inside data.
			TMemoryBuffer trans = new TMemoryBuffer (data, offset);
			TCompactProtocol protocol = new TCompactProtocol (trans);

			bool bRet = true;
			switch ((CommType)type) {
			case CommType.RSP_MAILBOX: {
					RspMailbox rsp = (RspMailbox)TMemoryBuffer.DeSerialize<RspMailbox> (protocol);
					OnReqMailbox (rsp, callbackArgs);
				}
				break;
			case CommType.RSP_MAIL_BODY: {
					RspMailBody rsp = (RspMailBody)TMemoryBuffer.DeSerialize<RspMailBody> (protocol);
					OnReqMailBody (rsp, callbackArgs);
				}
				break;
			case CommType.RSP_MAIL_SEND: {
					RspMailSend rsp = (RspMailSend)TMemoryBuffer.DeSerialize<RspMailSend> (protocol);
					OnReqMailSend (rsp, callbackArgs);
				}
				break;
			case CommType.RSP_MAIL_EXECUTE: {
					RspMailExecute rsp = (RspMailExecute)TMemoryBuffer.DeSerialize<RspMailExecute> (protocol);
					OnReqMailExecute (rsp, callbackArgs);
				}
				break;
			case CommType.RSP_MAIL_DELETE: {
					RspMailDelete rsp = (RspMailDelete)TMemoryBuffer.DeSerialize<RspMailDelete> (protocol);
					OnReqMailDelete (rsp, callbackArgs);
				}
				break;
			// The update message answers no request, so callbackArgs is not used here.
			case CommType.MAILBOX_MSG_START: {
					MsgMailboxUpdate msg = (MsgMailboxUpdate)TMemoryBuffer.DeSerialize<MsgMailboxUpdate> (protocol);
					OnMsgMailboxUpdate (msg);
				}
				break;
			default:
				// This also covers in-range codes that have no case here, which then return false.
				bRet = false;
				break;
			}
			return bRet;
		}

		public void OnError (int type, object cb, Error err)
		{
			if (IsCommType (type) == false) {
				return;
			}
			switch ((CommType)type) {
			case CommType.REQ_MAILBOX: {
					if (cb != null) {
						ReqMailLoadDel del = (ReqMailLoadDel)cb;
						del (null, err);
					}
				}
				break;
			case CommType.REQ_MAIL_BODY: {
					if (cb != null) {
						ReqMailBodyDel del = (ReqMailBodyDel)cb;
						// Message and data are both null on failure.
						del (null, null, err);
					}
				}
				break;
			case CommType.REQ_MAIL_SEND: {
					if (cb != null) {
						ReqDel del = (ReqDel)cb;
						del(err);
					}
				}
				break;
			case CommType.REQ_MAIL_EXECUTE: {
					if (cb != null) {
						ReqMailExecDel del = (ReqMailExecDel)cb;
						del (null, null, null, null, null, null, err);
					}
				}
				break;
			case CommType.REQ_MAIL_DELETE: {
					if (cb != null) {
						ReqDel del = (ReqDel)cb;
						del(err);
					}
				}
				break;
			default:
				UnityEngine.Debug.Log ("Unhandled MailboxProtocol Error: " + (CommType)type);
				break;
			}
		}

		static bool IsCommType (int commType)
		{
			// Accepts 701 through 800 inclusive. For example, 800 gives true, while 700 and 801
			// give false.
			return false == ((commType < 701) || (commType >= 801));
		}

		static void OnReqMailbox (RspMailbox rsp, object callback)
		{
			if (callback != null) {
				ReqMailLoadDel del = (ReqMailLoadDel)callback;
				del (rsp.Mailbox, rsp.Results);
			}
		}

		static void OnReqMailBody (RspMailBody rsp, object callback)
		{
			if (callback != null) {
				ReqMailBodyDel del = (ReqMailBodyDel)callback;
				// On a failed result the Body is never read, and the callback gets nulls plus the
				// error.
				if (rsp.Results != Error.NONE) {
					del (null, null, rsp.Results);
				} else {
					del (rsp.Body.Message, rsp.Body.Data, Error.NONE);
				}
			}
		}

		static void OnReqMailSend (RspMailSend rsp, object callback)
		{
			if (callback != null) {
				ReqDel del = (ReqDel)callback;
				del(rsp.Results);
			}
		}

		static void OnReqMailExecute (RspMailExecute rsp, object callback)
		{
			if (callback != null) {
				ReqMailExecDel del = (ReqMailExecDel)callback;
				// The Player fields are read only when the result is Error.NONE.
				if (rsp.Results != Error.NONE) {
					del (null, null, null, null, null, null, rsp.Results);
				} else {
					del (rsp.Player.Base, rsp.Player.Props, rsp.Player.Profile, rsp.Player.Groups, rsp.Player.Areas, rsp.Data, Error.NONE);
				}
			}
		}

		static void OnReqMailDelete (RspMailDelete rsp, object callback)
		{
			if (callback != null) {
				ReqDel del = (ReqDel)callback;
				del(rsp.Results);
			}
		}


		private void OnMsgMailboxUpdate (MsgMailboxUpdate msg)
		{
			// Only NEW and EXPIRED reach the listeners; any other update type is dropped without
			// notice.
			switch (msg.Type) {
			case MailboxUpdateType.NEW:
				// New mail hands over the message header, while expiry below passes only the mail
				// key.
				Notify ((IMailboxDelegate d) => { d.OnMailReceived (msg.Head); });
				break;
			case MailboxUpdateType.EXPIRED:
				Notify ((IMailboxDelegate d) => { d.OnMailExpired (msg.MailKey); });
				break;
			}
		}
	}
}
