/*
 * Runs a first-time shot by a player meeting an incoming pass. Enter reads the ball destination,
 * the forced-goal flag and the catch trigger name. It works out how long to wait before the strike
 * animation and the run speed needed to reach the ball in TotalPassTime. The shot target is chosen
 * as in the open-play shot, but with a plain 0 to 1 roll that goes off target above 0.7. Execute
 * counts down, fires the catch trigger once, and runs the player to the ball while facing the
 * opponent goal. The "shoot" and "finish" events then release the ball and report back.
 */
using System;
using System.Collections.Generic;
using ss.quadrant;
using UnityEngine;
using Assets.Scripts.Simulation;

[RequireComponent (typeof (AudioSource))]
public class StateShootInstant : FSMState<PlayerEntity> {
	private Vector3 m_ballDestination;
	private Vector3 m_shotDestination;
	private string m_catchMask;
	private bool m_forceScore;
	private float m_totalPassTime;
	/// <summary>
	/// Run speed computed so the player reaches m_ballDestination within the pass time.
	/// </summary>
	public float m_moveSpeed;
	private bool m_rotateToTarget;
	private string m_nearMiss = string.Empty;


	public StateShootInstant() {}

	public override void Enter(PlayerEntity entity, object param = null) {
		Dictionary<string,object> dict = (Dictionary<string,object>)param;
		m_nearMiss = string.Empty;
		m_ballDestination = (Vector3)dict ["destination"];
		m_forceScore = (bool)dict ["success"];
		m_catchMask = (string)dict ["catchMask"];


		float eventTime = 0.0f;
		// Subtracting the clip's "shoot" event time starts the animation so that contact lines up
		// with the ball's arrival. For example, a pass of 1.2 s and an event at 0.4 s gives a
		// trigger after 0.8 s.
		if (entity.GetAnimationClipEventTime("Strike_R", "shoot", ref eventTime))
			m_totalPassTime = entity.Ball.TotalPassTime - eventTime;

		m_rotateToTarget = true;
		m_moveSpeed = entity.ComputePlayerSpeedToDestination (m_ballDestination, entity.Ball.TotalPassTime);

		TeamEntity opponentTeam = Simulation.Instance.GetOpponentTeam(entity);
		Vector3 goal = opponentTeam.GoalPosition;

		if(m_forceScore){
			Vector3 vToGoal = (entity.transform.position - opponentTeam.GKP.Team.GoalTransform.position).normalized;
			float angleToGoal = Vector3.Angle (opponentTeam.GKP.Team.GoalTransform.forward, vToGoal);

			if(Mathf.Abs(angleToGoal)>60.0f){
				int posY = UnityEngine.Random.Range (0, 2);
				entity.Ball.TargetShootQuad = Quadrant.GetQuadrant (opponentTeam.GKP, 1, posY);	
			}
			else
				entity.Ball.TargetShootQuad = Quadrant.GetShotSuccessDestinationQuadrant(opponentTeam.GKP);
			m_shotDestination = entity.Ball.TargetShootQuad.vPos;

		}else{
			// Unlike the open-play shot, this roll ignores Attack and keeper position, so about
			// 30% of unforced shots go off target.
			float failShot = UnityEngine.Random.Range(0.0f, 1.0f);
			if (failShot > 0.7f) {
				entity.Ball.TargetShootQuad = null;
				float whereIsTheShot = UnityEngine.Random.Range(0.0f, 1.0f);
				if (whereIsTheShot < 0.33) {
					float hX = UnityEngine.Random.Range(0.0f, entity.Pitch.GoalSize * 0.5f);
					float y = UnityEngine.Random.Range(0.0f, 1.0f);
					// Same over-the-bar band as the open-play shot. Staying inside GoalSafeZone
					// tags an upper near miss.
					float hY = entity.Pitch.GoalHeight + UnityEngine.Random.Range(0.0f, entity.Pitch.GoalSafeZone);
					if (y > 0.5f)
						hY += UnityEngine.Random.Range(0.0f, 1.5f);
					else
						m_nearMiss = "miss_lowthreshold_upper";

					m_shotDestination = new Vector3 (goal.x + entity.Pitch.GoalSize * 0.5f+ hX, hY, goal.z + entity.Team.OpponentGoalDirection.z*entity.Radius*3);
				} else {
					float hY = UnityEngine.Random.Range(0.0f,entity.Pitch.GoalHeight*2.0f);
					float nearMissHDelta = entity.Pitch.GoalSafeZone;
					float nearMissX = entity.Pitch.GoalSize*2.0f;
					float y = UnityEngine.Random.Range(0.0f, 1.0f);

					// Wide misses start within GoalSafeZone of the post. Half the time up to two
					// goal widths are added; otherwise a low one is tagged as a side near miss.
					float hX = UnityEngine.Random.Range(0.0f, nearMissHDelta);
					if (y > 0.5f) {
						hX += UnityEngine.Random.Range(0.0f, nearMissX);
					} else
					if(hY < entity.Pitch.GoalHeight + entity.Pitch.GoalSafeZone)
						m_nearMiss = "miss_lowthreshold_side";

					float oddRight = 1.0f;
					if (whereIsTheShot < 0.66)
						oddRight =  -1.0f;

					m_shotDestination = new Vector3 (goal.x + (entity.Pitch.GoalSize * 0.5f + hX)*oddRight, hY, goal.z + entity.Team.OpponentGoalDirection.z*entity.Radius*3);
				}
			} else {
				entity.Ball.TargetShootQuad = Quadrant.GetShotFailDestinationQuadrant(opponentTeam.GKP);
				m_shotDestination = entity.Ball.TargetShootQuad.vPos;

			}
		}

		Debug.Log(string.Format("StateShootInstant:Enter TotalPassTime:{0},eventTime:{1} [[{2}]-[{3}]]",
			entity.Ball.TotalPassTime, eventTime,
			entity.Team.Id, entity.PitchPosition)
		);
	}

	public override void Execute(PlayerEntity entity) {
		if (m_totalPassTime > 0.0f) {
			m_totalPassTime -= Time.deltaTime;
		}

		// The value is clamped after crossing below zero, so the trigger fires once. If eventTime
		// exceeds TotalPassTime, it starts negative and fires on the first frame.
		if (m_totalPassTime < 0.0f) {
			m_totalPassTime = 0.0f;

			Debug.Log(string.Format("StateShootInstant:Execute {0} [{1}]-[{2}] ", m_catchMask, entity.Team.Id, entity.PitchPosition));
			entity.Animator.SetTrigger(AnimationHashController.GetHashID(m_catchMask));
		}

		// The speed is floored at 0.1 so a zero or negative computed speed still moves the player.
		// The facing turn runs only when the move call returns true.
		if(m_rotateToTarget && entity.MoveForwardOverSpeed (m_ballDestination, Mathf.Max(0.1f, m_moveSpeed))) {
			Vector3 vTargetDir = (entity.Team.OpponentGoalPosition - entity.transform.position).normalized;
 			entity.LookAt( vTargetDir );
		}

		// Upper-body turn is refreshed every frame, even after the shot.
		entity.UpdateUpperBodyTurn (1);
	}
		
	public override void OnAnimationEvent(string ev, PlayerEntity entity) {

		Debug.Log(string.Format("StateShootInstant:OnAnimationEvent [{0}]-[{1}-[{2}]", ev, entity.Team.Id, entity.PitchPosition));
		if (ev == "shoot") {
			// Stops the run-and-face block in Execute once the ball is struck.
			m_rotateToTarget = false;
			Simulation.Instance.PlayerBall = null;
			Simulation.Instance.IsPaused = false;
			Simulation.Instance.PlayShotFX (entity.transform.position);

			entity.Ball.Shoot (entity, m_shotDestination, entity.Ball.MaxSpeed, m_forceScore);
			TeamEntity opponentTeam = Simulation.Instance.GetOpponentTeam(entity);
			// Flight time is estimated at constant MaxSpeed for the keeper's timing.
			float ballImpactTime = Vector3.Distance (m_shotDestination, entity.Ball.transform.position) / entity.Ball.MaxSpeed;
			opponentTeam.GKP.FSM.ChangeState<StateGoalKeeperCatch> (
				new Dictionary<string, object> () {
					{ "forceScore", m_forceScore },
					{ "ballDestination", m_shotDestination },
					{ "impactTime", ballImpactTime },
					{ "nearMiss", m_nearMiss}
				}
			);
		}
		else if(ev=="finish"){
			Dictionary<string,object> dict = new Dictionary<string,object>();
			dict ["tag1"] = ePlayerEvent.eShootFinshed;
			dict ["tag2"] = entity;
			entity.Team.FSM.OnEvent(dict);
		}
	}

	public override void Exit(PlayerEntity entity) {
		Debug.Log(string.Format("Exit -> [{0}]-[{1}] StateHeaderShoot", entity.Team.Id, entity.PitchPosition));
	}

}
