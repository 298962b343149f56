/*
 * Moves a player either along a timed spline through the "destinations" points or by steering
 * toward a single "destination". It switches to StateIdle when the spline time runs out or when
 * steering reports arrival. Enter reads its options from a dictionary parameter, and any absent
 * key leaves that field's value from an earlier entry in place.
 */
using Assets.Scripts.Simulation;
using System.Collections.Generic;
using UnityEngine;

public class StateMoveTo : FSMState<PlayerEntity>
{
    private Vector3 m_destination;
    private float m_speed = 1f;
    private float m_speedVar;
    private LTSpline m_spline;
    private float m_time;
    private float m_currentTime;

    private Stack<Vector3> m_destinationList = new Stack<Vector3>();

    public override void Enter(PlayerEntity entity, object param = null)
    {
        Debug.Log(string.Format("Enter -> [{0}]-[{1}] StateMoveTo", entity.Team.Id, entity.PitchPosition));

        if (entity.IsGKP)
        {
            if (entity.Animator.GetBool(AnimationHashController.GetHashID("ss_gkp_active")))
            {
                entity.Animator.SetBool(AnimationHashController.GetHashID("ss_gkp_active"), false);
            }
        }

        var p = (Dictionary<string, object>)param;
        m_spline = null;
        m_currentTime = 0f;

        if (p.ContainsKey("time"))
        {
            // The duration gets a random 0 to 2 seconds added, so a "time" of 3 gives a run of 3
            // to 5 seconds.
            m_time = (float)p["time"] + Random.Range(0f, 2f);
        }

        if (p.ContainsKey("destinations"))
        {
            var spline = (List<Vector3>)p["destinations"];

            if (spline.Count > 0)
            {
                m_spline = new LTSpline(spline.ToArray());

                entity.Animator.SetFloat("movement_x", 0f);
                entity.Animator.SetFloat("movement_y", 0.25f);
                entity.Animator.SetTrigger(AnimationHashController.GetHashID("plyr_motion"));
            }
        }

        if (p.ContainsKey("destination"))
            m_destination = (Vector3)p["destination"];

        if (p.ContainsKey("speed"))
            m_speed = (float)p["speed"];

        if (p.ContainsKey("speedVar"))
            m_speedVar = (float)p["speedVar"];
    }

    public override void Execute(PlayerEntity entity)
    {
        if (m_spline != null)
        {
            m_currentTime += Time.deltaTime;

            // Progress is elapsed time over duration. Once elapsed time passes the duration it is
            // clamped, so the final placement uses 1, the spline end, before the switch to idle.
            if (m_currentTime > m_time)
            {
                m_currentTime = m_time;

                var value = m_currentTime / m_time;
                m_spline.place(entity.transform, value);
                entity.FSM.ChangeState<StateIdle>(null);
            }
            else
            {
                var value = m_currentTime / m_time;
                m_spline.place(entity.transform, value);
            }
        }
        else
        {
            // Speed is the base plus the variation, so 1 plus 0.2 gives 1.2; a true return means
            // the destination was reached.
            if (PlayerNavigationSys.UpdatePlayerEntityPosition(entity, m_destination, m_speed + m_speedVar, false))
            {
                entity.FSM.ChangeState<StateIdle>(null);
            }
        }
    }

    public override void Exit(PlayerEntity entity)
    {
        Debug.Log(string.Format("Exit -> [{0}]-[{1}] StateMoveTo", entity.Team.Id, entity.PitchPosition));
    }
}
