/*
 * Knocks the player down. Enter fires the "plyr_fall" trigger, and the clip's "finish" event moves
 * the player to StateOffTheBall. Execute does nothing, and other animation events are only logged.
 */
using UnityEngine;

public class StateFallOver : FSMState<PlayerEntity>
{
	public override void Enter(PlayerEntity entity, object param = null)
	{
		entity.Animator.SetTrigger("plyr_fall");
		Debug.Log(string.Format("Enter -> [{0}]-[{1}] StateFallOver", entity.Team.Id, entity.PitchPosition));
	}
	
	public override void Execute(PlayerEntity entity)
	{
		
	}
	
	public override void Exit(PlayerEntity entity)
	{
		Debug.Log(string.Format("Exit -> [{0}]-[{1}] StateFallOver", entity.Team.Id, entity.PitchPosition));
	}

	public override void OnAnimationEvent(string ev, PlayerEntity entity)
	{
		Debug.Log(string.Format("OnAnimationEvent -> [{0}]-[{1}-[{2}] StateFallOver", ev, entity.Team.Id, entity.PitchPosition));
		if (ev == "finish")
		{
			entity.FSM.ChangeState<StateOffTheBall>();
		}
	}

	public override void OnDrawGizmos()
	{
		
	}
}
