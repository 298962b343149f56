/*
 * Runs a player's headed catch of an incoming pass. Enter reads the pass destination and catch
 * mask from the parameter dictionary and asks the team state for the follow-up action. Execute
 * counts down to fire the catch animation and moves the player toward the ball's landing point.
 * The "head" animation event releases the ball into the pre-chosen action, and "headFinish" hands
 * control back to the team FSM.
 */
using UnityEngine;
using System.Collections.Generic;
using Assets.Scripts.Simulation;

public class StateCatchPassHeader : FSMState<PlayerEntity>
{
	private bool m_rotateToTarget = true;
	private string m_catchMask;
	private bool m_intercept;

	public float m_moveSpeed;
	public Vector3 m_ballDestination;
	private float m_totalPassTime;
	/// <summary>
	/// Follow-up action chosen once in Enter and carried out on the "head" event; its
	/// "playerEntity" entry is the player the header is aimed at.
	/// </summary>
	private Dictionary<string, object> m_nextAction;
	private PlayerEntity m_passTarget;

	public override void Enter(PlayerEntity entity, object param = null)
	{
		Dictionary<string, object> dict = (Dictionary<string, object>)param;
		m_nextAction = entity.Team.CurrentState.QueryNextAction(entity, ePlayerEvent.eHeaderBall);
		m_passTarget = (PlayerEntity)(m_nextAction ["playerEntity"]);
		
		// Every field is reset because the same state object is entered again; -1 means no clip
		// event time was found, which makes Execute fire the catch trigger on its first frame.
		m_totalPassTime = -1f;
		m_catchMask = null;
		m_rotateToTarget = true;
		m_intercept = false;
		m_ballDestination = (Vector3)dict["destination"];
		m_catchMask = (string)dict["catchMask"];
		// "destination" and "catchMask" are read without a check, while "intercept" is optional
		// and defaults to false.
		if (dict.ContainsKey("intercept"))
		{
			m_intercept = (bool)dict["intercept"];
		}
		float eventTime = 0f;
		// Delays the catch trigger so the clip's "head" event meets the ball: with a total pass
		// time of 1.5 s and the event 0.4 s into the clip, the trigger fires after 1.1 s.
		if (entity.GetAnimationClipEventTime ("Header", "head", ref eventTime)) {
			m_totalPassTime = entity.Ball.TotalPassTime - eventTime;
		}
		// Speed is set to reach the destination within the ball's full pass time, not the
		// shortened trigger delay.
		m_moveSpeed = entity.ComputePlayerSpeedToDestination (m_ballDestination, entity.Ball.TotalPassTime);

		Debug.Log(string.Format("StateCatchPassHeader:Enter TotalPassTime:{0},eventTime:{1} [[{2}]-[{3}]]", entity.Ball.TotalPassTime, eventTime, entity.Team.Id,entity.PitchPosition));

	}
		
	public override void Execute(PlayerEntity entity)
	{
		if (m_totalPassTime > 0f)
		{
			m_totalPassTime -= Time.deltaTime;
		}

		// Runs once the countdown drops below zero; pinning the timer at 0 stops both branches
		// from running again, so the trigger fires once per entry.
		if (m_totalPassTime < 0f)
		{
			m_totalPassTime = 0f;
			Debug.Log( string.Format("StateCatchPassHeader:Execute {0} [{1}]-[{2}] ", m_catchMask, entity.Team.Id, entity.PitchPosition));
			entity.Animator.SetTrigger(AnimationHashController.GetHashID(m_catchMask));
		}
		

		// While rotation is still enabled and the move call returns true, the player faces a
		// direction made from the pass target direction minus the ball's forward vector.
		if ( m_rotateToTarget 
			&& entity.MoveForwardOverSpeed( m_ballDestination, Mathf.Max(0.1f,m_moveSpeed), false))
		{
			Vector3 targetDir = (m_passTarget.transform.position - entity.transform.position).normalized;
			Vector3 passDir = (targetDir - entity.Ball.transform.forward).normalized;
			entity.LookAt(passDir);
		}
		
		// update upper body turn
		entity.UpdateUpperBodyTurn(1);
	}
	
	public override void OnAnimationEvent(string ev, PlayerEntity entity)
	{
		Debug.Log( string.Format("StateCatchPassHeader:OnAnimationEvent [{0}]-[{1}-[{2}]", ev, entity.Team.Id, entity.PitchPosition) );
		if (ev == "head")
		{
			// At contact the ball leaves its pass state, possession flips if this was an
			// interception, and the action queried in Enter is carried out.
			entity.Ball.FSM.ChangeState<BallStateIdle>();
			if (m_intercept)
			{
				Simulation.Instance.PossessionChanged();
			}

			Simulation.Instance.PlayPassFX(entity.transform.position);
			entity.Team.CurrentState.ExecuteAction(entity, ePlayerEvent.eHeaderBall, m_nextAction);
			// Ends the turn toward the pass target in Execute once the ball has been headed on.
			m_rotateToTarget = false;
		}
		else if (ev == "headFinish")
		{
			// finish head state
			entity.Team.FSM.OnEvent( new Dictionary<string, object>(){{"tag1",ePlayerEvent.eHeaderFinished},{"tag2",entity}});
		}
	}
	
	public override void Exit(PlayerEntity entity)
	{
		Debug.Log( string.Format("Exit -> [{0}]-[{1}] StateCatchPassHeader", entity.Team.Id, entity.PitchPosition) );
	}
}
