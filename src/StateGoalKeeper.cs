/*
 * Drives the goalkeeper between the posts. If the keeper is away from the formation spot, Enter
 * walks them back using the eMotion sub-state. After that, Execute switches the "ss_gkp_active"
 * ready stance on or off by ball distance and pause state. When the ball is in front of goal,
 * Execute also tweens the keeper sideways toward a point that follows the ball's angle. The
 * private GoalieState field gates these steps: eMotion and eStrafe block other transitions until
 * the walk or tween ends and sets it to eNone. Exit kills any running strafe tween.
 */
using UnityEngine;
using DG.Tweening;
using Assets.Scripts.Simulation;

public class StateGoalKeeper : FSMState<PlayerEntity>
{
	/// <summary>
	/// Internal phases of the keeper; eNone marks a finished walk or strafe, so the next Execute
	/// picks eIdle or eReady again.
	/// </summary>
	private enum GoalieState
	{
		eNone,
		eIdle,
		eReady,
		eForward,
		eStrafe,
		eMotion
	}
	
	private GoalieState m_currentState = GoalieState.eIdle;
	private GoalieState m_nextState = GoalieState.eIdle;
	private float m_movement_x = 0f;
	private float m_movement_y = 0f;

	private Vector3 m_formationPosition;
	private Tween m_strafeTween;
	/// <summary>
	/// Distance one strafe clip covers; Enter divides by it to turn distance into a multiple of the
	/// clip length.
	/// </summary>
	private const float m_strafeDistance = 0.42f;

	public override void Enter( PlayerEntity entity, object param = null )
	{
		Debug.Log( string.Format("Enter -> [{0}]-[{1}] StateGoalKeeper", entity.Team.Id, entity.PitchPosition) );
		
		m_movement_x = 0f;
		m_movement_y = 0f;
		m_currentState = GoalieState.eIdle;

		m_formationPosition = Simulation.Instance.GetPlayerFormationPosition(entity, false);
		// Example: a formation spot 0.84 units away gives t = 2, which is then multiplied by the
		// strafe clip length.
		float t = Vector3.Distance(m_formationPosition, entity.transform.position) / m_strafeDistance;
		// A zero distance means the keeper is already in place, so only the ready flag is cleared.
		if ( t > 0 )
		{
			Vector3 dir = (m_formationPosition - entity.transform.position).normalized;
			float forwardDot = Vector3.Dot(entity.transform.forward, dir);
			float rightDot = Vector3.Dot(entity.transform.right, dir);

			float clipTime = -1f;
			// The clip side follows whether the formation spot lies to the keeper's right.
			if (rightDot > 0)
			{
				clipTime = entity.GetAnimationClip("Goalie_Strafe_R").length;
			}
			else
			{
				clipTime = entity.GetAnimationClip("Goalie_Strafe_L").length;
			}
			t = clipTime * t;
			if (!entity.Animator.GetBool(AnimationHashController.GetHashID("ss_gkp_active")))
			{
				entity.Animator.SetBool(AnimationHashController.GetHashID("ss_gkp_active"), true);
				entity.Animator.SetTrigger(AnimationHashController.GetHashID("gkp_motion"));
			}
			Motion(entity, t);
		}
		else if (entity.Animator.GetBool(AnimationHashController.GetHashID("ss_gkp_active")))
		{
			entity.Animator.SetBool(AnimationHashController.GetHashID("ss_gkp_active"), false);
		}
	}

	private void UpdateUpperBodyTurn(PlayerEntity entity)
	{
		// The turn value is the dot product of the goal's forward vector and the flattened
		// goal-to-ball direction. It is negated by ball side and by which end the goal is on,
		// which mirrors the sign between the two goals.
		Vector3 goalToBall = entity.Ball.transform.position - entity.Team.GoalPosition;
		goalToBall.y = 0f;
		float forwardDot = Vector3.Dot(entity.Team.GoalTransform.forward, goalToBall.normalized);
		// Layer 1 carries the upper-body turn; Exit sets its weight back to 0.
		entity.Animator.SetLayerWeight(1, 1f);
		if (entity.Team.GoalPosition.z > 0f)
		{
			if (entity.Ball.transform.position.x < 0)
			{
				entity.Animator.SetFloat("upperBodyTurn", forwardDot, 0.1f, Time.deltaTime);
			}
			else
			{
				entity.Animator.SetFloat("upperBodyTurn", -forwardDot, 0.1f, Time.deltaTime);
			}
		}
		else
		{
			if (entity.Ball.transform.position.x < 0)
			{
				entity.Animator.SetFloat("upperBodyTurn", -forwardDot, 0.1f, Time.deltaTime);
			}
			else
			{
				entity.Animator.SetFloat("upperBodyTurn", forwardDot, 0.1f, Time.deltaTime);
			}
		}
	}

	private void Motion(PlayerEntity entity, float t)
	{
		// Returns early when the keeper is already on the spot or already walking, so repeated
		// calls keep a single walk.
		if (entity.transform.position == m_formationPosition || m_currentState == GoalieState.eMotion) { return; }

		if (entity.Animator.GetBool(AnimationHashController.GetHashID("ss_gkp_active")))
		{
			entity.Animator.SetBool(AnimationHashController.GetHashID("ss_gkp_active"), false);
		}
		m_currentState = GoalieState.eMotion;
	}

	private void Strafe(PlayerEntity entity, Vector3 destination, float movement_x, float movement_y, float t)
	{
		// A strafe in progress is never restarted; the tween's completion sets eNone so the next
		// strafe can begin.
		if (entity.transform.position == destination || m_currentState == GoalieState.eStrafe) { return; }
		m_currentState = GoalieState.eStrafe;

		Vector3 sourcePos = entity.transform.position;
		entity.Animator.SetFloat("movement_x", movement_x);
		entity.Animator.SetFloat("movement_y", movement_y);
		m_movement_x = movement_x;
		m_movement_y = movement_y;
		float lerp = 0f;
		// A linear tween of a 0 to 1 value over t seconds is applied on each update as a lerp
		// between the start position and the destination captured here.
		m_strafeTween = DOTween.To(
			(value) => lerp = value,
			0f, 1f, t).SetEase(Ease.Linear).OnUpdate(
			() => {
			entity.transform.position = Vector3.Lerp(sourcePos, destination, lerp);
		}
		).OnComplete(
			() => m_currentState = GoalieState.eNone
		);
	}

	public override void Execute(PlayerEntity entity)
	{
		if(m_currentState == GoalieState.eMotion)
		{
			// Speed is computed with a time of 1; the walk ends when the navigation call reports
			// arrival, and the rest of Execute is skipped while walking.
			float moveSpeed = entity.ComputePlayerSpeedToDestination(m_formationPosition, 1);
			if(PlayerNavigationSys.UpdatePlayerEntityPosition(entity, m_formationPosition, moveSpeed, true))
			{
				m_currentState = GoalieState.eNone;
			}
			return;
		}

		// Ready within 60 yards of the ball while the game runs, idle otherwise.
		bool deployed = Vector3.Distance(entity.transform.position, entity.Ball.transform.position) < entity.Pitch.YardsToUnits(60f);
		if ( deployed && !Simulation.Instance.IsPaused )
		{
			m_nextState = GoalieState.eReady;
		}
		else
		{
			m_nextState = GoalieState.eIdle;
		}
		
		// Transitions wait while a strafe is running; eNone never equals the next state, so a
		// finished walk or strafe falls into eIdle or eReady here.
		if ( m_currentState != m_nextState && m_currentState != GoalieState.eStrafe )
		{
			switch ( m_nextState )
			{
			case GoalieState.eIdle:
				entity.Animator.SetBool(AnimationHashController.GetHashID("ss_gkp_active"), false);
				m_movement_x = 0f;
				m_movement_y = 0f;
				break;
			case GoalieState.eReady:
				entity.Animator.SetBool(AnimationHashController.GetHashID("ss_gkp_active"), true);
				m_movement_x = 0f;
				m_movement_y = 0f;
				break;
			}
			m_currentState = m_nextState;
		}
		
		// update animation parameters
		entity.Animator.SetFloat("movement_x", m_movement_x, 0.1f, Time.deltaTime);
		entity.Animator.SetFloat("movement_y", m_movement_y, 0.1f, Time.deltaTime);

		Vector3 goalToBall = entity.Ball.transform.position - entity.Team.GoalPosition;
		goalToBall.y = 0f;
		float forwardDot = Vector3.Dot(entity.Team.GoalTransform.forward, goalToBall.normalized);
		// A positive dot product means the ball lies on the field side of the goal, along the
		// goal's forward direction.
		if (forwardDot > 0f && !Simulation.Instance.IsPaused )
		{
			// A keeper who is the current pass target skips strafing and the upper-body turn for
			// this frame.
			if(PlayerPassSys.PassTarget != null && PlayerPassSys.PassTarget == entity){return;}

			Vector3 goalRight = entity.Team.GoalTransform.right;
			// goalRight is flipped for the goal at positive z, mirroring the sideways direction
			// between the two ends.
			if(entity.Team.GoalPosition.z > 0f)
			{
				goalRight = -goalRight;
			}
			if(entity.Ball.transform.position.x > entity.Team.GoalPosition.x)
			{
				// The offset from the goal centre grows as the ball's angle widens: with goal size
				// 8 and a dot product of 0.75 the keeper aims 2 units to the side, and x is then
				// clamped to within half the goal size of the centre.
				Vector3 targetPos = entity.Team.GoalPosition + entity.Pitch.GoalSize * (1 - forwardDot) * goalRight;
				Vector3 targetPos2 = new Vector3(targetPos.x, 0, entity.transform.position.z);
				// Distance is measured before the clamp; only a gap beyond 3 yards starts a
				// strafe, which lasts one clip length.
				float distance = Vector3.Distance(targetPos2, entity.transform.position);
				targetPos2.x = Mathf.Clamp(targetPos2.x, entity.Team.GoalPosition.x - entity.Pitch.GoalSize * 0.5f, entity.Team.GoalPosition.x + entity.Pitch.GoalSize * 0.5f);
				if(distance > entity.Pitch.YardsToUnits(3))
				{
					float clipTime = entity.GetAnimationClip("Goalie_Strafe_R").length;
					if (!entity.Animator.GetBool(AnimationHashController.GetHashID("ss_gkp_active")))
					{
						entity.Animator.SetBool(AnimationHashController.GetHashID("ss_gkp_active"), true);
					}
					// goalRight's x component becomes the movement_x blend value for the strafe.
					Strafe(entity, targetPos2, goalRight.x, 0f, clipTime);
				}
			}
			else
			{
				Vector3 targetPos = entity.Team.GoalPosition - entity.Pitch.GoalSize * (1 - forwardDot) * goalRight;
				Vector3 targetPos2 = new Vector3(targetPos.x, 0, entity.transform.position.z);
				float distance = Vector3.Distance(targetPos2, entity.transform.position);
				targetPos2.x = Mathf.Clamp(targetPos2.x, entity.Team.GoalPosition.x - entity.Pitch.GoalSize * 0.5f, entity.Team.GoalPosition.x + entity.Pitch.GoalSize * 0.5f);
				if(distance > entity.Pitch.YardsToUnits(3))
				{
					float clipTime = entity.GetAnimationClip("Goalie_Strafe_L").length;
					if (!entity.Animator.GetBool(AnimationHashController.GetHashID("ss_gkp_active")))
					{
						entity.Animator.SetBool(AnimationHashController.GetHashID("ss_gkp_active"), true);
					}
					Strafe(entity, targetPos2, -goalRight.x, 0f, clipTime);
				}
			}
		}

		UpdateUpperBodyTurn(entity);
	}
	
	public override void Exit(PlayerEntity entity)
	{
		// Resets the upper-body layer and stops any strafe tween so it stops moving the keeper
		// after the state ends.
		entity.Animator.SetLayerWeight(1, 0f);
		if (m_strafeTween != null) { m_strafeTween.Kill(); m_strafeTween = null; }
		Debug.Log( string.Format("Exit -> [{0}]-[{1}] StateGoalKeeper", entity.Team.Id, entity.PitchPosition) );
	}
	
	public override void OnDrawGizmos()
	{
		base.OnDrawGizmos();
	}
	
}
