/*
 * Plain data holder with no logic: a Bounds region with distance, angle, velocity and weight
 * values.
 */
using UnityEngine;


public class SpacialQuad
{
	public Bounds m_bounds;

	public float m_opponentMiniumDistance;
	public float m_teamPlayerMiniumDistance;

	public float m_distanceToGoal;
	public float m_distanceToOpponentGoal;

	public float m_goalAngle;
	public float m_opponentGoalAngle;

	public Vector3 m_playerVelocity;
	public float m_weight;
}
