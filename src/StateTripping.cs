/*
 * Plays a fall after a trip: Enter releases the ball from any parent, fires the fall trigger and
 * stops the player, and the "finish" event reports eTrippingFinished to the team FSM.
 */
using System.Collections.Generic;
using UnityEngine;
using Assets.Scripts.Simulation;

public class StateTripping : FSMState<PlayerEntity> {
	public StateTripping() {}

	public override void Enter(PlayerEntity entity, object param = null) {

		// Detaching the ball keeps it from falling with the player.
		entity.Ball.transform.SetParent (null);

		entity.Animator.SetTrigger (AnimationHashController.GetHashID("plyr_fall"));
		entity.Stop ();
	}

	public override void Execute(PlayerEntity entity) {}
		
	public override void OnAnimationEvent(string ev, PlayerEntity entity) {
		
		if (ev == "finish") {
			Dictionary<string,object> dict = new Dictionary<string,object> ();
			dict ["tag1"] = ePlayerEvent.eTrippingFinished;
			dict ["tag2"] = entity;
			entity.Team.FSM.OnEvent(dict);
		}
	}

	public override void Exit(PlayerEntity entity) {}
}
