/*
 * Moves the ball carrier along a randomly generated dribble path for a fixed time. Enter builds a
 * spline through the destinations from PlayerDribbleSys.ComputeDribblePath, scales the run
 * animation to the needed speed and parents the ball to the player's ball node. Execute moves the
 * player along the spline by elapsed fraction. When the time runs out it puts the ball back on the
 * ground and raises eDribbleFinished on the team FSM. Exit clears the spline and releases the
 * ball.
 */
using UnityEngine;
using System.Collections.Generic;
using DG.Tweening;
using Assets.Scripts.Simulation;

public class StateDribble : FSMState<PlayerEntity>
{
	/// <summary>
	/// Reused event payload; "tag2" is filled with the dribbling player just before each send.
	/// </summary>
	private Dictionary<string, object> m_dribbleDict = new Dictionary<string, object>(){{"tag1",ePlayerEvent.eDribbleFinished},{"tag2",null}};

	/// <summary>
	/// Static, so all instances share one spline, which is exposed through Spline and set to null
	/// on Exit.
	/// </summary>
	private static LTSpline m_spline;

	private float m_time;
	private float m_currentTime;
	private Vector3[] m_destinationList;

	public static LTSpline Spline
	{
		get{return m_spline;}
	}

	public override void Enter( PlayerEntity entity, object param = null )
	{
		m_currentTime = 0f;
		Dictionary<string,object> dict = (Dictionary<string, object>)param;
		m_time = (float)dict["time"];
		// Integer Random.Range excludes its upper bound, so forwardMin is 5 to 9 and forwardMax is
		// 10 to 19, or 5 to 9 for strikers.
		int forwardMin = UnityEngine.Random.Range( 5, 10 );
		int forwardMax = UnityEngine.Random.Range( 10, 20 );
		if(entity.PlayerPositionType == PlayerPosition.DEF)
		{
			forwardMax = UnityEngine.Random.Range( 10, 20 );
		}
		else if (entity.PlayerPositionType == PlayerPosition.MID)
		{
			forwardMax = UnityEngine.Random.Range( 10, 20 );			
		}
		else if (entity.PlayerPositionType == PlayerPosition.STK)
		{
			forwardMax = UnityEngine.Random.Range( 5, 10 );
		}

		// The path area is centred on the origin and covers 90% of the pitch's width and length.
		Bounds playableBounds = new Bounds( Vector3.zero, new Vector3( entity.Pitch.Bounds.size.x * 0.9f, 0f, entity.Pitch.Bounds.size.z * 0.9f ) );
		Dictionary<string, object> pathDict = PlayerDribbleSys.ComputeDribblePath( entity, playableBounds, forwardMin, forwardMax );
		if ( pathDict.ContainsKey("destinations") )
		{
			m_destinationList = (Vector3[])pathDict[ "destinations" ];
			m_spline = new LTSpline( m_destinationList );
			float distance = (float)pathDict[ "distance" ];
			// The blend value is the needed speed as a fraction of max speed, capped at 1: 12
			// units in 3 s at max speed 6 gives 4 / 6, about 0.67.
			float animSpeed = Mathf.Min(entity.MaxSpeed, distance / m_time) / (entity.MaxSpeed);
			entity.Animator.SetFloat( "movement_x", animSpeed );
		}
		entity.Animator.SetBool( AnimationHashController.GetHashID( "plyr_dribble" ), true );
		entity.Animator.SetTrigger("plyr_motion");
		// The pass tween is stopped and the ball set idle before it is attached to the player's
		// ball node at zero local offset.
		entity.Ball.PassTween.Kill( false );
        entity.Ball.SetBallYPivot(0f);
		entity.Ball.FSM.ChangeState<BallStateIdle>();
		entity.Ball.transform.SetParent( entity.BallNode );
        entity.Ball.transform.localPosition = Vector3.zero;

		Debug.Log( string.Format("Enter -> [{0}]-[{1}] StateDribble", entity.Team.Id, entity.PitchPosition) );
	}

	public override void Execute(PlayerEntity entity)
	{
		m_currentTime += Time.deltaTime;
		// After the time runs out this branch runs every frame, resending eDribbleFinished until
		// the team FSM moves the player to another state.
		if ( m_currentTime > m_time )
		{
			m_currentTime = m_time;
			entity.Ball.transform.SetParent( null );
            entity.Ball.SetBallYPivot(0.1f);

            // For in-pitch
            entity.Ball.transform.position = new Vector3(entity.Ball.transform.position.x, 0f, entity.Ball.transform.position.z);

            m_dribbleDict["tag2"] = entity;
			entity.Team.FSM.OnEvent( m_dribbleDict );
			
		}
		else if ( m_spline != null )
		{
			// The elapsed fraction, from 0 to 1, picks the spline point, which is flattened to
			// ground height.
			float t = m_currentTime / m_time;
			Vector3 pos = m_spline.point( t );
			pos.y = 0f;
			entity.LookAt( pos - entity.transform.position );
			entity.transform.position = pos;
		}
	}

	public override void Exit( PlayerEntity entity )
	{
		m_spline = null;

		entity.Ball.transform.SetParent( null );
        entity.Ball.SetBallYPivot(0.1f);

        Debug.Log( string.Format("Exit -> [{0}]-[{1}] StateDribble", entity.Team.Id, entity.PitchPosition) );
		entity.Animator.SetBool(AnimationHashController.GetHashID("plyr_dribble"), false);
	}
}
