/*
 * Styles a toggle-driven tab. Turning on switches text and image to the on colour, brings the tab
 * to the front and plays its sound. Turning off restores the off colour and the configured sibling
 * position. Awake applies the toggle's current state once, so the look matches before any change.
 */
using UnityEngine;
using UnityEngine.UI;

public class Tab : MonoBehaviour
{
    [SerializeField]
    private Image m_offImage;

    [SerializeField]
    private bool m_disableOffImage;

    [SerializeField]
    private Toggle m_toggle;
    [SerializeField]
    private Text m_text;
    [SerializeField]
    private Image m_image;
    [SerializeField]
    private int m_order;
    [SerializeField]
    private AudioSource m_audio;

    [SerializeField]
    private Color m_onColor = Color.white;
    [SerializeField]
    private Color m_offColor = Color.gray;
    [SerializeField]
    private bool m_enableOrdering = true;

    void Awake()
    {
        m_toggle.onValueChanged.AddListener(OnValueChanged);
        OnValueChanged(m_toggle.isOn);
    }

    private void OnValueChanged(bool on)
    {
        // When enabled, the off image shows only while the tab is off.
        if (m_disableOffImage)
            m_offImage.enabled = !on;

        if (on)
        {
            if (m_text != null)
                m_text.color = m_onColor;

            if (m_image != null)
                m_image.color = m_onColor;

            // Last sibling draws above the other tabs; m_order puts the tab back in its slot when
            // it turns off.
            if (m_enableOrdering)
                transform.SetAsLastSibling();

            if (m_audio != null)
                m_audio.Play();

        }
        else
        {
            if (m_text != null)
                m_text.color = m_offColor;

            if (m_image != null)
                m_image.color = m_offColor;

            if (m_enableOrdering)
                transform.SetSiblingIndex(m_order);
        }
    }
}
