/*
 * Moves a player to a celebration spot after a goal and plays one of three net sounds on entry. It
 * starts the celebrate animation on arrival and goes idle when that animation finishes.
 */
using Assets.Scripts.Simulation;
using System.Collections.Generic;
using UnityEngine;

[RequireComponent(typeof (AudioSource))]
public class StateGoalScored : FSMState<PlayerEntity> {
	private bool m_hasArrived;
	private Vector3 m_destination;
	private float m_speed;
	
	public StateGoalScored() {

	}

	public override void Enter(PlayerEntity entity, object param = null) {
		m_hasArrived = false;
		// The dictionary is required; when "destination" is absent the previous m_destination is
		// kept. Speed is 0.8 plus "speedVar", for example 0.8 + 0.2 = 1.0.
		Dictionary<string, object> dict = (Dictionary<string, object>)param;
		if (dict.ContainsKey("destination")) {
			m_destination = (Vector3)dict["destination"];
		}
		if (dict.ContainsKey("speedVar")) {
			m_speed = 0.8f + (float)dict["speedVar"];
        } else {
			m_speed = 0.8f;
        }

        // Three roughly equal bands pick the net clip.
        float netSound = UnityEngine.Random.Range(0f, 1f);
        if (netSound < 0.33f)
        {
             AudioSource.PlayClipAtPoint(entity.Pitch.m_netSide1AudioClip, entity.transform.position); 
        }
        else if (netSound < 0.66f)
        {
             AudioSource.PlayClipAtPoint(entity.Pitch.m_netSide2AudioClip, entity.transform.position); 
        }
        else
        {
             AudioSource.PlayClipAtPoint(entity.Pitch.m_netSide3AudioClip, entity.transform.position); 
        }
    }

	public override void Execute(PlayerEntity entity) {
		if (!m_hasArrived) {
			// Move is called each frame until it returns true; the flag then stays set, so the
			// trigger fires once.
			m_hasArrived = entity.Move(m_destination, true, m_speed);
			if (m_hasArrived) {
				entity.Animator.SetTrigger(AnimationHashController.GetHashID("plyr_celebrate1"));
			}
		}
	}

	public override void OnAnimationEvent(string ev, PlayerEntity entity) {
		if (ev == "finish") {
			entity.FSM.ChangeState<StateIdle>();
		}
	}
	
	public override void Exit(PlayerEntity entity) {
	}
}
