/*
 * Plain data record of a goal: team, pitch position and minute, all as ints.
 */
using UnityEngine;

public class GoalScoreEvent
{
    public int m_team;
	public int m_pitchPosition;
    public int m_minutes;
}
