/*
 * Plays a celebration. Enter fires the optional "celebrateMask" trigger and zeroes the movement
 * blend. The clip's "finish" event returns goalkeepers to StateGoalKeeper and every other player
 * to StateIdle.
 */
using UnityEngine;
using System.Collections.Generic;
using Assets.Scripts.Simulation;

public class StateCelebrate : FSMState<PlayerEntity>
{
	private string m_mask;

	public override void Enter( PlayerEntity entity, object param = null )
	{
		Dictionary<string, object> dict = (Dictionary<string, object>)param;
		
		if (dict.ContainsKey("celebrateMask"))
		{
			m_mask = (string)dict["celebrateMask"];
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
