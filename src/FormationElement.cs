/*
 * Shows one selectable formation as a label and picture set by Setup. Each toggle change plays the
 * click sound only when switched on, then is passed to OnToggledCallback if one is set.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class FormationElement : MonoBehaviour
{
    [SerializeField]
    private Text m_name;
    [SerializeField]
    private Image m_picture;
    [SerializeField]
    private AudioSource m_clickAudio;

    private TeamFormationData m_data;

    /// <summary>
    /// Gets the element and its new toggle state, so a listener can read Data from whichever
    /// element changed.
    /// </summary>
    public Action<FormationElement, bool> OnToggledCallback;

    public TeamFormationData Data
    {
        get { return m_data; }
    }

    public void Setup(TeamFormationData data)
    {
        m_data = data;
        m_name.text = m_data.Name;
        m_picture.sprite = m_data.Picture;
    }

    public void OnToggled(bool toggle)
    {
        if (toggle)
        {
            m_clickAudio.Play();
        }

        if (OnToggledCallback != null)
        {
            OnToggledCallback(this, toggle);
        }
    }
}
