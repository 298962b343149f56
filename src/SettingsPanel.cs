using UnityEngine;
using UnityEngine.UI;

// Sound volume and notifications, kept in the PlayerPrefs "sound" and "notifications" that the
// login and the notification controller read.
public class SettingsPanel : MonoBehaviour
{
	[SerializeField] private Slider m_sound;
	[SerializeField] private Toggle m_notifications;

	void OnEnable()
	{
		m_sound.value = AudioListener.volume;
		m_notifications.isOn = PushNotificationController.EnableNotifications;
	}

	public void OnSoundChanged(float volume)
	{
		AudioListener.volume = volume;
		PlayerPrefs.SetFloat("sound", volume);
		PlayerPrefs.Save();
	}

	public void OnNotificationsToggled(bool on)
	{
		PushNotificationController.EnableNotifications = on;
	}
}
