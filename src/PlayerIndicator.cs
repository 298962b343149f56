/*
 * Pins a name label to a player's on-screen position each frame; SetPlayer must run before the
 * first Update, which reads the stored entity.
 */
using System;
using UnityEngine.UI;
using UnityEngine;
using DG.Tweening;

public class PlayerIndicator : MonoBehaviour
{
    [SerializeField]
    private Text m_playerText;

    private PlayerEntity m_entity;

    public void SetPlayer(PlayerEntity playerEntity)
    {
        m_entity = playerEntity;
        m_playerText.text = String.Format(m_entity.PlayerInstance.Name);
    }

    void Update()
    {
        // The anchor sits half the goal-direction vector back, toward the player's own side.
        Vector3 posWorld = m_entity.transform.position - m_entity.Team.OpponentGoalDirection / 2.0f;
        Vector3 posScreen = Camera.main.WorldToScreenPoint(posWorld);
        transform.position = new Vector3(posScreen.x, posScreen.y);
    }
}
