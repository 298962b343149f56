/*
 * Displays the world chat as a scrolling list of rows and sends what the player types. On wake it
 * adds the messages ChatManager already holds, then registers as a chat delegate so later room
 * messages arrive through OnChatRoomMessage. Both paths pick the own-message prefab when the
 * sender's key matches the current user's, parent the row under the container, and scroll to the
 * bottom.
 */
using System.Collections;
using System.Collections.Generic;
using Playground;
using Playground.App;
using UnityEngine;
using UnityEngine.UI;

public class ChatWindow : MonoBehaviour, IChatDelegate
{
	[SerializeField] private ChatMessage m_messagePrefab;
	[SerializeField] private ChatMessage m_myMessagePrefab;
	[SerializeField] private Transform m_messageContainer;
	[SerializeField] private InputField m_inputField;
	[SerializeField] private ScrollRect m_scrollRect;

	private void Awake()
	{
		AddChatMessages(ChatManager.Instance.SyncMessages);
		Manager.LocalChat.Register(this);
	}

	// A destroyed window left registered would stop the next room message reaching the others.
	private void OnDestroy()
	{
		if (Manager.Instance.ProtoChat != null)
			Manager.LocalChat.Unregister(this);
	}

	/// <summary>
	/// Blank input is not sent, but the field is cleared in both cases.
	/// </summary>
	public void SendMessage()
	{
		if (!string.IsNullOrEmpty(m_inputField.text))
		{
			ChatManager.Instance.SendWorldMessage(m_inputField.text);
		}
        
		m_inputField.text = string.Empty;
	}

	/// <summary>
	/// Only room messages are displayed; this and the other empty callbacks satisfy IChatDelegate.
	/// </summary>
	public void OnChatReady()
	{
	}

	public void OnChatDisconnected(Error err, bool reconnecting)
	{
	}

	public void OnChatError(Error err)
	{
	}

	public void OnChatRoomJoin(string roomName, ChatPlayer chatPlayer)
	{
	}

	public void OnChatRoomLeave(string roomName, ChatPlayer chatPlayer)
	{
	}

	private void AddChatMessages(ChatMsg[] msgs)
	{
		// A null array adds no rows and starts no scroll.
		if (msgs == null)
		{
			return;
		}

		ChatMessage chatMessage = null;
		foreach (ChatMsg msg in msgs)
		{
			if (msg.Player.Key == User.Instance.Key)
			{
				chatMessage = Instantiate(m_myMessagePrefab);
			}
			else
			{
				chatMessage = Instantiate(m_messagePrefab);
			}

			chatMessage.Set(msg.Player.Name, msg.Text);
			chatMessage.transform.SetParent(m_messageContainer);
			// Scale and local position are reset after parenting so the row takes the container's
			// scale and the layout can place it.
			chatMessage.transform.localScale = Vector3.one;
			chatMessage.transform.localPosition = Vector3.zero;
		}
		
		StartCoroutine(ScrollToEnd());
	}
	
	public void OnChatRoomMessage(string roomName, ChatMsg msg)
	{
		ChatMessage chatMessage = null;
		if (msg.Player.Key == User.Instance.Key)
		{
			chatMessage = Instantiate(m_myMessagePrefab);
		}
		else
		{
			chatMessage = Instantiate(m_messagePrefab);
		}
		
		chatMessage.Set(msg.Player.Name, msg.Text);
		chatMessage.transform.SetParent(m_messageContainer);
		chatMessage.transform.localScale = Vector3.one;
		chatMessage.transform.localPosition = Vector3.zero;
		
		StartCoroutine(ScrollToEnd());
	}

	private IEnumerator ScrollToEnd()
	{
		// Waiting for the end of the frame lets the layout take in the new rows before 0, the
		// bottom of the view, is set.
		yield return new WaitForEndOfFrame();
		m_scrollRect.verticalNormalizedPosition = 0;
	}
	
	public void OnChatChannelJoin(string channelName, ChatPlayer chatPlayer)
	{
	}

	public void OnChatChannelLeave(string channelName, ChatPlayer chatPlayer)
	{
	}

	public void OnChatChannelMessage(string channelName, ChatMsg msg)
	{
	}

	public void OnChatPrivateMessage(ChatMsg msg)
	{
	}
}
