/*
 * Plays a defeat reaction. Enter clears a goalkeeper's "ss_gkp_active" flag, fires the optional
 * "defeatedMask" trigger and zeroes movement. The "finish" animation event sends goalkeepers back
 * to StateGoalKeeper and others to StateIdle.
 */
using UnityEngine;
using System.Collections.Generic;
using Assets.Scripts.Simulation;

public class StateDefeated : FSMState<PlayerEntity>
{
	private string m_mask;

	public override void Enter( PlayerEntity entity, object param = null )
	{
		// For keepers, the ready-stance flag is cleared before the defeat trigger fires, and only
		// if it is currently set.
		if(entity.IsGKP)
		{
			if(entity.Animator.GetBool(AnimationHashController.GetHashID("ss_gkp_active")))
				entity.Animator.SetBool(AnimationHashController.GetHashID("ss_gkp_active"), false);
		}

		Dictionary<string, object> dict = (Dictionary<string, object>)param;
  	
		if (dict.ContainsKey("defeatedMask"))
		{
			m_mask = (string)dict["defeatedMask"];
			entity.Animator.SetTrigger(AnimationHashController.GetHashID(m_mask));
		}
		
		// Movement is zeroed whether or not a mask was given.
		entity.Animator.SetFloat("movement_x", 0f);
		entity.Animator.SetFloat("movement_y", 0f);
	}
		
	public override void Execute(PlayerEntity entity)
	{
		
	}
	
	public override void OnAnimationEvent( string ev, PlayerEntity entity )
	{
		if ( ev == "finish" )
		{
			if (entity.IsGKP)
			{
				entity.FSM.ChangeState<StateGoalKeeper>();
			}
			else
			{
				entity.FSM.ChangeState<StateIdle>();
			}
		}
	}
	
	public override void Exit( PlayerEntity entity )
	{
	}
}
