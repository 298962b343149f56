/*
 * Runs a player's pass from wind-up to release. Enter reads the receiver, destination and action
 * from a dictionary parameter, then has PlayerPassSys choose a left or right animation trigger. It
 * fires that trigger at once, or leaves it for Execute to fire after the player has turned toward
 * the receiver. Until the pass happens, Execute draws the ball toward the player's foot node. The
 * "pass" or "stun" animation event performs the pass, and the matching end event reports
 * ePassFinished to the team FSM.
 */
using System.Collections.Generic;
using UnityEngine;

public class StatePass : FSMState<PlayerEntity> {
	/// <summary>
	/// Receiving player, taken from the "playerEntity" key. Both the rotation check and the pass
	/// event use it.
	/// </summary>
	private PlayerEntity		m_target;
	private bool				m_rotateToTarget;
	private Dictionary<string,object>	m_dict;
	/// <summary>
	/// Animator trigger hash, written through ref by QueryLRPassTrigger and fired later.
	/// </summary>
	private int					m_passMask;
	private bool				m_passDone;
	private Vector3				m_destination;

	public StatePass() {}

	public override void Enter(PlayerEntity entity, object param = null) {
		// Registers this player as the ball holder in the simulation and halts movement before the
		// kick animation.
		Simulation.Instance.PlayerBall = entity;
		entity.Stop();

		m_dict = param as Dictionary<string,object>;
		m_target = m_dict["playerEntity"] as PlayerEntity;
		m_destination = (Vector3)m_dict["destination"];
		ePlayerAction action = (ePlayerAction)m_dict["action"];
		// The plain pass triggers are used only for ePass outside the TikiTaka team state; any
		// other action, or the TikiTaka state, uses the stun-pass triggers.
		if (action == ePlayerAction.ePass && entity.Team.CurrentState.GetType() != typeof(StateTeamTikiTaka) )
			PlayerPassSys.QueryLRPassTrigger(ref m_passMask, entity, m_destination, "plyr_pass_l", "plyr_pass_r");
		else
			PlayerPassSys.QueryLRPassTrigger(ref m_passMask, entity, m_destination, "plyr_stun_pass_l", "plyr_stun_pass_r");

		m_passDone = false;
		Vector3 vToTarget = (m_target.transform.position - entity.transform.position).normalized;
		// Turns first only when the receiver is more than 60 degrees off the facing direction and
		// "noRotation" is absent. For example, a receiver directly behind (180 degrees) forces a
		// turn.
		m_rotateToTarget = (Vector3.Angle(vToTarget, entity.transform.forward) > 60.0f) && m_dict.ContainsKey("noRotation") == false;

		// In the TikiTaka state the trigger fires here even when a turn is still pending.
		if(m_rotateToTarget == false || entity.Team.CurrentState.GetType() == typeof(StateTeamTikiTaka))
			entity.Animator.SetTrigger(m_passMask);

		Debug.Log(string.Format("StatePass:Enter: [{0}]-{1}-[{2}-{3}]", entity.Ball.TotalPassTime, m_passMask, entity.Team.Id, entity.PitchPosition));
	}

	public override void Execute(PlayerEntity entity) {
		if (m_rotateToTarget) {
			if (entity.LookAt((m_target.transform.position - entity.transform.position).normalized)){
				m_rotateToTarget = false;
				entity.Animator.SetTrigger(m_passMask);
			}
		}

		if (!m_passDone) {
			Vector3 ballPos = entity.BallNode.transform.position;
			// Zeroing y keeps the ball on the ground plane while it is pulled toward the foot.
			ballPos.y = 0;

			entity.Ball.transform.position = Vector3.Lerp (entity.Ball.transform.position, ballPos, Time.deltaTime * 5.0f);
		}
	}

	private void Pass(PlayerEntity entity){
		// Set first so that the later end event knows the ball has actually left.
		m_passDone = true;

		Simulation.Instance.PlayPassFX (entity.transform.position);
			

		PlayerPassSys.Pass (m_dict, entity, true, false);
		entity.TriggerPassEvent (m_target,(ePlayerAction)m_dict["action"], entity.Ball.TotalPassTime);
			
	}

	public override void OnAnimationEvent(string ev, PlayerEntity entity) {
		
		Debug.Log(string.Format("StatePass:OnAnimationEvent: [{0}]-{1}]-[{2}]", ev, entity.Team.Id, entity.PitchPosition));
		if (ev == "pass" || ev == "stun") {
			 Pass (entity);
		}
		else if (ev == "passEnd" || ev == "stunFinish") {

			// An end event that arrives before any pass event reports nothing to the team.
			if (m_passDone) {
				Dictionary<string,object> dict = new Dictionary<string,object>();
				dict ["tag1"] = ePlayerEvent.ePassFinished;
				dict ["tag2"] = entity;
				entity.Team.FSM.OnEvent(dict);
			}
		}

	}

	public override void Exit(PlayerEntity entity) {
		Debug.Log (string.Format("Exit -> [{0}]-[{1}] StatePass", entity.Team.Id, entity.PitchPosition));
	}

}
