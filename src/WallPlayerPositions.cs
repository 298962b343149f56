/*
 * Serializable data with a min–max angle and distance range and two lists, defending and
 * attacking. Each entry holds a player id, a 2D wanted position and a special area.
 */
using System;
using UnityEngine;
using System.Collections.Generic;

[Serializable]
[RequireComponent(typeof(AudioSource))]
public class WallPlayerPositions
{
    public float m_minAngle;
    public float m_maxAngle;
    public float m_minDistance;
    public float m_maxDistance;
    public List<PlayerPitchGridPosition> m_defPlayers;
    public List<PlayerPitchGridPosition> m_attPlayers;
}

[System.Serializable]
public class PlayerPitchGridPosition
{
	public int m_playerId;
	public Vector2 m_playerWantedPosition;
	public SpecialArea m_useSpecialArea;
}
