/*
 * Declares the game-socket message bodies as ThriftStruct classes whose public fields are the wire
 * fields. Under the framing in ServiceManager, one such struct, encoded with TCompactProtocol,
 * follows each frame's four-byte header. The Info, Payload, Mail and entity types at the top nest
 * inside the Req, Rsp and Msg types below, which are grouped by topic. Many of them add a
 * constructor that fills only the leading fields and leaves the rest at their defaults.
 */
using System.Collections.Generic;
using Playground.Common;

// The game-socket messages, encoded by ThriftStruct: field ids follow the declaration order, so fields are only
// ever appended. Results is the Error code of a reply.
namespace Playground
{
	#region Shared
	public class InfoPlayer : ThriftStruct { public long PKey; public string Name; }
	public class InfoGame : ThriftStruct { public long GKey; }
	/// <summary>
	/// Nested as PayloadGroup.Base, and IGroupDelegate.OnGroupUpdate receives it as info. Members
	/// holds longs, the same type as the PKey of the group invite and the join and left pushes.
	/// </summary>
	public class InfoGroup : ThriftStruct { public string Name; public List<long> Members; public int Rank; public string Status; public string Type; public GroupMode Mode; }
	public class InfoArea : ThriftStruct { public string Name; }
	public class InfoLeaderboard : ThriftStruct { public string Name; public string Type; }
	/// <summary>
	/// RspPlayerLogin and RspMailbox both return an InfoMailbox of MailHead entries only. A mail's
	/// Message and Data come separately in a MailBody, fetched with ReqMailBody by
	/// MailHead.MailKey.
	/// </summary>
	public class InfoMailbox : ThriftStruct { public List<MailHead> Mails; }
	public class MailHead : ThriftStruct { public long MailKey; public long From; public string Title; public long Time; public int Expires; public List<string> Tags; }
	public class MailBody : ThriftStruct { public string Message; public byte[] Data; }
	/// <summary>
	/// SKey is a string key and IKey a long key. ReqLeaderboardMemberInfo carries both, and its
	/// constructor sets neither, so the caller assigns them. Score is a long while Rank is an int.
	/// </summary>
	public class LeaderboardEntity : ThriftStruct { public string SKey; public long IKey; public string Name; public long Score; public int Rank; public byte[] Profile; }
	/// <summary>
	/// IAreaDelegate hands the whole entity to its enter, exit, update and move callbacks. The move
	/// callback also gets MsgAreaEntityMove.SrcLoc as a separate argument.
	/// </summary>
	public class AreaEntity : ThriftStruct { public long Key; public byte[] Loc; public byte[] Props; }
	/// <summary>
	/// Its five fields are, in order, the five parameters of IPlayerDelegate.OnPlayerUpdate and
	/// OnPlayerReset. Props stays raw bytes here; Convert.ToProps and ProcessPropsMap decode and
	/// merge MessagePack props maps.
	/// </summary>
	public class PayloadPlayer : ThriftStruct { public InfoPlayer Base; public byte[] Props; public byte[] Profile; public List<string> Groups; public List<string> Areas; }
	/// <summary>
	/// IGroupDelegate.OnGroupUpdate takes Base, Props, Type and Profile in this order. They come
	/// after the group name that MsgGroupUpdate carries beside the payload.
	/// </summary>
	public class PayloadGroup : ThriftStruct { public InfoGroup Base; public byte[] Props; public string Type; public byte[] Profile; }
	/// <summary>
	/// IGameDelegate.OnGameUpdate takes Base and Profile as its info and profile arguments.
	/// </summary>
	public class PayloadGame : ThriftStruct { public InfoGame Base; public byte[] Profile; }
	/// <summary>
	/// Incoming, Outgoing and Updated are each a list of lists of AreaEntity, so a reader walks two
	/// levels to reach the entities. IAreaDelegate.OnAreaUpdate receives the whole payload rather
	/// than its fields.
	/// </summary>
	public class PayloadArea : ThriftStruct { public InfoArea Base; public byte[] Props; public byte[] Profile; public List<List<AreaEntity>> Incoming; public List<List<AreaEntity>> Outgoing; public List<List<AreaEntity>> Updated; }
	#endregion

	#region Sys
	/// <summary>
	/// Carries no fields, so the CommType in the frame header alone says what is asked.
	/// ReqChatToken, ReqAreas and ReqMailbox are the same.
	/// </summary>
	public class ReqSysInfo : ThriftStruct { }
	public class RspSysInfo : ThriftStruct { public Error Results; public string Vsn; }
	/// <summary>
	/// The empty constructor is written out because C# drops the implicit parameterless one once
	/// another constructor is declared. Every type here with a convenience constructor does the
	/// same.
	/// </summary>
	public class ReqSysClockSync : ThriftStruct { public long Time; public ReqSysClockSync() { } public ReqSysClockSync(long time) { Time = time; } }
	public class RspSysClockSync : ThriftStruct { public Error Results; public long Delta; }
	/// <summary>
	/// Leads with Results like the Rsp types. ISysDelegate.OnSysError takes a string and an Error,
	/// the types of Data and Results, in the reverse order.
	/// </summary>
	public class MsgSysError : ThriftStruct { public Error Results; public string Data; }
	#endregion

	#region Player
	/// <summary>
	/// The constructor sets GKey, PKey and Token but not Timezone, which stays null unless assigned
	/// before the request is written.
	/// </summary>
	public class ReqPlayerLogin : ThriftStruct
	{
		public long GKey; public long PKey; public string Token; public string Timezone;
		public ReqPlayerLogin() { }
		public ReqPlayerLogin(long gKey, long pKey, string token) { GKey = gKey; PKey = pKey; Token = token; }
	}
	/// <summary>
	/// One reply brings Time, the whole PayloadPlayer and the InfoMailbox, so player and mailbox
	/// state arrive together.
	/// </summary>
	public class RspPlayerLogin : ThriftStruct { public Error Results; public long Time; public PayloadPlayer Player; public InfoMailbox Mailbox; }
	public class ReqPlayerLogout : ThriftStruct { public string Token; public ReqPlayerLogout() { } public ReqPlayerLogout(string token) { Token = token; } }
	public class ReqPlayerProfile : ThriftStruct { public long PKey; public string Type; }
	public class RspPlayerProfile : ThriftStruct { public Error Results; public byte[] Data; }
	public class ReqPlayerNameSet : ThriftStruct { public string Name; public ReqPlayerNameSet() { } public ReqPlayerNameSet(string name) { Name = name; } }
	public class RspPlayerNameSet : ThriftStruct { public Error Results; public string Name; }
	/// <summary>
	/// The constructor sets only Type, so Data stays null until assigned. ReqPlayerMessage follows
	/// the same pattern, as do the group and area request and message types with their added Name.
	/// </summary>
	public class ReqPlayerRequest : ThriftStruct { public string Type; public byte[] Data; public ReqPlayerRequest() { } public ReqPlayerRequest(string type) { Type = type; } }
	/// <summary>
	/// Besides Type and Data this reply returns a PayloadPlayer. So do the replies to group create,
	/// join and leave, area enter, exit and move, mail execute and currency purchase.
	/// </summary>
	public class RspPlayerRequest : ThriftStruct { public Error Results; public string Type; public byte[] Data; public PayloadPlayer Player; }
	public class ReqPlayerMessage : ThriftStruct { public string Type; public byte[] Data; public ReqPlayerMessage() { } public ReqPlayerMessage(string type) { Type = type; } }
	public class ReqPlayerGroupJoin : ThriftStruct { public string Name; public byte[] Data; }
	public class RspPlayerGroupJoin : ThriftStruct { public Error Results; public string Name; public PayloadPlayer Player; public byte[] Data; }
	public class ReqPlayerGroupLeave : ThriftStruct { public string Name; public byte[] Data; }
	public class RspPlayerGroupLeave : ThriftStruct { public Error Results; public string Name; public PayloadPlayer Player; public byte[] Data; }
	public class MsgPlayerUpdate : ThriftStruct { public PayloadPlayer Player; }
	public class MsgPlayerReset : ThriftStruct { public PayloadPlayer Player; }
	public class MsgPlayerDispatch : ThriftStruct { public string Type; public byte[] Data; }
	public class MsgPlayerTerminate : ThriftStruct { public string Reason; }
	/// <summary>
	/// IPlayerDelegate.OnPlayerGroupJoined and OnPlayerGroupLeft take Name and PKey plus a third
	/// string, group, which these pushes do not carry.
	/// </summary>
	public class MsgPlayerGroupJoined : ThriftStruct { public string Name; public long PKey; }
	public class MsgPlayerGroupLeft : ThriftStruct { public string Name; public long PKey; }
	public class ReqBankPurchaseCurrency : ThriftStruct
	{
		public string Item; public string Payload;
		public ReqBankPurchaseCurrency() { }
		public ReqBankPurchaseCurrency(string item, string payload) { Item = item; Payload = payload; }
	}
	public class RspBankPurchaseCurrency : ThriftStruct { public Error Results; public PayloadPlayer Player; }
	#endregion

	#region Chat
	public class ReqChatToken : ThriftStruct { }
	/// <summary>
	/// Token here is a long, unlike the string Token of ReqPlayerLogin and ReqPlayerLogout. ChatIP
	/// is a string.
	/// </summary>
	public class RspChatToken : ThriftStruct { public Error Results; public string ChatIP; public long Token; }
	#endregion

	#region Group
	/// <summary>
	/// The constructor sets Name only, so Type and Data stay null. The reply returns the name
	/// together with a PayloadPlayer and Data.
	/// </summary>
	public class ReqGroupCreate : ThriftStruct { public string Name; public string Type; public byte[] Data; public ReqGroupCreate() { } public ReqGroupCreate(string name) { Name = name; } }
	public class RspGroupCreate : ThriftStruct { public Error Results; public string Name; public PayloadPlayer Player; public byte[] Data; }
	public class ReqGroupProfile : ThriftStruct { public string Name; public string Type; }
	public class RspGroupProfile : ThriftStruct { public Error Results; public byte[] Data; }
	public class ReqGroupSync : ThriftStruct { public string Name; public ReqGroupSync() { } public ReqGroupSync(string name) { Name = name; } }
	/// <summary>
	/// The sync and listener-register replies both carry the group name and a PayloadGroup. The
	/// unregister reply below carries only the name.
	/// </summary>
	public class RspGroupSync : ThriftStruct { public Error Results; public string Name; public PayloadGroup Group; }
	public class ReqGroupListenerRegister : ThriftStruct { public string Name; public ReqGroupListenerRegister() { } public ReqGroupListenerRegister(string name) { Name = name; } }
	public class RspGroupListenerRegister : ThriftStruct { public Error Results; public string Name; public PayloadGroup Group; }
	public class RspGroupListenerUnregister : ThriftStruct { public Error Results; public string Name; }
	public class ReqGroupRequest : ThriftStruct
	{
		public string Name; public string Type; public byte[] Data;
		public ReqGroupRequest() { }
		public ReqGroupRequest(string name, string type) { Name = name; Type = type; }
	}
	public class RspGroupRequest : ThriftStruct { public Error Results; public string Name; public PayloadGroup Group; public string Type; public byte[] Data; }
	public class ReqGroupMessage : ThriftStruct
	{
		public string Name; public string Type; public byte[] Data;
		public ReqGroupMessage() { }
		public ReqGroupMessage(string name, string type) { Name = name; Type = type; }
	}
	public class ReqGroupInvite : ThriftStruct
	{
		public string Name; public long PKey; public byte[] Data;
		public ReqGroupInvite() { }
		public ReqGroupInvite(string name, long pKey) { Name = name; PKey = pKey; }
	}
	public class RspGroupInvite : ThriftStruct { public Error Results; }
	/// <summary>
	/// Name and the PayloadGroup become the arguments of IGroupDelegate.OnGroupUpdate.
	/// MsgGroupDispatch maps field for field onto OnGroupDispatch.
	/// </summary>
	public class MsgGroupUpdate : ThriftStruct { public string Name; public PayloadGroup Group; }
	public class MsgGroupDispatch : ThriftStruct { public string Name; public string Type; public byte[] Data; }
	#endregion

	#region Area
	public class ReqAreas : ThriftStruct { }
	public class RspAreas : ThriftStruct { public Error Results; public List<string> Areas; }
	/// <summary>
	/// The constructor leaves Options null. The reply carries a PayloadArea, the type
	/// IAreaDelegate.OnAreaUpdate takes.
	/// </summary>
	public class ReqAreaListenerRegister : ThriftStruct { public string Name; public byte[] Options; public ReqAreaListenerRegister() { } public ReqAreaListenerRegister(string name) { Name = name; } }
	public class RspAreaListenerRegister : ThriftStruct { public Error Results; public PayloadArea Area; }
	public class ReqAreaListenerUnregister : ThriftStruct { public string Name; public ReqAreaListenerUnregister() { } public ReqAreaListenerUnregister(string name) { Name = name; } }
	public class RspAreaListenerUnregister : ThriftStruct { public Error Results; }
	/// <summary>
	/// Info is opaque bytes left null by the constructor, and the reply holds only Results.
	/// MsgAreaListenerUpdate has the same Name and PayloadArea shape as MsgAreaUpdate.
	/// </summary>
	public class ReqAreaListenerUpdate : ThriftStruct { public string Name; public byte[] Info; public ReqAreaListenerUpdate() { } public ReqAreaListenerUpdate(string name) { Name = name; } }
	public class RspAreaListenerUpdate : ThriftStruct { public Error Results; }
	public class ReqAreaEnter : ThriftStruct
	{
		/// <summary>
		/// Layer is an sbyte, so a request can name layers -128 to 127. The entity pushes and
		/// IAreaDelegate carry the layer as an int, which holds every such value.
		/// </summary>
		public string Name; public sbyte Layer; public byte[] Loc; public byte[] Data;
		public ReqAreaEnter() { }
		public ReqAreaEnter(string name, sbyte layer) { Name = name; Layer = layer; }
	}
	public class RspAreaEnter : ThriftStruct { public Error Results; public byte[] Data; public PayloadPlayer Player; }
	public class ReqAreaExit : ThriftStruct
	{
		/// <summary>
		/// Unlike enter and move, exit carries no Loc.
		/// </summary>
		public string Name; public sbyte Layer; public byte[] Data;
		public ReqAreaExit() { }
		public ReqAreaExit(string name, sbyte layer) { Name = name; Layer = layer; }
	}
	public class RspAreaExit : ThriftStruct { public Error Results; public byte[] Data; public PayloadPlayer Player; }
	public class ReqAreaMove : ThriftStruct
	{
		public string Name; public sbyte Layer; public byte[] Loc; public byte[] Data;
		public ReqAreaMove() { }
		public ReqAreaMove(string name, sbyte layer) { Name = name; Layer = layer; }
	}
	public class RspAreaMove : ThriftStruct { public Error Results; public byte[] Data; public PayloadPlayer Player; }
	public class ReqAreaSync : ThriftStruct { public string Name; public byte[] Data; public ReqAreaSync() { } public ReqAreaSync(string name) { Name = name; } }
	public class RspAreaSync : ThriftStruct { public Error Results; public PayloadArea Area; }
	public class ReqAreaRequest : ThriftStruct
	{
		public string Name; public string Type; public byte[] Data;
		public ReqAreaRequest() { }
		public ReqAreaRequest(string name, string type) { Name = name; Type = type; }
	}
	public class RspAreaRequest : ThriftStruct { public Error Results; public PayloadArea Area; public byte[] Data; }
	public class ReqAreaMessage : ThriftStruct
	{
		public string Name; public string Type; public byte[] Data;
		public ReqAreaMessage() { }
		public ReqAreaMessage(string name, string type) { Name = name; Type = type; }
	}
	public class MsgAreaDestroy : ThriftStruct { public string Name; }
	public class MsgAreaDispatch : ThriftStruct { public string Name; public string Type; public byte[] Data; }
	public class MsgAreaUpdate : ThriftStruct { public string Name; public PayloadArea Payload; }
	public class MsgAreaListenerUpdate : ThriftStruct { public string Name; public PayloadArea Payload; }
	/// <summary>
	/// The enter, exit and update pushes share Name, Layer and Data, which IAreaDelegate receives
	/// as area, layer and entity. The move push adds SrcLoc.
	/// </summary>
	public class MsgAreaEntityEnter : ThriftStruct { public string Name; public int Layer; public AreaEntity Data; }
	public class MsgAreaEntityExit : ThriftStruct { public string Name; public int Layer; public AreaEntity Data; }
	public class MsgAreaEntityUpdate : ThriftStruct { public string Name; public int Layer; public AreaEntity Data; }
	public class MsgAreaEntityMove : ThriftStruct { public string Name; public int Layer; public AreaEntity Data; public byte[] SrcLoc; }
	#endregion

	#region Game
	public class ReqGameProfile : ThriftStruct { public string Type; }
	public class RspGameProfile : ThriftStruct { public Error Results; public PayloadGame Game; }
	public class ReqGameRequest : ThriftStruct { public string Type; public byte[] Data; }
	public class RspGameRequest : ThriftStruct { public Error Results; public string Type; public byte[] Data; public PayloadGame Game; }
	public class ReqGameMessage : ThriftStruct { public string Type; public byte[] Data; }
	public class MsgGameDispatch : ThriftStruct { public string Type; public byte[] Data; }
	public class MsgGameUpdate : ThriftStruct { public PayloadGame Game; }
	/// <summary>
	/// Reason and Time are the reason and the long time of IGameDelegate.OnGameShuttingDown.
	/// </summary>
	public class MsgGameShutdown : ThriftStruct { public string Reason; public long Time; }
	public class MsgGameAnnouncement : ThriftStruct { public string Announcement; }
	#endregion

	#region Mailbox
	public class ReqMailbox : ThriftStruct { }
	public class RspMailbox : ThriftStruct { public Error Results; public InfoMailbox Mailbox; }
	public class ReqMailSend : ThriftStruct
	{
		/// <summary>
		/// The constructor sets To only, so Title, Message, Data and Tags stay null and Expires
		/// stays 0 unless assigned. Title, Expires and Tags reappear in MailHead, and Message and
		/// Data in MailBody.
		/// </summary>
		public long To; public string Title; public string Message; public byte[] Data; public int Expires; public List<string> Tags;
		public ReqMailSend() { }
		public ReqMailSend(long to) { To = to; }
	}
	public class RspMailSend : ThriftStruct { public Error Results; }
	/// <summary>
	/// The delete, execute and body requests all name a mail by MailHead.MailKey; only execute also
	/// sends Data.
	/// </summary>
	public class ReqMailDelete : ThriftStruct { public long MailKey; public ReqMailDelete() { } public ReqMailDelete(long mailKey) { MailKey = mailKey; } }
	public class RspMailDelete : ThriftStruct { public Error Results; }
	public class ReqMailExecute : ThriftStruct { public long MailKey; public byte[] Data; public ReqMailExecute() { } public ReqMailExecute(long mailKey) { MailKey = mailKey; } }
	public class RspMailExecute : ThriftStruct { public Error Results; public PayloadPlayer Player; public byte[] Data; }
	public class ReqMailBody : ThriftStruct { public long MailKey; public ReqMailBody() { } public ReqMailBody(long mailKey) { MailKey = mailKey; } }
	public class RspMailBody : ThriftStruct { public Error Results; public MailBody Body; }
	/// <summary>
	/// Head and MailKey are the arguments of IMailboxDelegate.OnMailReceived and OnMailExpired, and
	/// Type is a MailboxUpdateType.
	/// </summary>
	public class MsgMailboxUpdate : ThriftStruct { public MailboxUpdateType Type; public MailHead Head; public long MailKey; }
	#endregion

	#region Assets
	/// <summary>
	/// Pkg is the string that IAssetsDelegate.OnPackageUpdate takes.
	/// </summary>
	public class MsgCmsPackageUpdate : ThriftStruct { public string Pkg; }
	#endregion

	#region Leaderboard
	public class ReqLeaderboardInfo : ThriftStruct { public string Name; public ReqLeaderboardInfo() { } public ReqLeaderboardInfo(string name) { Name = name; } }
	public class RspLeaderboardInfo : ThriftStruct { public Error Results; public InfoLeaderboard Info; }
	public class ReqLeaderboardList : ThriftStruct { public string Type; }
	public class RspLeaderboardList : ThriftStruct { public Error Results; public List<InfoLeaderboard> Boards; }
	public class ReqLeaderboardMemberInfo : ThriftStruct
	{
		/// <summary>
		/// IncProfile and Asc are sbyte, the C# type Thrift uses for its byte field, not bool.
		/// </summary>
		public string Name; public sbyte IncProfile; public string SKey; public long IKey;
		public ReqLeaderboardMemberInfo() { }
		public ReqLeaderboardMemberInfo(string name, sbyte incProfile) { Name = name; IncProfile = incProfile; }
	}
	public class RspLeaderboardMemberInfo : ThriftStruct { public Error Results; public LeaderboardEntity Entity; }
	public class ReqLeaderboardMembersBetweenScores : ThriftStruct
	{
		/// <summary>
		/// Start and Finish are ints while LeaderboardEntity.Score is a long, so score bounds are
		/// limited to the int range. The constructor sets Start but not Finish, which stays 0
		/// unless assigned.
		/// </summary>
		public string Name; public sbyte IncProfile; public sbyte Asc; public int Start; public int Finish;
		public ReqLeaderboardMembersBetweenScores() { }
		public ReqLeaderboardMembersBetweenScores(string name, sbyte incProfile, sbyte asc, int start) { Name = name; IncProfile = incProfile; Asc = asc; Start = start; }
	}
	public class RspLeaderboardMembersBetweenScores : ThriftStruct { public Error Results; public List<LeaderboardEntity> Entities; }
	public class ReqLeaderboardMembersBetweenRanks : ThriftStruct
	{
		/// <summary>
		/// Same fields as the score query, and here Start and Finish share the int type of
		/// LeaderboardEntity.Rank.
		/// </summary>
		public string Name; public sbyte IncProfile; public sbyte Asc; public int Start; public int Finish;
		public ReqLeaderboardMembersBetweenRanks() { }
		public ReqLeaderboardMembersBetweenRanks(string name, sbyte incProfile, sbyte asc, int start) { Name = name; IncProfile = incProfile; Asc = asc; Start = start; }
	}
	public class RspLeaderboardMembersBetweenRanks : ThriftStruct { public Error Results; public List<LeaderboardEntity> Entities; }
	#endregion
}
