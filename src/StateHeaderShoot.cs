/*
 * Drives a header at goal. Enter picks the shot destination: a scoring quadrant, a saved quadrant,
 * or a point wide of or above the goal. It also works out how long to wait so the header's "head"
 * frame meets the arriving ball. Execute counts that wait down, fires the catch-mask trigger once
 * and moves the player toward the ball's destination. On "head" the ball is shot, and the opposing
 * keeper enters StateGoalKeeperCatch with the outcome, destination, impact time and near-miss tag.
 */
using Assets.Scripts.Simulation;
using System.Collections.Generic;
using UnityEngine;

[RequireComponent(typeof(AudioSource))]
public class StateHeaderShoot : FSMState<PlayerEntity>
{
    private Vector3 m_ballDestination;
    private Vector3 m_shotDestination;
    /// <summary>
    /// Animator trigger fired when the countdown ends, read from "catchMask".
    /// </summary>
    private string m_catchMask;
    private bool m_forceScore;
    /// <summary>
    /// Seconds left before the header trigger: the ball's pass time minus the clip's "head" event
    /// time.
    /// </summary>
    private float m_totalPassTime;
    public float m_moveSpeed = 0f;
    private bool m_rotateToTarget;
    /// <summary>
    /// Near-miss tag passed to the keeper; it stays empty unless a miss lands just outside the
    /// goal.
    /// </summary>
    private string m_nearMiss = string.Empty;

    public override void Enter(PlayerEntity entity, object param = null)
    {
        Dictionary<string, object> dict = (Dictionary<string, object>)param;
        m_nearMiss = string.Empty;

        m_ballDestination = (Vector3)dict["destination"];
        m_forceScore = (bool)dict["success"];
        m_catchMask = (string)dict["catchMask"];

        float animClipEventTime = 0f;
        // Example: a pass time of 1.5 s and a head event at 0.6 s leave 0.9 s. If the event is not
        // found, the field keeps its previous value.
        if (entity.GetAnimationClipEventTime("Header", "head", ref animClipEventTime))
        {
            m_totalPassTime = entity.Ball.TotalPassTime - animClipEventTime;
        }
        m_rotateToTarget = true;

        // Speed that reaches the ball destination within the ball's total pass time.
        m_moveSpeed = entity.ComputePlayerSpeedToDestination(m_ballDestination, entity.Ball.TotalPassTime);

        TeamEntity opponentTeam = Simulation.Instance.GetOpponentTeam(entity);
        Vector3 opponentGoalPosition = opponentTeam.GoalPosition;
        if (m_forceScore)
        {
            Vector3 ballDirFromGoal = (entity.transform.position - opponentTeam.GKP.Team.GoalTransform.position).normalized;
            float angle = Vector3.Angle(opponentTeam.GKP.Team.GoalTransform.forward, ballDirFromGoal);
            // Headers more than 60 degrees off the goal's forward axis use row 1 with a random
            // column 0 or 1, since the int Random.Range excludes its upper bound.
            if (Mathf.Abs(angle) > 60f)
            {
                int ri = UnityEngine.Random.Range(0, 2);
                entity.Ball.TargetShootQuad = ss.quadrant.Quadrant.GetQuadrant(opponentTeam.GKP, 1, ri);
            }
            else
            {

                entity.Ball.TargetShootQuad = ss.quadrant.Quadrant.GetShotSuccessDestinationQuadrant(opponentTeam.GKP);
            }
            m_shotDestination = entity.Ball.TargetShootQuad.vPos;
        }
        else
        {
            // choose missing direction
            float shotUpOrDown = UnityEngine.Random.Range(0f, 1f);
            // 30% of non-scoring headers miss the goal and clear the target quadrant; the other
            // 70% go to a quadrant the keeper saves.
            if (shotUpOrDown > 0.7f)
            {
                entity.Ball.TargetShootQuad = null;
                float sideRng = UnityEngine.Random.Range(0f, 1f);
                // The same sideRng splits misses: below 0.33 goes above bar height past the +x
                // post, 0.33 to 0.66 goes wide on the -x side, and above that wide on the +x side.
                if (sideRng < 0.33) // semi-side
                {
                    // x lands past the +x post by up to half the goal width, and the height is
                    // goal height plus up to the safe zone. Half the time up to 1.5 more is added;
                    // otherwise the shot is tagged as an upper near miss, which the keeper answers
                    // with a high save.
                    float missHSideRng = UnityEngine.Random.Range(0f, entity.Pitch.GoalSize * 0.5f);
                    float missVSideRng = UnityEngine.Random.Range(0f, 1f);
                    float missVH = entity.Pitch.GoalHeight + UnityEngine.Random.Range(0f, entity.Pitch.GoalSafeZone);
                    if (missVSideRng > 0.5f)
                    {
                        missVH += UnityEngine.Random.Range(0f, 1.5f);
                    }
                    else
                    {
                        m_nearMiss = "miss_lowthreshold_upper";
                    }

                    // z is three player radii beyond the goal position along the attack direction.
                    m_shotDestination = new Vector3(
                        opponentGoalPosition.x + entity.Pitch.GoalSize * 0.5f + missHSideRng,
                        missVH,
                        opponentGoalPosition.z + entity.Team.OpponentGoalDirection.z * entity.Radius * 3f);
                }
                else /// full side
                {
                    // Height ranges up to twice the goal height, and the offset past the post up
                    // to the safe zone. Half the time up to twice the goal width is added;
                    // otherwise shots below goal height plus safe zone are tagged as side near
                    // misses.
                    float missFullSideRng = UnityEngine.Random.Range(0f, entity.Pitch.GoalHeight * 2f);
                    float missFullSideMaxRng = entity.Pitch.GoalSize * 2f;
                    float missFullSideRng2 = UnityEngine.Random.Range(0f, 1f);
                    float missH = UnityEngine.Random.Range(0f, entity.Pitch.GoalSafeZone);

                    if (missFullSideRng2 > 0.5f)
                    {
                        missH += UnityEngine.Random.Range(0f, missFullSideMaxRng);
                    }
                    else
                    {
                        if (missFullSideRng < entity.Pitch.GoalHeight + entity.Pitch.GoalSafeZone)
                        {
                            m_nearMiss = "miss_lowthreshold_side";
                        }
                    }

                    float leftSide = 1f;
                    if (sideRng < 0.66)
                    {
                        leftSide = -1f;
                    }

                    m_shotDestination = new Vector3(
                        opponentGoalPosition.x + (entity.Pitch.GoalSize * 0.5f + missH) * leftSide,
                        missFullSideRng,
                        opponentGoalPosition.z + entity.Team.OpponentGoalDirection.z * entity.Radius * 3f);
                }
            }
            else
            {
                entity.Ball.TargetShootQuad = ss.quadrant.Quadrant.GetShotFailDestinationQuadrant(opponentTeam.GKP);
                m_shotDestination = entity.Ball.TargetShootQuad.vPos;
            }
        }

        Debug.Log(string.Format("StateHeaderShoot:Enter TotalPassTime:{0},eventTime:{1} [[{2}]-[{3}]]", entity.Ball.TotalPassTime, animClipEventTime, entity.Team.Id, entity.PitchPosition));
    }

    public override void Execute(PlayerEntity entity)
    {
        // The countdown clamps to 0 once it crosses zero, so the trigger fires at most once per
        // entry; a value that starts at 0 never fires it.
        if (m_totalPassTime > 0f)
        {
            m_totalPassTime -= Time.deltaTime;
        }

        if (m_totalPassTime < 0f)
        {
            m_totalPassTime = 0f;

            Debug.Log(string.Format("StateHeaderShoot:Execute {0} [{1}]-[{2}] ", m_catchMask, entity.Team.Id, entity.PitchPosition));
            entity.Animator.SetTrigger(AnimationHashController.GetHashID(m_catchMask));
        }

        // The player advances at a speed of at least 0.1 until MoveForwardOverSpeed returns true,
        // then faces along his own goal's forward vector; movement stops after "head".
        if (m_rotateToTarget && entity.MoveForwardOverSpeed(m_ballDestination, Mathf.Max(0.1f, m_moveSpeed), false))
        {
            entity.LookAt(entity.Team.GoalTransform.forward);
        }

        entity.UpdateUpperBodyTurn(1);
    }

    public override void OnAnimationEvent(string ev, PlayerEntity entity)
    {
        Debug.Log(string.Format("StateHeaderShoot:OnAnimationEvent [{0}]-[{1}-[{2}]", ev, entity.Team.Id, entity.PitchPosition));

        if (ev == "head")
        {
            m_rotateToTarget = false;
            Simulation.Instance.PlayerBall = null;
            Simulation.Instance.IsPaused = false;
            Simulation.Instance.PlayShotFX(entity.transform.position);
            entity.Ball.Shoot(entity, m_shotDestination, entity.Ball.MaxSpeed, m_forceScore);

            TeamEntity opponentTeam = Simulation.Instance.GetOpponentTeam(entity);
            // Impact time assumes constant max speed: 20 units at 25 units/s gives 0.8 s, which
            // the keeper's Execute counts down.
            float ballTime = Vector3.Distance(m_shotDestination, entity.Ball.transform.position) / entity.Ball.MaxSpeed;
            opponentTeam.GKP.FSM.ChangeState<StateGoalKeeperCatch>(new Dictionary<string, object>
            {
                {"forceScore", m_forceScore},
                {"ballDestination", m_shotDestination},
                {"impactTime", ballTime},
                {"nearMiss", m_nearMiss}
            });
        }
        else if (ev == "headFinish")
        {
            // Reports eShootFinshed to the team FSM.
            entity.Team.FSM.OnEvent(new Dictionary<string, object>{
                                   {"tag1", ePlayerEvent.eShootFinshed}
                                   ,{"tag2", entity}}
               );
        }
    }

    public override void Exit(PlayerEntity entity)
    {
        Debug.Log(string.Format("Exit -> [{0}]-[{1}] StateHeaderShoot", entity.Team.Id, entity.PitchPosition));
    }
}
