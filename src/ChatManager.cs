using UnityEngine;
using Playground;
using Playground.App;

/// <summary>
/// Keeps the single global chat room, joins it once the chat is ready and stores the messages it
/// returns.
/// </summary>
public class ChatManager : MonoBehaviour, IChatDelegate, IPlaygroundDelegate {

    private static ChatManager s_instance;
	private string roomName = "Global Chat Room";

    public static ChatManager Instance {
        get {
            return s_instance;
        }
    }

    public ChatMsg[] SyncMessages { get; set; }

    /// <summary>
    /// The last ChatManager to wake becomes the instance, and it persists across scene loads.
    /// </summary>
    void Awake() {
        s_instance = this;
        DontDestroyOnLoad (this);
        Playground.App.Manager.Instance.Register (this);
    }

    /// <summary>
    /// Unregisters from both the manager and the chat, and logs out only while a chat protocol
    /// still exists.
    /// </summary>
    void OnDestroy()
	{
		if (Playground.App.Manager.Instance != null) 
		{
			Playground.App.Manager.Instance.Unregister (this);

			// LocalChat may be null here when the chat was never started.
			if (Playground.App.Manager.LocalChat != null) {
				Playground.App.Manager.LocalChat.Unregister (this);
				if (Playground.App.Manager.Instance.ProtoChat != null) {
					Playground.App.Manager.LocalChat.Logout ();
				}
			}
		}
    }

    void OnApplicationQuit() { }

    public void SendWorldMessage(string message)
    {
        // Requires Connect to have run first, because LocalChat is used without a null check.
        Playground.App.Manager.LocalChat.SendRoomMessage(roomName, message, null);

        GameAnalyticsSDK.Events.GA_Design.NewEvent("Global_Chat:Message:Send");
    }

    public void SyncChat() {
        // Keeps the previous SyncMessages when the join returns no messages.
        Playground.App.Manager.LocalChat.RoomJoin(roomName, (players, msgs, err2) => {
            if (msgs != null) {
                SyncMessages = msgs;
            }
        });
    }

    public void Connect()
    {
		GameAnalyticsSDK.Events.GA_Design.NewEvent("Startup:Chat:Connect", Time.time);

		// Registers before starting so the OnChatReady callback reaches this object.
		Playground.App.Manager.LocalChat.Register (this);
		// The chat retries up to 10 times, 2 units of ReconnectTime apart, before it gives up
		// reconnecting.
		Playground.App.Manager.LocalChat.MaxReconnectAttempts = 10;
		Playground.App.Manager.LocalChat.ReconnectTime = 2;
		Playground.App.Manager.LocalChat.AutoReconnect = true;

        Playground.App.Manager.StartChat(err => {
			// The room cache is cleared whether or not the start succeeded, so stale messages are
			// not shown after a reconnect.
			Playground.App.Manager.LocalChat.ClearChatCache(new string[]{roomName} , new string[]{});

			if (err == Error.OK)
			{
			}
			else
			{
				Debug.LogError("[Playground] Failed to start the chat server connection " + err);
			}
		});
    }

	public void OnChatReady()
	{
		GameAnalyticsSDK.Events.GA_Design.NewEvent("Startup:Chat:Ready", Time.time);

		Debug.Log("[Playground] OnChatReady");
		// Joining the room fills SyncMessages only once the chat connection is ready.
		SyncChat();
	}

    /// <summary>
    /// Invoked when the local connection has disconnected to the chat server.
    /// </summary>
    /// <param name="err">Error.</param>
    /// <param name="reconnecting">If set to <c>true</c> the system is automatically trying to reconnect.</param>
    public void OnChatDisconnected(Error err, bool reconnecting) 
	{
		// Unregisters on every disconnect, even when reconnecting is true, so later chat callbacks
		// no longer reach this object until Connect runs again.
		Playground.App.Manager.LocalChat.Unregister (this);
		Debug.Log ("[Playground] OnChatDisconnected error: " + err + " reconnecting: " + reconnecting);
	}

    /// <summary>
    /// Invoked when the chat system has failed.
    /// </summary>
    /// <param name="err">Error.</param>
    public void OnChatError(Error err)  {
		Debug.Log ("[Playground] OnChatError error: " + err);
	}

    /// <summary>
    /// Invoked when some player has joined a room.
    /// </summary>
    /// <param name="roomName">Name of the room that the player has joined.</param>
    /// <param name="player">Player the just entered the room, if null ignore</param>
    public void OnChatRoomJoin(string roomName, ChatPlayer player) { }

    /// <summary>
    /// Invoked when some player has left a room.
    /// </summary>
    /// <param name="roomName">Name of the room that the player has left.</param>
    /// <param name="player">Player that left the room, if null ignore.</param>
    public void OnChatRoomLeave(string roomName, ChatPlayer player) { }

    /// <summary>
    /// Invoked when a room has received a chat message. 
    /// </summary>
    /// <param name="roomName">The room name where the message occured.</param>
    /// <param name="msg">Message that occured</param>
    public void OnChatRoomMessage(string roomName, ChatMsg msg) { }

    /// <summary>
    /// Invoked when some player has joined a channel.
    /// </summary>
    /// <param name="channelName">Name of the channel that the player has joined.</param>
    /// <param name="player">Player the just entered the channel, if null ignore</param>
    public void OnChatChannelJoin(string channelName, ChatPlayer player) { }

    /// <summary>
    /// Invoked when some player has left a channel.
    /// </summary>
    /// <param name="channelName">Name of the channel that the player has left.</param>
    /// <param name="player">Player that left the channel, if null ignore.</param>
    public void OnChatChannelLeave(string channelName, ChatPlayer player) { }

    /// <summary>
    /// Invoked when a channel has received a chat message. 
    /// </summary>
    /// <param name="channelName">The channel name where the message occured.</param>
    /// <param name="msg">Message that occured</param>
    public void OnChatChannelMessage(string channelName, ChatMsg msg) { }

    /// <summary>
    /// Invoked when a dedicated channel has received a chat message. 
    /// </summary>
    /// <param name="msg">Message that occured</param>
    public void OnChatPrivateMessage(ChatMsg msg) { }

    public void OnPlaygroundReady() { }

    public void OnPlaygroundDisconnect(Error err) { }

    public void OnPlaygroundError(Error err) { }

    public void OnPlaygroundShutdown(Error err) { }
}
