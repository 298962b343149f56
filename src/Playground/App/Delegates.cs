/*
 * Listener interfaces for the app layer's notifiers. Mailbox notifies IMailboxDelegate listeners
 * with OnMailUpdated after each new or expired mail push. Inventory implements IPlayerDelegate: it
 * re-reads its inventory property on OnPlayerUpdated and OnPlayerReset and leaves the dispatch and
 * group calls empty.
 */
namespace Playground.App
{
	public interface IPlaygroundDelegate
	{
		void OnPlaygroundReady();
		void OnPlaygroundDisconnect(Error err);
		void OnPlaygroundError(Error err);
		void OnPlaygroundShutdown(Error err);
	}

	public interface IPlayerDelegate
	{
		void OnPlayerUpdated();
		void OnPlayerReset();
		void OnPlayerDispatch(string type, object data);
		void OnGroupUpdated(string name);
		void OnGroupDispatch(string name, string type, object data);
	}

	public interface IGameDelegate
	{
		void OnGameUpdated(Game game);
		void OnGameShuttingDown(string msg, long time);
		void OnGameAnnouncement(string msg);
		void OnGameDispatch(string type, object data);
	}

	public interface IChatDelegate
	{
		void OnChatReady();
		void OnChatDisconnected(Error err, bool reconnecting);
		void OnChatError(Error err);
		void OnChatPrivateMessage(ChatMsg msg);
		void OnChatChannelMessage(string channel, ChatMsg msg);
		void OnChatRoomMessage(string room, ChatMsg msg);
		void OnChatChannelJoin(string channel, ChatPlayer player);
		void OnChatChannelLeave(string channel, ChatPlayer player);
		void OnChatRoomJoin(string room, ChatPlayer player);
		void OnChatRoomLeave(string room, ChatPlayer player);
	}

	public interface IMailboxDelegate
	{
		void OnMailUpdated();
	}
}
