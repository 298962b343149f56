/*
 * Restarts play from the goalkeeper. Enter stops the ball, then picks a pass target through
 * PlayerPassSys and an animation trigger. The restart is either a throw after a catch or a goal
 * kick with ball and keeper moved in front of goal. The chosen pass dictionary is kept until the
 * animation raises "kick" or "pass", which unpause the simulation and perform the pass; "finish"
 * returns the keeper to StateGoalKeeper.
 */
using Assets.Scripts.Simulation;
using System.Collections.Generic;
using UnityEngine;

[RequireComponent(typeof(AudioSource))]
public class StateGoalKick : FSMState<PlayerEntity>
{
    /// <summary>
    /// Throw-mode flag read from Enter's parameter; StateGoalKeeperCatch passes true after a save.
    /// </summary>
    private bool m_throw;
    private bool m_rotateToTarget = true;

    private PlayerEntity m_target;
    /// <summary>
    /// Result of the last successful pass query; its "playerEntity" entry is the receiver, and the
    /// whole dictionary is handed to PlayerPassSys.Pass.
    /// </summary>
    private Dictionary<string, object> m_passDict;
    /// <summary>
    /// Animator trigger for the chosen restart; "gkp_goal_kick_r" also sets the third argument of
    /// Pass on the "pass" event.
    /// </summary>
    private string m_mask;
    public StateGoalKick()
    {
    }

    public override void Enter(PlayerEntity entity, object param = null)
    {
        entity.Ball.SetVelocity(0f, Vector3.zero, -1);
        entity.Ball.FSM.ChangeState<BallStateIdle>();

        // Unboxing requires a boxed bool, so a null parameter throws here.
        m_throw = (bool)param;
        m_rotateToTarget = true;

        m_target = null;
        // There are three throw styles: 50% try a short-to-medium pass behind, 25% a medium pass
        // in any direction, and 25% a pass to strikers. The else-if draws a new number, so the
        // last two styles each get half of the remaining half.
        if (m_throw)
        {
            if (UnityEngine.Random.Range(0f, 1f) < 0.5f)
            {
                bool includeMidfielders = UnityEngine.Random.Range(0f, 1f) < 0.5f ? true : false;
                m_passDict = PlayerPassSys.QueryPassEvent(null, entity, true, entity.Pitch.ShortPassYards, entity.Pitch.MediumPassYards, includeMidfielders, PlayerPassSys.MinimumPassTime + UnityEngine.Random.Range(0f, 0.5f), PlayerQuadSpace.eBehind, 0.707f);
                // If the behind-only query finds nobody, the search widens to any direction with a
                // fixed 0.75 time, then to the minimum pass distance. This fallback uses the
                // throw-in animation; a direct hit uses the roll.
                if (m_passDict == null)
                {
                    m_passDict = PlayerPassSys.QueryPassEvent(null, entity, true, entity.Pitch.MediumPassYards, -1, false, 0.75f, PlayerQuadSpace.eAll, 0.707f);
                    if (m_passDict == null)
                    {
                        m_passDict = PlayerPassSys.QueryPassEvent(null, entity, true, entity.Pitch.MinimumPassDistanceYards, -1, false, 0.75f, PlayerQuadSpace.eAll, 0.707f);
                    }
                    m_mask = "gkp_throw_in";
                }
                else
                {
                    m_mask = "gkp_roll_ball";
                }
            }
            else if (UnityEngine.Random.Range(0f, 1f) < 0.5f)
            {

                m_passDict = PlayerPassSys.QueryPassEvent(null, entity, true, entity.Pitch.MediumPassYards, -1, false, PlayerPassSys.MinimumPassTime, PlayerQuadSpace.eAll, 0.707f);
                if (m_passDict == null)
                {
                    m_passDict = PlayerPassSys.QueryPassEvent(null, entity, true, entity.Pitch.MediumPassYards, -1, false, PlayerPassSys.MinimumPassTime, PlayerQuadSpace.eAll, 0.707f);
                }
                m_mask = "gkp_throw_in";
            }
            else
            {
                // Strikers are tried first, falling back to the general medium query.
                List<PlayerEntity> s = entity.Team.GetStrikers();
                m_passDict = PlayerPassSys.QueryPassEvent(null, entity, s, true, entity.Pitch.MediumPassYards, false, PlayerPassSys.MinimumPassTime, PlayerQuadSpace.eAll, 0.707f);
                if (m_passDict == null)
                {
                    m_passDict = PlayerPassSys.QueryPassEvent(null, entity, true, entity.Pitch.MediumPassYards, -1, false, PlayerPassSys.MinimumPassTime, PlayerQuadSpace.eAll, 0.707f);
                }

                m_mask = "gkp_goal_kick_r";
            }
            // At least one query must have returned a dictionary; a null here throws.
            m_target = (PlayerEntity)m_passDict["playerEntity"];
        }
        else
        {
            Debug.Log("goal kick");

            // Goal kick candidates are strikers plus midfielders.
            List<PlayerEntity> s = entity.Team.GetStrikers();
            s.AddRange(entity.Team.GetMidfielders());

            m_passDict = PlayerPassSys.QueryPassEvent(null, entity, s, true, entity.Pitch.MediumPassYards, false, PlayerPassSys.MinimumPassTime, PlayerQuadSpace.eAll, 0.707f);
            if (m_passDict == null)
            {
                m_passDict = PlayerPassSys.QueryPassEvent(null, entity, true, entity.Pitch.MediumPassYards, -1, false, PlayerPassSys.MinimumPassTime, PlayerQuadSpace.eAll, 0.707f);
            }

            // Ball and keeper are placed 6 yards out from the goal toward the opponent goal, at a
            // random x across the goal width. Example: GoalSize 8 gives an x offset in [-4, 4].
            float distance = entity.Pitch.YardsToUnits(6f);

            Vector3 destination = new Vector3(entity.Team.GoalPosition.x + UnityEngine.Random.Range(-entity.Pitch.GoalSize / 2f, entity.Pitch.GoalSize / 2f),
                0f,
                entity.Team.GoalPosition.z + distance * entity.Team.OpponentGoalDirection.z);

            // The ball is detached from the keeper so it keeps its own world position when he is
            // moved.
            entity.Ball.transform.SetParent(null);
            entity.Ball.gameObject.transform.position = destination;
            entity.gameObject.transform.position = destination;

            m_mask = "gkp_goal_kick_l";
            m_target = (PlayerEntity)m_passDict["playerEntity"];
        }

        if (!entity.Animator.GetBool(AnimationHashController.GetHashID("ss_gkp_active")))
        {
            entity.Animator.SetBool(AnimationHashController.GetHashID("ss_gkp_active"), true);
        }

        entity.Animator.SetTrigger(AnimationHashController.GetHashID(m_mask));

        Debug.Log(string.Format("Enter -> [{0}]-[{1}-[{2}] StateGoalKick", m_mask, entity.Team.Id, entity.PitchPosition));
        // Marks the keeper as ball holder until the "kick" or "pass" event clears it.
        Simulation.Instance.PlayerBall = entity;
    }

    public override void Execute(PlayerEntity entity)
    {
    }

    public override void OnAnimationEvent(string ev, PlayerEntity entity)
    {
        Debug.Log(string.Format("StateGoalKick:OnAnimationEvent [{0}]-[{1}-{2}]", ev, entity.Team.Id, entity.PitchPosition));

        if (ev == "kick")
        {
            // Calls InvokeTeamStateOffTheBall with a list holding only this keeper, clears the
            // holder and formation override, unpauses, and passes with true as the third argument.
            Simulation.Instance.InvokeTeamStateOffTheBall(new List<PlayerEntity> { entity });
            m_rotateToTarget = false;
            Simulation.Instance.PlayerBall = null;
            Simulation.Instance.IsPaused = false;
            entity.Team.FormationPrimaryIDOverride = null;
            Simulation.Instance.PlayPassFX(entity.transform.position);
            PlayerPassSys.Pass(m_passDict, entity, true, false);
        }
        else if (ev == "pass")
        {
            m_rotateToTarget = false;
            Simulation.Instance.PlayerBall = null;
            Simulation.Instance.IsPaused = false;
            // Detaches the ball from the keeper's node, where StateGoalKeeperCatch attached it,
            // and raises its pivot to 0.1 before the pass.
            entity.Ball.transform.SetParent(null);
            entity.Team.FormationPrimaryIDOverride = null;
            entity.Ball.SetBallYPivot(0.1f);
            Simulation.Instance.PlayPassFX(entity.transform.position);
            PlayerPassSys.Pass(m_passDict, entity, m_mask == "gkp_goal_kick_r", false);
        }
        else if (ev == "finish")
        {
            entity.FSM.ChangeState<StateGoalKeeper>();
        }
    }

    public override void Exit(PlayerEntity entity)
    {

    }
}
