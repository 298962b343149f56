/*
 * Stores a commit level based on the player's position when the state is entered: 2 for defenders,
 * 1 for midfielders, 0 for anyone else. Execute and Exit do nothing, and animation events are only
 * logged.
 */
using UnityEngine;

[RequireComponent(typeof(AudioSource))]
public class StateCommitAttack : FSMState<PlayerEntity>
{
	/// <summary>
	/// Stays -1 until Enter runs.
	/// </summary>
	int m_commitLevel = -1;
	public override void Enter( PlayerEntity entity, object param = null )
	{
		if (entity.PlayerPositionType == PlayerPosition.DEF)
		{
			m_commitLevel = 2;
		}
		else if (entity.PlayerPositionType == PlayerPosition.MID)
		{
			m_commitLevel = 1;
		}
		else
		{
			m_commitLevel = 0;
		}
	}
	
	public override void Execute(PlayerEntity entity)
	{
		
	}
	
	public override void OnAnimationEvent(string ev, PlayerEntity entity)
	{
		Debug.Log( string.Format("StateCommitAttack:OnAnimationEvent [{0}]-[{1}-{2}]", ev, entity.Team.Id, entity.PitchPosition));
	}

	public override void Exit( PlayerEntity entity )
	{
	}
}
