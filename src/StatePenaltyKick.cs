/*
 * Runs a penalty taker. Enter takes a boxed bool that forces a goal, sets the "penaltyKick"
 * animator bool, and picks where the shot goes. When the goal is not forced, a roll above 0.8
 * (about one in five) sends the ball off target; otherwise the target comes from
 * Quadrant.GetShotFailDestinationQuadrant. The "penaltyKick" animation event shoots at the ball's
 * MaxSpeed, clears the penalty flag and hands the opposing keeper the destination and an impact
 * time. Execute then returns the taker to StateIdle.
 */
using System;
using System.Collections.Generic;
using ss.quadrant;
using UnityEngine;
using Assets.Scripts.Simulation;

public class StatePenaltyKick : FSMState<PlayerEntity> {
	private bool m_forceScore;
	private Vector3 m_shotDestination = new Vector3();

	public StatePenaltyKick() {}

	public override void Enter(PlayerEntity entity, object param = null) {

		// The parameter must be a boxed bool, because unboxing null throws.
		m_forceScore = (bool)param;
		entity.Animator.SetBool("penaltyKick", true);

		TeamEntity opponentTeam = Simulation.Instance.GetOpponentTeam(entity);
		entity.transform.parent = null;

		Vector3 goal = entity.Team.OpponentGoalPosition;

		if(m_forceScore){
			entity.Ball.TargetShootQuad = Quadrant.GetShotSuccessDestinationQuadrant(opponentTeam.GKP);
			m_shotDestination = entity.Ball.TargetShootQuad.vPos;
		}else{
			float failShot = UnityEngine.Random.Range(0.0f, 1.0f);
			if (failShot > 0.8f) {
				// Off-target shots carry no target quadrant; only quadrant-based shots set one.
				entity.Ball.TargetShootQuad = null;
				float whereIsTheShot = UnityEngine.Random.Range(0.0f, 1.0f);
				// Below 0.33 the ball goes over the bar on the +x side of the goal. From 0.33 to
				// 0.66 it goes wide on the -x side, and above 0.66 wide on the +x side.
				if (whereIsTheShot < 0.33) {
					float hX = UnityEngine.Random.Range(0.0f, entity.Pitch.GoalSize * 0.5f);
					float y = UnityEngine.Random.Range(0.0f, 1.0f);
					// Height is GoalHeight plus up to 0.5, and half the time up to 1.5 more, so
					// the ball always clears the bar.
					float hY = entity.Pitch.GoalHeight + UnityEngine.Random.Range(0.0f, .5f);
					if (y > 0.5f)
						hY += UnityEngine.Random.Range(0.0f, 1.5f);

					// The depth is placed three player radii from the goal line along the opponent
					// goal direction.
					m_shotDestination = new Vector3 (goal.x + entity.Pitch.GoalSize * 0.5f+ hX, hY, goal.z + entity.Ball.LastKicker.Team.OpponentGoalDirection.z*entity.Radius*3);
				} else {
					float hY = UnityEngine.Random.Range(0.0f,entity.Pitch.GoalHeight*2.0f);
					float nearMissHDelta = 0.5f;
					float nearMissX = entity.Pitch.GoalSize*2.0f;
					float y = UnityEngine.Random.Range(0.0f, 1.0f);

					float hX = UnityEngine.Random.Range(0.0f, nearMissHDelta);
					if (y > 0.5f)
						hX += UnityEngine.Random.Range(0.0f, nearMissX);

					float oddRight = 1.0f;
					if (whereIsTheShot < 0.66)
						oddRight =  -1.0f;

					// For example, with GoalSize 7, hX 0.3 and oddRight -1, x is goal.x - 3.8,
					// just past the post.
					m_shotDestination = new Vector3 (goal.x + (entity.Pitch.GoalSize * 0.5f + hX)*oddRight, hY, goal.z + entity.Ball.LastKicker.Team.OpponentGoalDirection.z*entity.Radius*3);
				}
			} else {
				entity.Ball.TargetShootQuad = Quadrant.GetShotFailDestinationQuadrant(opponentTeam.GKP);
				m_shotDestination = entity.Ball.TargetShootQuad.vPos;
			}
		}
	}

	public override void Execute(PlayerEntity entity) {
		// The bool is cleared once the kick event fires, so on the next frame the taker goes idle.
		bool result = entity.Animator.GetBool(AnimationHashController.GetHashID("penaltyKick"));
		if (result == false) {
			entity.FSM.ChangeState<StateIdle> (null);
		}
	}

	public override void Exit(PlayerEntity entity) {

		entity.Animator.SetBool("penaltyKick", false);
	}
		
	public override void OnAnimationEvent(string ev, PlayerEntity entity) {
		
		if (ev == "penaltyKick") {
			// Here the third argument is the ball's MaxSpeed, as in the open-play shot
			// states.
			entity.Ball.Shoot(entity, m_shotDestination, entity.Ball.MaxSpeed, m_forceScore);

			TeamEntity opponentTeam = Simulation.Instance.GetOpponentTeam(entity);
			Simulation.Instance.IsPenalty = false;
			// Flight time is estimated at constant MaxSpeed; 11 units at 22 per second gives 0.5
			// s.
			float ballImpactTime = Vector3.Distance(m_shotDestination, entity.Ball.transform.position) / entity.Ball.MaxSpeed;
			opponentTeam.GKP.FSM.ChangeState<StateGoalKeeperCatch>(
				new Dictionary<string, object>()
				{
					{"forceScore", m_forceScore},
					{"ballDestination", m_shotDestination },
					{"impactTime", ballImpactTime}
				}
			);
			entity.Animator.SetBool("penaltyKick", false);
		}
	}
}
