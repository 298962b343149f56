/*
 * Runs an open-play shot. Enter stops the shooter, marks them as ball holder and picks a shot
 * destination. A forced goal uses a quadrant chosen by the shooting angle. Other shots may go off
 * target, depending on a roll weighted by Attack and on the keeper's position, and close misses
 * get a near-miss tag. If the destination is more than 60 degrees off the facing direction,
 * Execute turns the player first and then fires a random left or right strike trigger. The "shoot"
 * animation event releases the ball and hands the opposing keeper its catch parameters. The
 * "finish" event reports eShootFinshed to the team FSM.
 */
using System;
using System.Collections.Generic;
using ss.quadrant;
using UnityEngine;
using Assets.Scripts.Simulation;

[RequireComponent (typeof (AudioSource))]
public class StateShoot : FSMState<PlayerEntity> {
	private bool m_forceScore;
	private bool m_rotateToTarget;				
	private Vector3 m_shotDestination;
	private bool m_freekick;
	private bool m_kickDone;
	/// <summary>
	/// Near-miss tag passed to the keeper; it stays empty unless an off-target shot lands in the
	/// GoalSafeZone band.
	/// </summary>
	private string m_nearMiss = string.Empty;

	public StateShoot() {}

	public override void Enter(PlayerEntity entity, object param = null) {
		Debug.Log(string.Format("Enter -> [{0}]-[{1}] StateShoot", entity.Team.Id, entity.PitchPosition));
		m_kickDone = false;
		m_freekick = Simulation.Instance.IsPaused;
		m_nearMiss = string.Empty;
		entity.Stop();
		Simulation.Instance.PlayerBall = entity;
		// A null parameter means an ordinary shot that is not forced to score.
		m_forceScore = param != null ? (bool)param : false;
	
		TeamEntity opponentTeam = Simulation.Instance.GetOpponentTeam(entity);
		Vector3 goal = opponentTeam.GoalPosition;

		if(m_forceScore){
			// Measures the angle between the goal's forward axis and the direction from goal to
			// shooter. Beyond 60 degrees the shot is taken from a wide angle.
			Vector3 vToGoal = (entity.transform.position - opponentTeam.GKP.Team.GoalTransform.position).normalized;
			float angleToGoal = Vector3.Angle (opponentTeam.GKP.Team.GoalTransform.forward, vToGoal);

			if(Mathf.Abs(angleToGoal)>60.0f){
				// The integer Range excludes its upper bound, so posY is 0 or 1.
				int posY = UnityEngine.Random.Range (0, 2);
				entity.Ball.TargetShootQuad = Quadrant.GetQuadrant (opponentTeam.GKP, 1, posY);	
			}
			else
				entity.Ball.TargetShootQuad = Quadrant.GetShotSuccessDestinationQuadrant(opponentTeam.GKP);
			
			m_shotDestination = entity.Ball.TargetShootQuad.vPos;

		}else{
			// The roll is 0 to 0.75 plus Attack/10 × 0.25. With Attack 8 and a roll of 0.6 the
			// result is 0.6 + 0.2 = 0.8, above 0.7, so a higher Attack makes the off-target branch
			// more likely.
			float failShot = UnityEngine.Random.Range(0.0f, 0.75f) + ((float)entity.PlayerInstance.Attack/10)*0.25f;
			// Positive only when the opposing keeper lies ahead of the shooter along this team's
			// goal forward axis; otherwise the quadrant path is always used.
			float shootToTarget = Vector3.Dot(entity.Team.GoalTransform.forward, (opponentTeam.GKP.transform.position - entity.transform.position).normalized);
			if (failShot > 0.7f && shootToTarget > .0f) {
				entity.Ball.TargetShootQuad = null;
				float whereIsTheShot = UnityEngine.Random.Range(0.0f, 1.0f);
				if (whereIsTheShot < 0.33) {
					float hX = UnityEngine.Random.Range(0.0f, entity.Pitch.GoalSize * 0.5f);
					float y = UnityEngine.Random.Range(0.0f, 1.0f);
					// The ball starts within GoalSafeZone above the bar. Half the time it rises up
					// to 1.5 more; otherwise it stays in that band and is tagged as an upper near
					// miss.
					float hY = entity.Pitch.GoalHeight + UnityEngine.Random.Range(0.0f, entity.Pitch.GoalSafeZone);
					if (y > 0.5f)
						hY += UnityEngine.Random.Range(0.0f, 1.5f);
					else
						m_nearMiss = "miss_lowthreshold_upper";
					
					m_shotDestination = new Vector3 (goal.x + entity.Pitch.GoalSize * 0.5f + hX, hY, goal.z + entity.Team.OpponentGoalDirection.z*entity.Radius*3);
				} else {
					float hY = UnityEngine.Random.Range(0.0f,entity.Pitch.GoalHeight*2.0f);
					float nearMissHDelta = entity.Pitch.GoalSafeZone;
					float nearMissX = entity.Pitch.GoalSize*2.0f;
					float y = UnityEngine.Random.Range(0.0f, 1.0f);

					float hX = UnityEngine.Random.Range(0.0f, nearMissHDelta);
					// A side near miss is tagged only when no extra width is added and the height
					// is below bar plus GoalSafeZone.
					if (y > 0.5f)
						hX += UnityEngine.Random.Range(0.0f, nearMissX);
					else if(hY < entity.Pitch.GoalHeight + entity.Pitch.GoalSafeZone)
						m_nearMiss = "miss_lowthreshold_side";

					float oddRight = 1.0f;
					if (whereIsTheShot < 0.66)
						oddRight =  -1.0f;

					// The sign puts the ball past the -x post for rolls of 0.33 to 0.66 and past
					// the +x post above that.
					m_shotDestination = new Vector3 (goal.x + (entity.Pitch.GoalSize * 0.5f + hX)*oddRight, hY, goal.z + entity.Team.OpponentGoalDirection.z*entity.Radius*3);
				}
			} else {
				entity.Ball.TargetShootQuad = Quadrant.GetShotFailDestinationQuadrant(opponentTeam.GKP);
				m_shotDestination = entity.Ball.TargetShootQuad.vPos;
			}
		}

		Vector3 goalPos = m_shotDestination;
		goalPos.y = 0.0f;
		Vector3 vToTarget = (m_shotDestination - entity.transform.position).normalized;
	    // Same 60-degree threshold as the pass state. Under it, a strike trigger fires right away
	    // with even odds of left or right.
	    m_rotateToTarget = (Vector3.Angle(vToTarget, entity.transform.forward) > 60.0f);
        if(m_rotateToTarget == false)
         {
             if (UnityEngine.Random.Range(0.0f, 1.0f) < 0.5f)
                entity.Animator.SetTrigger(AnimationHashController.GetHashID("plyr_strike_l"));
             else
                entity.Animator.SetTrigger(AnimationHashController.GetHashID("plyr_strike_r"));
        }
	}

	public override void Execute(PlayerEntity entity) {
        if (m_rotateToTarget)
        {
			if (entity.LookAt((m_shotDestination - entity.transform.position))){
                m_rotateToTarget = false;
                if (UnityEngine.Random.Range(0.0f, 1.0f) < 0.5f)
                    entity.Animator.SetTrigger(AnimationHashController.GetHashID("plyr_strike_l"));
                else
                    entity.Animator.SetTrigger(AnimationHashController.GetHashID("plyr_strike_r"));
            }
        }

		if (!m_kickDone) {
			// Unlike the pass state, the ball follows the foot node in all three axes.
			entity.Ball.transform.position = Vector3.Lerp (entity.Ball.transform.position, entity.BallNode.transform.position, Time.deltaTime * 5.0f);
		}
	}
		
	public override void OnAnimationEvent(string ev, PlayerEntity entity) {
		
		if (ev == "shoot"){
			m_kickDone = true;
			// At contact the shooter no longer holds the ball and any pause is lifted.
			Simulation.Instance.PlayerBall = null;
			Simulation.Instance.IsPaused = false;
			Simulation.Instance.PlayShotFX (entity.transform.position);

			entity.Ball.Shoot(entity, m_shotDestination, entity.Ball.MaxSpeed, m_forceScore);
			TeamEntity opponentTeam = Simulation.Instance.GetOpponentTeam(entity);
			// Flight time is estimated at constant MaxSpeed so the keeper can time the catch.
			float ballImpactTime = Vector3.Distance(m_shotDestination, entity.Ball.transform.position) / entity.Ball.MaxSpeed;
				opponentTeam.GKP.FSM.ChangeState<StateGoalKeeperCatch>(
					new Dictionary<string, object>()
					{
						{"forceScore", m_forceScore},
						{"ballDestination", m_shotDestination },
						{"impactTime", ballImpactTime },
						{"nearMiss", m_nearMiss}
					}
				);

			// The static callback is optional and is invoked only when set.
			if (PlayerEntity.OnShootCallback != null)
				PlayerEntity.OnShootCallback (entity);
			
		}
		else if(ev=="finish"){
			Dictionary<string,object> dict = new Dictionary<string,object>();
			dict ["tag1"] = ePlayerEvent.eShootFinshed;
			dict ["tag2"] = entity;
			entity.Team.FSM.OnEvent(dict);
		}
	}

	public override void Exit(PlayerEntity entity) {
		Debug.Log(string.Format("Exit -> [{0}]-[{1}] StateShoot", entity.Team.Id, entity.PitchPosition));
	}
}
