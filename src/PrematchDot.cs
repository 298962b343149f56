/*
 * Pre-match marker that shows a player's name with jersey and frame tints and reports clicks with
 * that player. Setup must run first, since OnClicked hands back the stored player and does nothing
 * when no callback was given.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class PrematchDot : MonoBehaviour
{
    [SerializeField] private Image m_jersey;
    [SerializeField] private Image m_frame;
    [SerializeField] private Text m_playerName;

    private PlayerInstance m_playerData;
    private Action<PlayerInstance> m_onClicked;

    public void Setup(Color jerseyColor, Color frameColor, PlayerInstance playerData, Action<PlayerInstance> onClicked)
    {
        m_playerData = playerData;
        m_onClicked = onClicked;
        m_jersey.color = jerseyColor;
        m_frame.color = frameColor;
        m_playerName.text = m_playerData.Name;
    }

    public void OnClicked()
    {
        if (m_onClicked != null)
        {
            m_onClicked(m_playerData);
        }
    }
}
