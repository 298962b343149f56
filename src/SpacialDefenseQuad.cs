/*
 * Plain data holder: a Bounds region with two angles and a weight.
 */
using UnityEngine;


public class SpacialDefenseQuad
{
	public Bounds m_bounds;

	public float m_goalAngle;
	public float m_opponentGoalAngle;

	public float m_weight;
}
