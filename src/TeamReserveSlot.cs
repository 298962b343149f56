/*
 * One reserve slot that shows either a plus sign or a player jersey for the PlayerInstance given
 * to Init. The jersey element is created on the first non-null Init, then reused and hidden when
 * the slot is cleared. Tapping the slot or its jersey raises OnAddCallback with this slot, which
 * the panel handles in AddPlayer.
 */
using System;
using UnityEngine;

public class TeamReserveSlot : MonoBehaviour
{
    public Action<TeamReserveSlot> OnAddCallback;
    [SerializeField] private TeamElementPlayer m_playerTemplate;
    [SerializeField] private GameObject m_plusSign;

    private TeamElementPlayer m_playerElement;
    private PlayerInstance m_player;

    public PlayerInstance Player
    {
        get { return m_player; }
    }

    public TeamElementPlayer PlayerElement
    {
        get { return m_playerElement; }
    }

    public void Init(PlayerInstance pi)
    {
        // The plus sign marks an empty slot, so it shows exactly when pi is null.
        m_plusSign.SetActive(pi == null);
        m_player = pi;

        if (pi != null)
        {
            if (m_playerElement == null)
            {
                m_playerElement = Instantiate(m_playerTemplate);
                m_playerElement.transform.SetParent(transform);
                m_playerElement.transform.localScale = Vector3.one;
                m_playerElement.transform.localPosition = Vector3.zero;
            }
            else
            {
                m_playerElement.gameObject.SetActive(true);
            }

            m_playerElement.Init(pi, null, OnJerseyClicked);
        }
        else if (m_playerElement != null)
        {
            m_playerElement.gameObject.SetActive(false);
        }
    }

    private void OnJerseyClicked(TeamElementPlayer tep)
    {
        if (OnAddCallback != null)
        {
            OnAddCallback(this);
        }
    }

    public void OnClick()
    {
        if (OnAddCallback != null)
        {
            OnAddCallback(this);
        }
    }
}
