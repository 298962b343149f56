/*
 * Runs a player's stun catch of a pass, using the same countdown scheme as the header catch. Enter
 * picks the left or right stun clip from the catch mask and times the catch trigger so the clip's
 * "stun" event meets the ball. It also sets a speed to reach the landing point. On the "stun"
 * event the ball goes idle and the team FSM receives eStunBall; "stunFinish" sends eStunFinish.
 */
using UnityEngine;
using System.Collections.Generic;
using Assets.Scripts.Simulation;

public class StateCatchPassStun : FSMState<PlayerEntity>
{
	public Vector3 intercept;
	private string m_catchMask;

	private bool m_intercept;

	public float m_moveSpeed;
	public Vector3 m_ballDestination;

	private float m_totalPassTime;

	public override void Enter( PlayerEntity entity, object param = null )
	{
		Dictionary<string,object> dict = (Dictionary<string, object>)param;
		m_totalPassTime = -1f;
		m_intercept = false;
		m_ballDestination = (Vector3)dict ["destination"];

		if (dict.ContainsKey("intercept")) {
			m_intercept = (bool)dict ["intercept"];
		}
		m_catchMask = (string)dict ["catchMask"];
		// Any mask other than "plyr_stun_pass_l" uses the right-hand clip, whose "stun" event time
		// sets the trigger delay.
		string playBack = "StunPass_R";
		if (m_catchMask == "plyr_stun_pass_l") {
			playBack = "StunPass_L";
		}

		float stunTime = 0f;
		if (entity.GetAnimationClipEventTime (playBack, "stun", ref stunTime)) {
			// The timer stays at -1 when the event time is not found, so the trigger fires on the
			// first Execute.
			m_totalPassTime = entity.Ball.TotalPassTime - stunTime;			
		}
		
		m_moveSpeed = entity.ComputePlayerSpeedToDestination(m_ballDestination, entity.Ball.TotalPassTime);
		Debug.Log( string.Format("Enter -> [{0}]-[{1}-[{2}]] StateCatchPassStun", m_totalPassTime, entity.Team.Id, entity.PitchPosition) );
	}
	
	public override void Execute(PlayerEntity entity)
	{
		if (m_totalPassTime > 0)
		{
			m_totalPassTime -= Time.deltaTime;
		}
		// Fires the catch trigger once, then pins the timer at 0 so neither branch runs again.
		if (m_totalPassTime < 0f)
		{
			m_totalPassTime = 0f;
			Debug.Log( string.Format("StateCatchPassStun:Execute {0} [{1}]-[{2}] ", m_catchMask, entity.Team.Id, entity.PitchPosition));
			entity.Animator.SetTrigger(AnimationHashController.GetHashID(m_catchMask));
		}

		// Moves toward the landing point at a speed of at least 0.1, so a computed speed of zero
		// still makes progress.
		bool stunPass = entity.MoveForwardOverSpeed (m_ballDestination, Mathf.Max(0.1f,m_moveSpeed), false);

		// update upper body turn
		entity.UpdateUpperBodyTurn(1);
	}
	
	public override void OnAnimationEvent(string ev, PlayerEntity entity)
	{
		Debug.Log( string.Format("StateCatchPassStun:OnAnimationEvent [{0}]-[{1}-[{2}]", ev, entity.Team.Id, entity.PitchPosition) );
		if (ev == "stun")
		{
			entity.Ball.FSM.ChangeState<BallStateIdle>();
			// An interception hands over possession before the team FSM reacts to eStunBall.
			if (m_intercept)
			{
				Simulation.Instance.PossessionChanged();
			}

			Simulation.Instance.PlayPassFX(entity.transform.position);

			entity.Team.FSM.OnEvent( new Dictionary<string, object>(){{"tag1",ePlayerEvent.eStunBall},{"tag2",entity}});
		}
		else if (ev == "stunFinish")
		{
			entity.Team.FSM.OnEvent( new Dictionary<string, object>(){{"tag1",ePlayerEvent.eStunFinish},{"tag2",entity}});
		}
	}
	
	public override void Exit(PlayerEntity entity)
	{
		Debug.Log( string.Format("Exit -> [{0}]-[{1}] StateCatchPassStun", entity.Team.Id, entity.PitchPosition) );
	}
}
