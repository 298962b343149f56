/*
 * Player state for a bicycle kick at an incoming pass. Enter picks the shot target: a goal
 * quadrant for a forced goal, a random spot wide of or over the goal, or a quadrant from the
 * keeper's fail set. While the pass is in flight, Execute moves the player toward the pass
 * destination, turns them using the direction opposite the shot target, and fires the catch
 * animation trigger once the pass time runs out. The "kick" animation event shoots, puts the
 * opposing keeper into its catch state with the same target and timing, and starts the special
 * move. The "finish" event notifies the team.
 */
using System.Collections.Generic;
using ss.quadrant;
using UnityEngine;

[RequireComponent(typeof(AudioSource))]
public class StateBicycleKick : FSMState<PlayerEntity> 
{
    private Vector3 m_ballDestination;
    private Vector3 m_shotDestination;
    private string m_catchMask;
    private bool m_forceScore;
    private float m_totalPassTime;
    public float m_moveSpeed;
    private string m_nearMiss = string.Empty;
    private bool m_rotateToTarget;

    public override void Enter(PlayerEntity entity, object param = null)
	{
        Dictionary<string, object> d = (Dictionary<string, object>)param;
        m_nearMiss = string.Empty;
        m_ballDestination = (Vector3)d["destination"];
        m_forceScore = (bool)d["success"];
        m_catchMask = (string)d["catchMask"];
        float eventKickTime = 0;

        // The time left before the catch trigger is the total pass time minus the kick event's
        // time in the clip, so a 1.2 s pass with the kick at 0.4 s gives 0.8 s. If the event isn't
        // found, the previous value stays.
        if (entity.GetAnimationClipEventTime("BicycleKick", "kick", ref eventKickTime))
        {
            m_totalPassTime = entity.Ball.TotalPassTime - eventKickTime;
        }


        m_rotateToTarget = true;

        m_moveSpeed = entity.ComputePlayerSpeedToDestination(m_ballDestination, entity.Ball.TotalPassTime);

        TeamEntity oppTeam = Simulation.Instance.GetOpponentTeam(entity);
        Vector3 goalPosition = oppTeam.GoalPosition;

        if (m_forceScore)
        {
            Vector3 direction = (entity.transform.position - oppTeam.GKP.Team.GoalTransform.position).normalized;
            float ang = Vector3.Angle(oppTeam.GKP.Team.GoalTransform.forward, direction);

            // Shooters more than 60 degrees off the goal's forward axis get a random quadrant in
            // column 1, row 0 or 1, since the integer Range excludes 2. Others use the success
            // quadrant.
            if(Mathf.Abs(ang) > 60)
            {
                int quadRowIndex = UnityEngine.Random.Range(0, 2);
                entity.Ball.TargetShootQuad = Quadrant.GetQuadrant(oppTeam.GKP, 1, quadRowIndex);
            }
            else
            {
                entity.Ball.TargetShootQuad = Quadrant.GetShotSuccessDestinationQuadrant(oppTeam.GKP);
            }
            
            m_shotDestination = entity.Ball.TargetShootQuad.vPos;

        }
        else
        {

            float p = UnityEngine.Random.Range(0f, 1f);
            // Unforced shots go wide or high 30% of the time (p > 0.7) with no target quad.
            // Otherwise they aim at a quadrant from the keeper's fail set.
            if (p > 0.7f)
            {
                entity.Ball.TargetShootQuad = null;
                float r = UnityEngine.Random.Range(0f, 1f);
                // A third of misses go high. The height is the goal height plus up to
                // GoalSafeZone, and x is up to half a goal width beyond the post. Half of these
                // add up to 1.5 more height, and the other half are flagged as near misses over
                // the top.
                if (r < 0.33)
                {
                    float randomX = UnityEngine.Random.Range(0,entity.Pitch.GoalSize * 0.5f);
                    float rnd = UnityEngine.Random.Range(0f, 1f);
                    float randomY = entity.Pitch.GoalHeight + UnityEngine.Random.Range(0f, entity.Pitch.GoalSafeZone);
                    if (rnd > 0.5f)
                    {
                        randomY += UnityEngine.Random.Range(0f, 1.5f);
                    }
                    else
                    {
                        m_nearMiss = "miss_lowthreshold_upper";
                    }
                    m_shotDestination = new Vector3(goalPosition.x + (entity.Pitch.GoalSize * 0.5f) + randomX, randomY, goalPosition.z + (entity.Team.OpponentGoalDirection.z * entity.Radius * 3));
                }
                else
                {
                    // Side misses reach up to twice the goal height, with x up to GoalSafeZone
                    // beyond the post. Half are pushed up to two goal widths farther out. Unpushed
                    // ones below GoalHeight + GoalSafeZone are flagged as side near misses.
                    float randomY = UnityEngine.Random.Range(0f, entity.Pitch.GoalHeight * 2f);
                    
                    
                    float randomSafeZoneX = entity.Pitch.GoalSize * 2f;
                    float rnd = UnityEngine.Random.Range(0f, 1f);
                    float randomX = UnityEngine.Random.Range(0, entity.Pitch.GoalSafeZone);
                  
                    if (rnd > 0.5f)
                    {
                        randomX += UnityEngine.Random.Range(0f, randomSafeZoneX);
                    }
                    else
                    {
                        if (randomY < entity.Pitch.GoalHeight + entity.Pitch.GoalSafeZone)
                        {
                            m_nearMiss = "miss_lowthreshold_side";
                        }
                    }
                    float rnd1 = 1.0f;
                    // Reuses r to pick the side: r in [0.33, 0.66) goes to the negative side (-1)
                    // and the rest to the positive side.
                    if (r < 0.66)
                    {
                        rnd1 = -1.0f;
                    }
                    m_shotDestination = new Vector3(goalPosition.x + ((entity.Pitch.GoalSize * 0.5f) + randomX) * rnd1, randomY, goalPosition.z + (entity.Team.OpponentGoalDirection.z * entity.Radius * 3));
                }
            }
            else
            {
                entity.Ball.TargetShootQuad = Quadrant.GetShotFailDestinationQuadrant(oppTeam.GKP);
                m_shotDestination = entity.Ball.TargetShootQuad.vPos;
            }
        }

        Debug.Log(string.Format("StateBicycleKick:Enter TotalPassTime:{0},eventTime:{1} [[{2}]-[{3}]]", entity.Ball.TotalPassTime,eventKickTime,entity.Team.Id,entity.PitchPosition));
    }

    public override void Execute(PlayerEntity entity) 
	{

        // Counts down only while the value is positive. On the first frame it drops below zero, it
        // is clamped to 0 and the catch trigger fires once, because 0 passes neither check
        // afterwards.
        if (m_totalPassTime > 0)
        {
            m_totalPassTime -= Time.deltaTime;
        }

        if (m_totalPassTime < 0)
        {
            m_totalPassTime = 0;
            Debug.Log(string.Format("StateBicycleKick:Execute {0} [{1}]-[{2}] ", m_catchMask, entity.Team.Id, entity.PitchPosition));
			entity.Animator.SetTrigger(Assets.Scripts.Simulation.AnimationHashController.GetHashID(m_catchMask));
        }

        // Movement and turning stop once the kick event clears m_rotateToTarget. The 0.1 floor
        // keeps the speed above zero.
        if (m_rotateToTarget && entity.MoveForwardOverSpeed(m_ballDestination, Mathf.Max(0.1f, m_moveSpeed), false))
        {
            entity.LookAt(-(m_shotDestination - entity.transform.position));
        }
        entity.UpdateUpperBodyTurn(1);
    }

    public override void OnAnimationEvent(string ev, PlayerEntity entity)
    {
        Debug.Log(string.Format("StateBicycleKick:OnAnimationEvent [{0}]-[{1}-[{2}]",ev,entity.Team.Id,entity.PitchPosition));
        if (ev == "kick")
        {
            m_rotateToTarget = false;
            Simulation.Instance.PlayerBall = null;
            Simulation.Instance.IsPaused = false;
            Simulation.Instance.PlayShotFX(entity.transform.position);
            
            entity.Ball.Shoot(entity, m_shotDestination, entity.Ball.MaxSpeed, m_forceScore);
            TeamEntity te = Simulation.Instance.GetOpponentTeam(entity);
            // Straight-line distance over MaxSpeed sets the keeper's catch timing. For example, 30
            // units at speed 60 gives 0.5 s.
            float impactTime = Vector3.Distance(m_shotDestination, entity.Ball.transform.position) / entity.Ball.MaxSpeed;
            te.GKP.FSM.ChangeState<StateGoalKeeperCatch>(new Dictionary<string, object>
            {
                { "forceScore", m_forceScore },
                { "ballDestination",m_shotDestination},
                { "impactTime", impactTime },
                { "nearMiss",m_nearMiss}

            });

            entity.TriggerSpecialMove();
        }
        else if(ev == "finish")
        {
            // Tells the team state machine that the shot has finished, tagged with this player.
            entity.Team.FSM.OnEvent(new Dictionary<string, object>
            {
                { "tag1", ePlayerEvent.eShootFinshed },
                { "tag2", entity }
            });
        }
       
        
    }

    public override void Exit(PlayerEntity entity) 
	{
        Debug.Log(string.Format("Exit -> [{0}]-[{1}] StateBicycleKick",entity.Team.Id,entity.PitchPosition));

    }
}
