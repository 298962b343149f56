/*
 * Player state for receiving a pass or interception. After an optional delay, the player runs to
 * the pass destination at a speed chosen to arrive in time, and switches to chasing the ball at
 * full speed once it slows. When the ball is within reach and on the ground, the player takes it,
 * stops the ball and asks the team's current state for the next action, turning a short forward
 * pass into a stun pass.
 */
using System.Collections.Generic;
using UnityEngine;

public class StateCatchPass : FSMState<PlayerEntity> 
{
    public Vector3 m_ballDestination;
    public float m_moveSpeed = 0;
    public float m_moveTime;
    private float m_delay = 0;
    private bool m_intercept = false;

    private bool m_followBall;

    public override void Enter(PlayerEntity entity, object param = null) 
	{
        Dictionary<string, object> d = (Dictionary<string, object>)param;
        m_delay = 0;
        m_intercept = false;
        m_followBall = false;
        if (d.ContainsKey("intercept"))
        {
            m_intercept = (bool)d["intercept"];
        }
        if (d.ContainsKey("delay"))
        {
            m_delay = (float)d["delay"];
        }
        
        m_ballDestination = (Vector3)d["destination"];
        
        // The arrival speed uses the given move time, or the ball's total pass time when none is
        // given.
        if (d.ContainsKey("moveTime"))
        {
            float moveTime = (float)d["moveTime"];

            m_moveSpeed = entity.ComputePlayerSpeedToDestination(m_ballDestination, moveTime);
            
        }
        else
        {
            m_moveSpeed = entity.ComputePlayerSpeedToDestination(m_ballDestination, entity.Ball.TotalPassTime);
        }
        Debug.Log(string.Format("Enter -> [{0}]-[{1}] StateCatchPass", entity.Team.Id, entity.PitchPosition));
    }

    public override void Execute(PlayerEntity entity) 
	{
        // Nothing else runs during the delay, not even movement.
        if (m_delay > 0)
        {
            m_delay -= Time.deltaTime;
            
            return;
        }

        // Flattens the ball position to the ground plane so the reach test ignores height.
        Vector3 cb = new Vector3(entity.Ball.transform.position.x, 0, entity.Ball.transform.position.z);

        float d = Vector3.Distance(entity.transform.position, cb);
        // Reach is the sum of the ball and player radii, and the ball must also be no higher than
        // its own radius.
        if (d < entity.Ball.Radius + entity.Radius)
        {
            if (entity.Ball.transform.position.y <= entity.Ball.Radius)
            {
                // THIS IS THE ONLY PLACE THAT SHOULD TRIGGER eReceiveBall EVENT
                Dictionary<string, object> nextAction = entity.Team.CurrentState.QueryNextAction(entity, ePlayerEvent.eReceiveBall);
                // The next action is queried before the ball is snapped under the player and set
                // idle.
                entity.Ball.transform.position = cb;
                Debug.Log(string.Format("Execute -> [{0}]-[{1}] StateCatchPass", entity.Team.Id, entity.PitchPosition));
                entity.Ball.FSM.ChangeState<BallStateIdle>();
                // Interceptions report a possession change to the simulation.
                if (m_intercept)
                {
                    Simulation.Instance.PossessionChanged();
                }
                entity.Ball.SetVelocity(0, Vector3.zero);
                if (nextAction != null)
                {
                    
                    ePlayerAction pa = (ePlayerAction)nextAction["action"];
                    if (pa== ePlayerAction.ePass)
                    {
                        PlayerEntity pe = (PlayerEntity)nextAction["playerEntity"];
                        // A follow-up pass to a teammate within medium-pass range and not behind
                        // the player (dot product >= 0) becomes a stun pass with rotation
                        // disabled.
                        if (Vector3.Distance(entity.transform.position, pe.transform.position) < entity.Pitch.YardsToUnits(entity.Pitch.MediumPassYards) && Vector3.Dot(entity.transform.forward, pe.transform.position - entity.transform.position) >= 0)
                        {
                            nextAction["action"] = ePlayerAction.eStunPass;
                            nextAction.Add("noRotation", true);
                        }
                    }
                    entity.Team.CurrentState.ExecuteAction(entity, ePlayerEvent.eReceiveBall, nextAction);        
                }
                else
                {
                    Debug.LogError("THIS CODE SHOULD NEVER BE EXECUTED");
                    Dictionary<string, object> ev = new Dictionary<string, object>
                            {
                                { "tag1", ePlayerEvent.eReceiveBall },
                                { "tag2", entity }
                            };
                    entity.Team.FSM.OnEvent(ev);
                }
                return;
            }
        }
        // Once the ball's speed drops below 1, the player chases it for the rest of the state,
        // because the flag is reset only in Enter.
        if (entity.Ball.Velocity < 1.0f )
        {
            m_followBall = true;
        }

        if (m_followBall)
        {
            m_ballDestination = entity.Ball.transform.position;
            m_moveSpeed = entity.MaxSpeed;
        }

        // When MoveForwardOverSpeed returns true, the player stops and passes the reverse of the
        // ball's forward axis to LookAt.
        if (entity.MoveForwardOverSpeed(m_ballDestination,Mathf.Max(0.1f,m_moveSpeed),false)) 
        {
            entity.Stop();
            entity.LookAt(-entity.Ball.transform.forward);
        }

        entity.UpdateUpperBodyTurn(1);
    }

    public override void Exit(PlayerEntity entity) 
	{
        Debug.Log(string.Format("Exit -> [{0}]-[{1}] StateCatchPass",entity.Team.Id,entity.PitchPosition));
    }

    public override void OnDrawGizmos() 
	{
		base.OnDrawGizmos ();
		Gizmos.DrawSphere (m_ballDestination, 0.1f);
	}
}
