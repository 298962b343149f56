/*
 * Declares the listener interfaces, one per topic, whose callbacks hand over events as plain
 * values. Many parameter lists unpack the fields of a matching Payload or Msg struct from
 * Structs.cs. For example, OnAreaEntityMove takes MsgAreaEntityMove's Name, Layer, SrcLoc and
 * Data.
 */
using System.Collections.Generic;

namespace Playground.Protocol
{
	public interface IProtocol
	{
		/// <summary>
		/// Settable, so an implementer can be pointed at another ServiceManager, the class that
		/// writes request frames and routes received ones.
		/// </summary>
		Transport.ServiceManager TransManager { get; set; }
	}

	public interface ISysDelegate
	{
		void OnSysError(string reason, Error err);
	}

	public interface IAssetsDelegate
	{
		void OnPackageUpdate(string packageName);
	}

	public interface IAreaDelegate
	{
		void OnAreaUpdate(string name, PayloadArea data);
		void OnAreaDispatch(string name, string type, byte[] data);
		void OnAreaEntityEnter(string area, int layer, AreaEntity entity);
		void OnAreaEntityExit(string area, int layer, AreaEntity entity);
		void OnAreaEntityMove(string area, int layer, byte[] srcLoc, AreaEntity entity);
		void OnAreaEntityUpdate(string area, int layer, AreaEntity entity);
		void OnAreaDestroy(string name);
	}

	public interface IPlayerDelegate
	{
		/// <summary>
		/// Update and reset share one signature: the five fields of PayloadPlayer in order, Base,
		/// Props, Profile, Groups and Areas.
		/// </summary>
		void OnPlayerUpdate(InfoPlayer info, byte[] props, byte[] profile, List<string> groups, List<string> areas);
		void OnPlayerReset(InfoPlayer info, byte[] props, byte[] profile, List<string> groups, List<string> areas);
		void OnPlayerTerminate(string reason);
		void OnPlayerGroupJoined(string name, long pKey, string group);
		void OnPlayerGroupLeft(string name, long pKey, string group);
		void OnPlayerDispatch(string type, byte[] data);
	}

	public interface IGroupDelegate
	{
		void OnGroupUpdate(string name, InfoGroup info, byte[] props, string type, byte[] profile);
		void OnGroupDispatch(string name, string type, byte[] data);
	}

	public interface IGameDelegate
	{
		void OnGameDispatch(string type, byte[] data);
		void OnGameUpdate(InfoGame info, byte[] profile);
		void OnGameShuttingDown(string reason, long time);
		void OnGameAnnouncement(string msg);
	}

	public interface IChatDelegate
	{
		void OnChatConnected();
		/// <summary>
		/// Disconnect and error both hand over an Error code, the type ServiceManager also reports
		/// for timeouts and lost connections.
		/// </summary>
		void OnChatDisconnected(Error err);
		void OnChatError(Error err);
		void OnChatMessage(ChatMsgType type, object src, ChatMsg msg);
		void OnChatEvent(ChatMsgType type, string src, long pKey, string name);
	}

	public interface IMailboxDelegate
	{
		void OnMailReceived(MailHead head);
		void OnMailExpired(long mailKey);
	}
}
