/*
 * Chases the player being marked and tackles them. Enter reads optional keys from a dictionary,
 * and speed defaults to MaxSpeed. Execute reports eTackleFinished while there is no mark or the
 * mark lacks the ball. Otherwise it pursues the mark until within Radius, then fires the tackle
 * trigger once, stops, and ignores later frames. The "tackleFinish" event changes possession and
 * idles the ball on success, then reports finish.
 */
using System.Collections.Generic;
using UnityEngine;
using Assets.Scripts.Simulation;

public class StateTackle : FSMState<PlayerEntity> {
	private float m_time;
	private bool m_success;
	private float m_speed;
	private string m_mask;

	/// <summary>
	/// Once set, Execute does nothing more until the state is left.
	/// </summary>
	private bool m_tackelActivated;
	public StateTackle() {}

	public override void Enter(PlayerEntity entity, object param = null) {
		
		Dictionary<string,object> dict = param as Dictionary<string,object>;

		m_tackelActivated = false;

		// Keys that are absent leave the previous entry's values in place, except speed, which is
		// reset above. A null parameter throws on the first lookup.
		if (dict.ContainsKey ("timeOut"))
			m_time = (float)dict ["timeOut"];

		if (dict.ContainsKey ("success"))
			m_success = (bool)dict ["success"];
		
		if (dict.ContainsKey ("tackleMask"))
			m_mask =  (string)dict ["tackleMask"];

		m_speed = entity.MaxSpeed;
		if (dict.ContainsKey ("speed"))
			m_speed = (float)dict ["speed"];
	}

	public override void Execute(PlayerEntity entity) {
		// Condition Escaping from State
		if (m_tackelActivated)
			return;
		
		// Ending is signalled through the team FSM, which decides the next state, rather than
		// changing state here.
		if (entity.MarkPlayer == null || entity.Ball.Owner != entity.MarkPlayer) {
			Dictionary<string,object> dict = new Dictionary<string,object> ();
			dict ["tag1"] = ePlayerEvent.eTackleFinished;
			dict ["tag2"] = entity;
			entity.Team.FSM.OnEvent(dict);

		}else{
			// Tackle state pursuit the Ball Owner
			Ball ball = entity.Ball;
			float distanceToMarker = Vector3.Distance (entity.transform.position, ball.Owner.transform.position);
			if (!m_tackelActivated && distanceToMarker<=entity.Radius) {
				m_tackelActivated = true;
				entity.Animator.SetTrigger (AnimationHashController.GetHashID(m_mask));
				entity.Stop ();
			} else {
				PlayerNavigationSys.UpdatePlayerEntityPosition (entity, ball.Owner.transform.position, m_speed, false);
				entity.UpdateUpperBodyTurn (1);
			}
		}
	}
		
	public override void OnAnimationEvent(string ev, PlayerEntity entity) {
		
		if (ev == "tackleFinish") {
			// Tackle result Success
			if (m_success) {
				// Possession changes only on a successful tackle; a failed one still reports
				// finish.
				Simulation.Instance.PossessionChanged ();
				entity.Ball.FSM.ChangeState<BallStateIdle> (null);
			}

			Dictionary<string,object> dict = new Dictionary<string,object> ();
			dict ["tag1"] = ePlayerEvent.eTackleFinished;
			dict ["tag2"] = entity;
			entity.Team.FSM.OnEvent(dict);
		}
	}

	public override void Exit(PlayerEntity entity) {}
}
