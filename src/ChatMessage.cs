/*
 * Shows one chat row: it activates the row's object and fills the sender and text labels.
 */
using UnityEngine;
using UnityEngine.UI;

public class ChatMessage : MonoBehaviour
{
	[SerializeField] private Text m_user;
	[SerializeField] private Text m_message;

	public void Set(string user, string message)
	{
		gameObject.SetActive(true);

		m_user.text = user;
		m_message.text = message;
	}
}
