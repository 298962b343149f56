using System;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

// Shared popup: fills the texts, scales the panel in and out, and passes the OK and Cancel button
// clicks on to OnOk and OnCancel.
public class BasePopup : MonoBehaviour
{
	[SerializeField] private Transform m_panel;
	[SerializeField] private Text m_title;
	[SerializeField] private Text m_content;
	[SerializeField] private Button m_okButton;
	[SerializeField] private Button m_cancelButton;
	[SerializeField] private Text m_okText;
	[SerializeField] private Text m_cancelText;
	[SerializeField] private float m_popInTime = 0.25f;

	private Tweener m_tweener;

	public Action OnOk;
	public Action OnCancel;

	public Button OkButton { get { return m_okButton; } }
	public Button CancelButton { get { return m_cancelButton; } }

	// keepTexts leaves the texts the popup already holds, for popups that fill their own fields.
	// The tweens run on unscaled time, so a popup also shows while the game is paused.
	public void Show(string title, string content, string okText, string cancelText, bool keepTexts)
	{
		if (!keepTexts)
		{
			m_title.text = title;
			m_content.text = content;
			m_okText.text = okText;
			m_cancelText.text = cancelText;
		}

		// Kills a running Hide, so its end does not switch the popup off again.
		if (m_tweener != null)
			m_tweener.Kill();

		gameObject.SetActive(true);
		m_panel.localScale = Vector3.zero;
		m_tweener = m_panel.DOScale(1f, m_popInTime).SetEase(Ease.OutQuint).SetUpdate(true);
	}

	public void OnOkClicked()
	{
		if (OnOk != null)
			OnOk();
	}

	public void OnCancelClicked()
	{
		if (OnCancel != null)
			OnCancel();
	}

	public void Hide()
	{
		if (m_tweener != null)
			m_tweener.Kill();

		m_tweener = m_panel.DOScale(0f, m_popInTime).SetEase(Ease.InQuint).SetUpdate(true).OnComplete(Disable);
	}

	// Switches the popup off at once, without the scale-out.
	public void Disable()
	{
		gameObject.SetActive(false);
	}
}
