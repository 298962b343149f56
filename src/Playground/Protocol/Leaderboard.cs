/*
 * Wraps the leaderboard requests of a ServiceManager and turns the replies into calls on the
 * caller's delegate. Each Request method builds a request object, with booleans turned into 0/1
 * sbyte flags, and passes it to Send together with the delegate. Replies come back through
 * OnReceive, which takes only type codes 1000 to 1099, decodes the payload with Thrift's compact
 * protocol and routes it to a static handler; that handler casts callbackArgs back to the delegate
 * type of the matching request. Failures arrive through OnError, which calls the same delegate
 * with null data and the error. TransManager must be set before any request is made.
 */
using System.Collections.Generic;
using Playground.Transport;
using Thrift.Protocol;
using Thrift.Transport;

namespace Playground.Protocol
{
	public class Leaderboard : IProtocol, IManagerDelegate
	{
		/// <summary>
		/// On failure each of these delegates receives null in place of the data, together with the
		/// error (see OnError).
		/// </summary>
		public delegate void ReqLeaderboardsInfoDel (List<InfoLeaderboard> boards, Error err);

		public delegate void ReqLeaderboardInfoDel (InfoLeaderboard board, Error err);

		public delegate void ReqLeaderboardEntityInfoDel (LeaderboardEntity entity, Error err);

		public delegate void ReqLeaderboardQueryDel (List<LeaderboardEntity> entities, Error err);

		/// <summary>
		/// Manager this instance is registered with; it stays null after the parameterless
		/// constructor until TransManager is assigned, and until then any Request call with a
		/// delegate fails on TransManager.Send.
		/// </summary>
		private ServiceManager mTransManager;

		public Leaderboard()
		{
			mTransManager = null;
		}

		public Leaderboard(ServiceManager mgr)
		{
			mTransManager = mgr;
			mTransManager.Register(this);
		}

		public ServiceManager TransManager {
			get { return mTransManager; }
			set {
                // Unregisters from the previous manager before switching, so the instance is never
                // left registered with two managers at once. The new value must be non-null, since
                // Register is called on it straight away.
                if (TransManager != null) {
				    mTransManager.Unregister(this);
				}
				mTransManager = value;
				mTransManager.Register(this);
			}
		}

		public void RequestLeaderboardInfo (string name, ReqLeaderboardInfoDel del = null)
		{
			// With a null delegate the method does nothing and no request goes out; the same holds
			// for every Request method in this class.
			if (del != null) {
				TransManager.Send ((int)CommType.REQ_LEADERBOARD_INFO, new ReqLeaderboardInfo (name), del);
			}
		}

		public void RequestLeaderboardsInfo (ReqLeaderboardsInfoDel del = null)
		{
			if (del != null) {
				ReqLeaderboardList req = new ReqLeaderboardList ();
				TransManager.Send ((int)CommType.REQ_LEADERBOARD_LIST, req, del);
			}
		}

		public void RequestLeaderboardsInfo (string type, ReqLeaderboardsInfoDel del = null)
		{
			if (del != null) {
				ReqLeaderboardList req = new ReqLeaderboardList ();
				// Only this overload sets Type on the request; the parameterless overload leaves
				// it unset.
				req.Type = type;
				TransManager.Send ((int)CommType.REQ_LEADERBOARD_LIST, req, del);
			}
		}

		public void RequestLeaderboardEntityInfo (string name, string key, bool includeProfile, ReqLeaderboardEntityInfoDel del = null)
		{
			if (del != null) {
				// The wire format takes the profile switch as an sbyte: 1 for true, 0 for false.
				sbyte incProfile = 0;
				if (includeProfile) {
					incProfile = 1;
				}
				ReqLeaderboardMemberInfo req = new ReqLeaderboardMemberInfo (name, incProfile);
				// A string key goes into SKey, and the long overload below fills IKey instead;
				// each overload sets only one of the two.
				req.SKey = key;
				TransManager.Send ((int)CommType.REQ_LEADERBOARD_MEMBER_INFO, req, del);
			}
		}

		public void RequestLeaderboardEntityInfo (string name, long key, bool includeProfile, ReqLeaderboardEntityInfoDel del = null)
		{
			if (del != null) {
				sbyte incProfile = 0;
				if (includeProfile) {
					incProfile = 1;
				}
				ReqLeaderboardMemberInfo req = new ReqLeaderboardMemberInfo (name, incProfile);
				req.IKey = key;
				TransManager.Send ((int)CommType.REQ_LEADERBOARD_MEMBER_INFO, req, del);
			}
		}

		public void RequestLeaderboardQueryScore (string name, bool includeProfile, bool ascOrder, int start, int finish, ReqLeaderboardQueryDel del = null)
		{
			if (del != null) {
				sbyte incProfile = 0;
				sbyte setOrder = 0;
				if (includeProfile) {
					incProfile = 1;
				}
				if (ascOrder) {
					setOrder = 1;
				}
				// start goes through the constructor and finish is set afterwards. For example,
				// includeProfile false, ascOrder true, start 10 and finish 20 send the flags 0 and
				// 1 with the bounds 10 and 20.
				ReqLeaderboardMembersBetweenScores req = new ReqLeaderboardMembersBetweenScores (name, incProfile, setOrder, start);
				req.Finish = finish;
				TransManager.Send ((int)CommType.REQ_LEADERBOARD_MEMBERS_BETWEEN_SCORES, req, del);
			}
		}

		public void RequestLeaderboardQueryRank (string name, bool includeProfile, bool ascOrder, int start, int finish, ReqLeaderboardQueryDel del = null)
		{
			if (del != null) {
				sbyte incProfile = 0;
				sbyte setOrder = 0;
				if (includeProfile) {
					incProfile = 1;
				}
				if (ascOrder) {
					setOrder = 1;
				}
				ReqLeaderboardMembersBetweenRanks req = new ReqLeaderboardMembersBetweenRanks (name, incProfile, setOrder, start);
				req.Finish = finish;
				TransManager.Send ((int)CommType.REQ_LEADERBOARD_MEMBERS_BETWEEN_RANKS, req, del);
			}
		}

		public bool OnReceive (int type, byte[] data, int offset, object callbackArgs)
		{
			// Codes outside this protocol's range are rejected before any decoding, and false is
			// returned.
			if (false == IsCommType (type)) {
				return false;
			}
			// Reading begins at offset within data, so any bytes before offset are never decoded.
			TMemoryBuffer trans = new TMemoryBuffer (data, offset);
			TCompactProtocol protocol = new TCompactProtocol (trans);

			bool bRet = true;
			// Only RSP_ codes are decoded here. The matching REQ_ codes appear in OnError.
			switch ((CommType)type) {
			case CommType.RSP_LEADERBOARD_INFO:
				{
					RspLeaderboardInfo rsp = (RspLeaderboardInfo)TMemoryBuffer.DeSerialize<RspLeaderboardInfo> (protocol);
					OnRspLeaderboardInfo (rsp, callbackArgs); 
				}
				break;
			case CommType.RSP_LEADERBOARD_LIST:
				{
					RspLeaderboardList rsp = (RspLeaderboardList)TMemoryBuffer.DeSerialize<RspLeaderboardList> (protocol);
					OnRspLeaderboardList (rsp, callbackArgs); 
				}
				break;
			case CommType.RSP_LEADERBOARD_MEMBER_INFO:
				{
					RspLeaderboardMemberInfo rsp = (RspLeaderboardMemberInfo)TMemoryBuffer.DeSerialize<RspLeaderboardMemberInfo> (protocol);
					OnRspLeaderboardMemberInfo (rsp, callbackArgs); 
				}
				break;
			case CommType.RSP_LEADERBOARD_MEMBERS_BETWEEN_RANKS:
				{
					RspLeaderboardMembersBetweenRanks rsp = (RspLeaderboardMembersBetweenRanks)TMemoryBuffer.DeSerialize<RspLeaderboardMembersBetweenRanks> (protocol);
					OnRspLeaderboardMembersBetweenRanks (rsp, callbackArgs); 
				}
				break;
			case CommType.RSP_LEADERBOARD_MEMBERS_BETWEEN_SCORES:
				{
					RspLeaderboardMembersBetweenScores rsp = (RspLeaderboardMembersBetweenScores)TMemoryBuffer.DeSerialize<RspLeaderboardMembersBetweenScores> (protocol);
					OnRspLeaderboardMembersBetweenScores (rsp, callbackArgs); 
				}
				break;
			default:
				// A code inside the range that has no case still yields false, so true means a
				// reply was decoded and dispatched.
				bRet = false;
				break;
			}
			return bRet;
		}

		public void OnError (int type, object cb, Error err)
		{
			// Errors are keyed by the request code that was sent, and each case casts cb to the
			// delegate type that request used.
			if (IsCommType (type) == false) {
				return;
			}
			switch ((CommType)type) {
			case CommType.REQ_LEADERBOARD_INFO: {
					if (cb != null) {
						ReqLeaderboardInfoDel del = (ReqLeaderboardInfoDel)cb;
						del (null, err);
					}
				}
				break;
			case CommType.REQ_LEADERBOARD_LIST: {
					if (cb != null) {
						ReqLeaderboardsInfoDel del = (ReqLeaderboardsInfoDel)cb;
						del (null, err);
					}
				}
				break;
			case CommType.REQ_LEADERBOARD_MEMBER_INFO: {
					if (cb != null) {
						ReqLeaderboardEntityInfoDel del = (ReqLeaderboardEntityInfoDel)cb;
						del (null, err);
					}
				}
				break;
			case CommType.REQ_LEADERBOARD_MEMBERS_BETWEEN_RANKS: {
					if (cb != null) {
						ReqLeaderboardQueryDel del = (ReqLeaderboardQueryDel)cb;
						del (null, err);
					}
				}
				break;
			case CommType.REQ_LEADERBOARD_MEMBERS_BETWEEN_SCORES: {
					if (cb != null) {
						ReqLeaderboardQueryDel del = (ReqLeaderboardQueryDel)cb;
						del (null, err);
					}
				}
				break;
			default:
				UnityEngine.Debug.Log ("Unhandled LeaderboardProtocol Error: " + (CommType)type);
				break;
			}
		}

		/// <summary>
		/// Accepts 1000 through 1099 inclusive. For example, 1099 gives true, while 999 and 1100
		/// give false.
		/// </summary>
		static bool IsCommType (int commType)
		{
			return false == ((commType < 1000) || (commType >= 1100));
		}

		static void OnRspLeaderboardInfo (RspLeaderboardInfo rsp, object callback)
		{
			// The delegate is called without a null check; requests of this type are only sent
			// when a delegate was supplied.
			ReqLeaderboardInfoDel del = (ReqLeaderboardInfoDel)callback;
			del (rsp.Info, rsp.Results);
		}

		static void OnRspLeaderboardList (RspLeaderboardList rsp, object callback)
		{
			ReqLeaderboardsInfoDel del = (ReqLeaderboardsInfoDel)callback;
			if (del != null) {
				del (rsp.Boards, rsp.Results);
			}
		}

		static void OnRspLeaderboardMemberInfo (RspLeaderboardMemberInfo rsp, object callback)
		{
			ReqLeaderboardEntityInfoDel del = (ReqLeaderboardEntityInfoDel)callback;
			if (del != null) {
				del (rsp.Entity, rsp.Results);
			}
		}

		static void OnRspLeaderboardMembersBetweenRanks (RspLeaderboardMembersBetweenRanks rsp, object callback)
		{
			ReqLeaderboardQueryDel del = (ReqLeaderboardQueryDel)callback;
			if (del != null) {
				del (rsp.Entities, rsp.Results);
			}
		}

		static void OnRspLeaderboardMembersBetweenScores (RspLeaderboardMembersBetweenScores rsp, object callback)
		{
			ReqLeaderboardQueryDel del = (ReqLeaderboardQueryDel)callback;
			if (del != null) {
				del (rsp.Entities, rsp.Results);
			}
		}
	}
}
