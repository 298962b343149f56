/*
 * Keeps a player moving among positions around the ball's grid cell. When the ball changes cell,
 * Execute arms a short delay and picks a new destination once it runs out. The target for the
 * frame is held back to the opponent last defender's z when the player is already past that line.
 * Destinations more than 10 yards away are reached with the entity's own movement. Nearer ones use
 * strafe mode, which slides straight there while turning to face the ball. UpdateDestination sets
 * both the destination and the mode.
 */
using UnityEngine;

public class StateMoveToGridCell : FSMState<PlayerEntity>
{
    private Vector3 m_destination;

    private bool m_strafeMode = false;
    private float m_responseDelay;
    private float m_speed;

    private float m_rotateSpeedTolerence = 0f;
    private const float m_rotateSpeedTolerenceMax = 0.25f;

    public override void Enter(PlayerEntity entity, object param = null)
    {
        // Each entry draws its own speed factor and turn-rate variation, so different players get
        // different speeds and turn rates.
        m_speed = Random.Range(0.8f, 0.9f);
        m_rotateSpeedTolerence = Random.Range(-m_rotateSpeedTolerenceMax, m_rotateSpeedTolerenceMax);
        UpdateDestination(entity);
    }

    public override void Execute(PlayerEntity entity)
    {
        if (m_responseDelay > 0f)
        {
            m_responseDelay -= Time.deltaTime;

            if (m_responseDelay <= 0f)
            {
                UpdateDestination(entity);
                m_rotateSpeedTolerence = Random.Range(-m_rotateSpeedTolerenceMax, m_rotateSpeedTolerenceMax);
                m_responseDelay = 0f;
            }
        }

        // The clamp works on a local copy, so m_destination stays as chosen and only this frame's
        // target changes. Example: attacking toward negative z with the player at z -30 and the
        // last defender at -25, the target z becomes -25.
        var destination = m_destination;
        var opponent = Simulation.Instance.GetOpponentTeam(entity);

        if (entity.Team.OpponentGoalDirection.z < 0f)
        {
            if (entity.transform.position.z < opponent.LastDefender.transform.position.z)
            {
                destination.z = opponent.LastDefender.transform.position.z;
            }
        }
        else if (entity.Team.OpponentGoalDirection.z > 0f)
        {
            if (entity.transform.position.z > opponent.LastDefender.transform.position.z)
            {
                destination.z = opponent.LastDefender.transform.position.z;
            }
        }

		// The drawn delay is taken as a magnitude so it is never negative; a zero draw arms no delayed update.
		if (entity.Ball.HasBallChangedCell && m_responseDelay == 0f)
		{
			m_responseDelay = Mathf.Abs(Random.Range(-m_rotateSpeedTolerenceMax, m_rotateSpeedTolerenceMax));
		}

		// These are two separate ifs, so when UpdateDestination in the first one turns strafe mode
		// on, strafing starts in the same frame.
		if (!m_strafeMode)
		{
            if (entity.Move(destination, true, m_speed))
            {
                UpdateDestination(entity);
            }
        }

        if (m_strafeMode)
        {
            UpdateStrafeMode(entity);
        }
    }

    public override void Exit(PlayerEntity entity)
    {
        entity.Animator.SetBool("strafeMode", false);
    }

    private void UpdateDestination(PlayerEntity e)
    {
        //Maintain strike formation if next event is our next score event
        var maintainFormation = false;
        var nextScoreEvent = Simulation.Instance.NextScoreEvent;

        if (nextScoreEvent != null && Simulation.Instance.GetNextEventTimeRemaining <= 2f)
        {
            if (nextScoreEvent.m_team == e.Team.Id && nextScoreEvent.m_pitchPosition == e.PitchPosition)
            {
                maintainFormation = true;
            }
        }

        // When this player is due to score within 2 seconds, the target is a point 20 yards out
        // from the opponent goal along its direction, shifted by up to 10 yards on x and 5 yards
        // on z.
        if (maintainFormation)
        {
            var dest = e.Team.OpponentGoalPosition - (e.Team.OpponentGoalDirection * e.Pitch.YardsToUnits(20f));
            var spread = Random.insideUnitCircle * (e.Pitch.YardsToUnits(5f));

            dest.x += Random.Range(-e.Pitch.YardsToUnits(10f), e.Pitch.YardsToUnits(10f));
            dest.z += Random.Range(-e.Pitch.YardsToUnits(5f), e.Pitch.YardsToUnits(5f));
            m_destination = dest;
        }
        else
        {
            var dest = Vector3.zero;
            // When no position is found, m_destination keeps its earlier value.
            if (e.GetRandomPositionFromBallGridCell(out dest, Simulation.Instance.IsCardBeingPlayed("park_the_bus", e.Team)))
            {
                m_destination = dest;
            }
        }

        var distance = Vector3.Distance(m_destination, e.transform.position);
        m_strafeMode = e.Pitch.UnitsToYards(distance) <= 10f;
        e.Animator.SetBool("strafeMode", m_strafeMode);
    }

    private void UpdateStrafeMode(PlayerEntity entity)
    {
        if (Vector3.Distance(m_destination, entity.transform.position) > 0.05f)
        {
            // Time.deltaTime is the maximum step, so strafing moves at one unit per second.
            entity.transform.transform.position = Vector3.MoveTowards(entity.transform.transform.position, m_destination, Time.deltaTime);
        }
        else
        {
            UpdateDestination(entity);
        }

        var direction = entity.Ball.transform.position - entity.transform.position;
        direction.y = 0f;
        // The turn factor is the frame time multiplied by 2.75 to 3.25, depending on the random
        // tolerance.
        entity.transform.rotation = Quaternion.Slerp(entity.transform.rotation, Quaternion.LookRotation(direction), Time.deltaTime * (3f + m_rotateSpeedTolerence));
    }

    public override void OnDrawGizmos()
    {
        Gizmos.DrawSphere(m_destination, 0.25f);
    }
}
