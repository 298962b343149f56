/*
 * Drives a scripted shot. Enter reads the speed and destination, precomputes flight time and
 * direction, and randomly picks whether and how much the shot curls. Execute moves the ball along
 * a straight line at constant speed and may add a sideways or upward curve offset. A failed kick
 * that has a target quad instead homes the ball onto the opposing keeper's ball node. On exit, a
 * successful kick hands the ball to Rigidbody physics at half the shot speed.
 */
using UnityEngine;
using System.Collections.Generic;
using DG.Tweening;

public class BallStateShoot : FSMState<Ball> {



    public static System.Action OnGoalScored;

    
	Vector3 m_shotDestination;
	Vector3 m_shotDirection;
	
	public float m_speed = 0;
    AnimationCurve m_curve;
    


    float m_time = 0;
    float m_impactTime = 0;
    Vector3 m_ballPosition = new Vector3();

    float m_curveFlip;
    float m_curveVectorLerpRange;

    float m_curveWeight = 0;
    
    
    public override void Enter(Ball entity, object param = null)
    {
        Dictionary<string, object> d = (Dictionary<string, object>)param;
        m_speed = (float)d["speed"];
        m_shotDestination = (Vector3)d["destination"];
        m_shotDestination -= entity.transform.up * entity.Radius;

        // This is the flight time in seconds, and Execute uses it to normalise the curve input.
        // For example, 20 units at speed 40 gives 0.5.
        m_impactTime = (Vector3.Distance(m_shotDestination,entity.transform.position)) / m_speed;
        entity.transform.parent = null;
        entity.EnableTrail = true;
        entity.transform.rotation = Quaternion.LookRotation(m_shotDestination);

        m_shotDirection = (m_shotDestination - entity.transform.position).normalized;

        m_ballPosition = entity.transform.position;

        m_time = 0;

        

        // Sets the blend between straight up (0) and fully sideways (1) for the curl direction,
        // with the side chosen by a coin flip.
        m_curveVectorLerpRange = UnityEngine.Random.Range(0f, 1f);
        m_curveFlip = 1.0f;
        if(UnityEngine.Random.Range(0f,1f) < 0.5f)
        {
            m_curveFlip = -1.0f;
        }

        float totalD = Vector3.Distance(entity.LastKicker.Team.OpponentGoalPosition, entity.Pitch.Bounds.center);
        float d1 = Vector3.Distance(entity.LastKicker.Team.OpponentGoalPosition, entity.transform.position);
        
        // The weight is random in [1, ShotCurlWeight], and only draws below 1 + ShotCurlWeight *
        // ShotCurlChance get a curve. With weight 3 and chance 0.2, draws under 1.6 curl.
        m_curveWeight = UnityEngine.Random.Range(1.0f, entity.Pitch.ShotCurlWeight);
        if(m_curveWeight < 1.0f + (entity.Pitch.ShotCurlWeight * entity.Pitch.ShotCurlChance))
        {
            m_curve = entity.Pitch.GenericCurveSmall;
        }
        else
        {
            m_curve = null;
        }
        // Scales the curl by the shooter's distance to goal relative to the goal-to-centre
        // distance, capped at 1, so shots from closer curl less.
        m_curveWeight *= Mathf.Min(1, (d1/totalD));
        

        entity.SetVelocity(0, Vector3.zero);
    }

    public override void Execute(Ball ball) 
	{
        if (ball.KickSuccess || ball.TargetShootQuad == null)
        {
            Vector3 stp = m_shotDirection * Time.deltaTime * m_speed;
            m_ballPosition += stp;
            ball.transform.position = m_ballPosition;
            
            // The offset is added on top of the straight-line position each frame instead of
            // accumulating, because m_ballPosition keeps only the straight path.
            if (m_curve != null && m_time > 0)
            {
                Vector3 normalDirection = Vector3.Cross(m_shotDirection, Vector3.up).normalized;
                if (m_curveFlip == -1)
                {
                    normalDirection = -normalDirection;
                }
                Vector3 dir = Vector3.Lerp(Vector3.up, normalDirection, m_curveVectorLerpRange);
              
                Vector3 moveV = dir * m_curve.Evaluate(m_time / m_impactTime) * m_curveWeight;
                ball.transform.position += moveV;
            }
            
            m_time += Time.deltaTime;
            // Clamps elapsed time so the curve is never sampled past 1.
            if (m_time > m_impactTime)
            {
                m_time = m_impactTime;
            }
            ball.ApplyRotation();
        }
        else
        {
            // missed
            TeamEntity te = Simulation.Instance.GetOpponentTeam(ball.LastKicker);
            float d = m_speed * Time.deltaTime;
            ball.transform.position = Vector3.MoveTowards(ball.transform.position, te.GKP.BallNode.position, d);
            ball.ApplyRotation();
        }
    }

    public override void Exit(Ball entity) 
	{
        entity.EnableTrail = false;

        if (entity.KickSuccess)
        {
            Rigidbody rb = entity.GetComponent<Rigidbody>();
            rb.detectCollisions = true;
            rb.useGravity = true;
            rb.velocity = m_shotDirection * (m_speed * 0.5f);
        }
    }
}
