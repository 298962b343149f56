/*
 * Plays a goalkeeper's reaction to an incoming shot. On entry it reads the shot parameters and
 * picks a vertical and a horizontal catch value, either from the ball's target quadrant or from
 * where the ball crosses the keeper's plane. It then maps that pair to an animator trigger and to
 * a clip. Execute waits until the time left before impact drops to the clip's "catch" event time,
 * then fires the triggers once. Animation events take the ball on a save and finally move the
 * keeper into a defeated, plain keeper or goal-kick state.
 */
using Assets.Scripts.Simulation;
using ss.quadrant;
using System;
using System.Collections.Generic;
using UnityEngine;

public class StateGoalKeeperCatch : FSMState<PlayerEntity>
{
    /// <summary>
    /// Holds the shot parameters given to Enter; it is kept because SolveCatchAnimation later reads
    /// "ballDestination" and "nearMiss" from it.
    /// </summary>
    private Dictionary<string, object> m_dict;
    /// <summary>
    /// True when the shot must score; it selects the dive logic, the motion trigger fired in
    /// Execute and whether the ball is taken on the catch event.
    /// </summary>
    private bool m_forceScore;
    /// <summary>
    /// Seconds until the ball arrives, counted down each frame by Execute; when "impactTime" is
    /// absent it keeps whatever value it already held.
    /// </summary>
    private float m_ballImpactTime;
    /// <summary>
    /// Catch direction pair chosen by SolveCatchAnimation: vertical is -1, 0 or 1 and horizontal is
    /// 0 or 1 in every path there.
    /// </summary>
    private float m_horizontalCatch;
    private float m_verticalCatch;
    /// <summary>
    /// Time of the clip's "catch" event: -1 means no trigger is pending, 0 means the trigger
    /// already fired, and only positive values make Execute act.
    /// </summary>
    private float m_animationEventTime;
    private string m_mask;

    public StateGoalKeeperCatch()
    {
    }

    public override void Enter(PlayerEntity entity, object param = null)
    {
        if (!entity.Animator.GetBool(AnimationHashController.GetHashID("ss_gkp_active")))
        {
            entity.Animator.SetBool(AnimationHashController.GetHashID("ss_gkp_active"), true);
        }

        // The cast needs a dictionary; "forceScore" must be present or the indexer throws, while
        // "impactTime" is optional.
        m_dict = (Dictionary<string, object>)param;

        m_forceScore = (bool)m_dict["forceScore"];
        if (m_dict.ContainsKey("impactTime"))
        {
            m_ballImpactTime = (float)m_dict["impactTime"];
        }

        SolveCatchAnimation(entity);

        Debug.Log(string.Format("StateGoalKeeperCatch:Enter: [{0}]-[{1}]", entity.Team.Id, entity.PitchPosition));
    }

    /// <summary>
    /// Maps a (vertical, horizontal) pair to an animator trigger, using the same pairs in the same
    /// order as GetDiveAnimationName so both lookups agree; any pair not listed returns null.
    /// </summary>
    private string GetMask(float horizontalCatch, float verticalCatch)
    {
        if (verticalCatch == 0f && horizontalCatch == 0f)
        {
            return "gkp_short_catch_l";
        }
        if (verticalCatch == -1f && horizontalCatch == -1f)
        {
            return "gkp_short_catch_r";
        }
        if (verticalCatch == 0f && horizontalCatch == 1f)
        {
            return "gkp_high_save";
        }
        if (verticalCatch == -1f && horizontalCatch == 0f)
        {
            return "gkp_short_dive_low_l";
        }
        if (verticalCatch == 1f && horizontalCatch == 0f)
        {
            return "gkp_short_dive_low_r";
        }
        if (verticalCatch == -1f && horizontalCatch == 1f)
        {
            return "gkp_dive_high_l";
        }
        if (verticalCatch == 1f && horizontalCatch == 1f)
        {
            return "gkp_dive_high_r";
        }

        return null;
    }

    /// <summary>
    /// Returns the clip whose "catch" event time is read; every pair SolveCatchAnimation can
    /// produce has an entry here.
    /// </summary>
    private string GetDiveAnimationName(float horizontalCatch, float verticalCatch)
    {
        if (verticalCatch == 0f && horizontalCatch == 0f)
        {
            return "Goalie_ShortCatch_L";
        }
        if (verticalCatch == -1f && horizontalCatch == -1f)
        {
            return "Goalie_ShortCatch_R";
        }
        if (verticalCatch == 0f && horizontalCatch == 1f)
        {
            return "HighSave";
        }
        if (verticalCatch == -1f && horizontalCatch == 0f)
        {
            return "Goalie_Short_Dive_L_Low";
        }
        if (verticalCatch == 1f && horizontalCatch == 0f)
        {
            return "Goalie_Short_Dive_R_Low";
        }
        if (verticalCatch == -1f && horizontalCatch == 1f)
        {
            return "Goalie_Short_Dive_L_High";
        }
        if (verticalCatch == 1f && horizontalCatch == 1f)
        {
            return "Goalie_Short_Dive_R_High";
        }

        return null;
    }

    /// <summary>
    /// Picks the catch pair in one of three ways: from the target quadrant on a save, relative to
    /// the keeper's own quadrant on a forced goal, or from where a missing shot crosses the
    /// keeper's plane. A miss with no near-miss tag or no crossing point sends the keeper back to
    /// StateGoalKeeper before any lookup.
    /// </summary>
    private void SolveCatchAnimation(PlayerEntity entity)
    {
        // Default pair (vertical 0, horizontal 1) maps to HighSave when no branch changes it.
        m_horizontalCatch = 1f;
        m_verticalCatch = 0f;

        // Reset first so that the early return below leaves Execute idle.
        m_animationEventTime = -1f;

        if (entity.Ball.TargetShootQuad != null)
        {
            if (!m_forceScore)
            {
                m_verticalCatch = 1f;
                // A row Key above 1 flips vertical to -1, and column Value 1 sets horizontal to 1.
                // Example: Key 2, Value 0 gives (-1, 0), the low left dive
                // "Goalie_Short_Dive_L_Low".
                if (entity.Ball.TargetShootQuad.indices.Key > 1)
                {
                    m_verticalCatch = -1f;
                }
                m_horizontalCatch = 0f;
                if (entity.Ball.TargetShootQuad.indices.Value == 1)
                {
                    m_horizontalCatch = 1f;
                }

                // Row 1 overrides the dive: Value 1 becomes the high save (0, 1) and Value 0 the
                // short catch (0, 0).
                if (entity.Ball.TargetShootQuad.indices.Key == 1 && entity.Ball.TargetShootQuad.indices.Value == 1)
                {
                    m_verticalCatch = 0f;
                    m_horizontalCatch = 1f;

                }
                else if (entity.Ball.TargetShootQuad.indices.Key == 1 && entity.Ball.TargetShootQuad.indices.Value == 0)
                {
                    m_verticalCatch = 0f;
                    m_horizontalCatch = 0f;
                }

            }
            else
            {

                // Finds the keeper's own quadrant within the GetQuadrantsX set, so the target row
                // can be compared with it.
                List<KeyValuePair<int, int>> quadSpace = new List<KeyValuePair<int, int>>();
                ss.quadrant.Quadrant.GetQuadrantsX(entity, ref quadSpace);

                Quadrant playerQuad = ss.quadrant.Quadrant.GetNearestQuadrant(entity, entity.transform.position, entity.Team.GoalPosition, entity.Team.GoalTransform.right, quadSpace);


                m_verticalCatch = 1f;
                if (entity.Ball.TargetShootQuad.indices.Key > playerQuad.indices.Key)
                {
                    m_verticalCatch = -1f;
                }
                m_horizontalCatch = 1f;
                // Only column 1 changes horizontal; other columns keep horizontal 1 with vertical
                // ±1. Same row gives a high save, one row apart a coin flip between vertical 0 and
                // horizontal 0, and farther rows horizontal 0. Example: target Key 3 against
                // keeper Key 2 gives vertical -1, then either (0, 1) HighSave or (-1, 0) low left
                // dive.
                if (entity.Ball.TargetShootQuad.indices.Value == 1)
                {
                    if (entity.Ball.TargetShootQuad.indices.Key == playerQuad.indices.Key)
                    {
                        m_verticalCatch = 0f;
                        m_horizontalCatch = 1f;
                    }
                    else if (Math.Abs(entity.Ball.TargetShootQuad.indices.Key - playerQuad.indices.Key) == 1)
                    {
                        float choose = UnityEngine.Random.Range(0f, 1f);
                        if (choose < 0.5f)
                        {
                            m_verticalCatch = 0f;
                        }
                        else
                        {
                            m_horizontalCatch = 0f;
                        }
                    }
                    else
                    {
                        m_horizontalCatch = 0f;
                    }
                }
            }
        }
        else
        {
            // "ballDestination" must be in the dictionary here; the direction runs from the ball's
            // current position toward it.
            Vector3 ballDestination = (Vector3)m_dict["ballDestination"];
            Vector3 dir = (ballDestination - entity.Ball.transform.position).normalized;

            Plane plane = new Plane();
            Ray vRay = new Ray(entity.Ball.transform.position, dir);
            // The plane passes through the keeper and faces along his forward vector; the ball ray
            // is tested against it to find where the shot passes him.
            plane.SetNormalAndPosition(entity.transform.forward, entity.transform.position);
            float distance;

            string nearMiss = string.Empty;
            if (m_dict.ContainsKey("nearMiss"))
            {
                nearMiss = (string)m_dict["nearMiss"];
            }

            // Unity's Plane.Raycast returns false when the ray is parallel to the plane or points
            // away from it, so those shots, and shots with no near-miss tag, return to
            // StateGoalKeeper.
            if (!string.IsNullOrEmpty(nearMiss) && plane.Raycast(vRay, out distance))
            {
                Vector3 point = vRay.GetPoint(distance);

                List<KeyValuePair<int, int>> quadSpace = new List<KeyValuePair<int, int>>();
                ss.quadrant.Quadrant.GetQuadrantsAll(entity, ref quadSpace);

                // Quadrant nearest the crossing point, measured around the keeper's position and
                // right vector.
                Quadrant playerQuad = ss.quadrant.Quadrant.GetNearestQuadrant(entity, point, entity.transform.position, entity.transform.right, quadSpace);

                m_verticalCatch = 1f;
                if (playerQuad.indices.Key > 1)
                {
                    m_verticalCatch = -1f;
                }

                m_horizontalCatch = 1f;
                // The side is random: half the time horizontal becomes 0.
                if (UnityEngine.Random.Range(0f, 1f) < 0.5f)
                {
                    m_horizontalCatch = 0f;
                }

                // The upper near-miss tag forces the high save (0, 1), overriding both choices
                // above.
                if (String.Compare(nearMiss, "miss_lowthreshold_upper") == 0)
                {
                    m_horizontalCatch = 1f;
                    m_verticalCatch = 0f;
                }
            }
            else
            {
                entity.FSM.ChangeState<StateGoalKeeper>();
                return;
            }
        }

        string animationName = GetDiveAnimationName(m_horizontalCatch, m_verticalCatch);
        // -1 keeps Execute idle unless GetAnimationClipEventTime stores a positive time through
        // the ref argument.
        m_animationEventTime = -1f;
        if (!string.IsNullOrEmpty(animationName))
        {
            entity.GetAnimationClipEventTime(animationName, "catch", ref m_animationEventTime);
        }

        m_mask = GetMask(m_horizontalCatch, m_verticalCatch);
        Debug.Log(string.Format("m_animationEventTime, m_mask:{0}, {1}", m_animationEventTime, m_mask));
    }

    public override void Execute(PlayerEntity entity)
    {
        if (m_animationEventTime > 0)
        {
            // Fires once the time left before impact is no more than the time from clip start to
            // its catch frame, so the catch frame lands on the ball's arrival. Example: impact 1.2
            // s and event 0.4 s give about 0.8 s of countdown; an impact already at or below 0.4 s
            // fires on the first frame.
            if (m_ballImpactTime <= m_animationEventTime)
            {
                // Sets the team formation override that StateGoalKick's "kick" and "pass" events
                // clear back to null.
                entity.Team.FormationPrimaryIDOverride = "gk_throw_in";
                entity.Team.ComputeStateOffTheBallPositions();

                entity.Animator.SetTrigger(AnimationHashController.GetHashID(m_mask));

                // Without a held ball (forced goal or a shot with no target quadrant) the
                // empty-handed motion is used; otherwise the motion with ball.
                if (m_forceScore || entity.Ball.TargetShootQuad == null)
                {
                    Debug.Log(string.Format("StateGoalKeeperCatch:Execute: gkp_motion [{0}]-[{1}]", entity.Team.Id, entity.PitchPosition));
                    entity.Animator.SetTrigger(AnimationHashController.GetHashID("gkp_motion"));
                }
                else
                {
                    Debug.Log(string.Format("StateGoalKeeperCatch:Execute: gkp_motion_with_ball [{0}]-[{1}]", entity.Team.Id, entity.PitchPosition));
                    entity.Animator.SetTrigger(AnimationHashController.GetHashID("gkp_motion_with_ball"));
                }


                // Static hook shared by all players; it is called only when a handler is
                // registered.
                if (PlayerEntity.OnGKPCatchBallCallback != null)
                {
                    PlayerEntity.OnGKPCatchBallCallback(entity);
                }

                // Zero disables this branch, so the triggers fire once per entry.
                m_animationEventTime = 0f;
            }
            else
            {
                m_ballImpactTime -= Time.deltaTime;
            }
        }
    }

    public override void OnAnimationEvent(string ev, PlayerEntity entity)
    {
        Debug.Log(string.Format("OnAnimationEvent -> [{0}]-[{1}-[{2}] StateGoalKeeperCatch", ev, entity.Team.Id, entity.PitchPosition));

        // The ball is taken only on a real save, meaning the shot is not forced and a target
        // quadrant is set.
        if (!m_forceScore && entity.Ball.TargetShootQuad != null)
        {
            if (ev == "catch" || ev == "block")
            {
                // Stops the ball, switches it to idle and reports the change of possession. It
                // then attaches the ball to the keeper's ball node at zero local offset so it
                // moves with him.
                entity.Ball.SetBallYPivot(0f);

                Simulation.Instance.PossessionChanged();
                entity.Ball.SetVelocity(0f, Vector3.zero, -1);
                entity.Ball.FSM.ChangeState<BallStateIdle>();
                entity.Ball.transform.SetParent(entity.BallNode);
                entity.Ball.transform.localPosition = Vector3.zero;
            }
        }

        if (ev == "catchFinish")
        {

            // At the end of the catch, a forced goal leads to StateDefeated with a defeat mask and
            // a miss to StateGoalKeeper. A save leads to StateGoalKick with true, which
            // StateGoalKick reads as its throw flag.
            if (m_forceScore || entity.Ball.TargetShootQuad == null)
            {
                if (m_forceScore)
                {
                    Dictionary<string, object> dict = new Dictionary<string, object>();
                    dict["defeatedMask"] = "plyr_defeated1";
                    entity.FSM.ChangeState<StateDefeated>(dict);
                }
                else
                {
                    entity.FSM.ChangeState<StateGoalKeeper>();
                }

            }
            else
            {
                entity.FSM.ChangeState<StateGoalKick>(true);
            }

        }
    }


    public override void Exit(PlayerEntity entity)
    {
        Debug.Log(string.Format("StateGoalKeeperCatch:Exit: [{0}]-[{1}]", entity.Team.Id, entity.PitchPosition));
    }
}
