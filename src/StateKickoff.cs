/*
 * Kickoff state for the player taking the kickoff. Enter stops the player, makes them the ball
 * holder, queries a pass target and starts a left or right pass animation toward it. The pass
 * itself waits for the animation's "pass" or "stun" event, so the query result is kept in m_dict
 * until then. Exit releases the ball holder and unpauses the simulation.
 */
using Assets.Scripts.Simulation;
using System.Collections.Generic;
using UnityEngine;

[RequireComponent(typeof(AudioSource))]
public class StateKickoff : FSMState<PlayerEntity>
{
    private float m_time;
    private float m_kickOffTimeThres;
    private bool m_pass;
    private Dictionary<string, object> m_dict;

    public override void Enter(PlayerEntity entity, object param)
    {
        entity.Stop();
        Simulation.Instance.PlayerBall = entity;
        m_time = Time.time;
        m_pass = false;
        m_kickOffTimeThres = 0.5f;
        // param must be a dictionary holding a List<PlayerEntity> under "omitList"; those players
        // are left out as receivers, and a missing key or a wrong type throws.
        var p = (Dictionary<string, object>)param;
        var omitList = (List<PlayerEntity>)p["omitList"];
        m_dict = PlayerPassSys.QueryPassEventOmit(null, entity, omitList, true, entity.Pitch.MinimumPassDistanceYards, -1, false,
            0.75f, PlayerQuadSpace.eBehind, 0f);

        var triggerHash = -1;
        // The left or right trigger is picked from the destination the query returned, so m_dict
        // must hold "destination" by this point.
        PlayerPassSys.QueryLRPassTrigger(ref triggerHash, entity, (Vector3)m_dict["destination"], "plyr_pass_l", "plyr_pass_r");
        entity.Animator.SetTrigger(triggerHash);

        Debug.Log(string.Format("Enter -> [{0}]-[{1}] StateKickoff", entity.Team.Id, entity.PitchPosition));
    }

    public override void Execute(PlayerEntity entity)
    {
    }

    public override void OnAnimationEvent(string ev, PlayerEntity entity)
    {
        if (ev == "pass" || ev== "stun")
        {
            // The passer and the receiver stored under "playerEntity" both switch to the team's
            // off-the-ball state before the ball leaves.
            Simulation.Instance.InvokeTeamStateOffTheBall(new List<PlayerEntity>() { entity, (PlayerEntity)m_dict["playerEntity"] });
            m_pass = true;
            Simulation.Instance.PlayPassFX(entity.transform.position);
            PlayerPassSys.PassInstant(m_dict, entity, true, false);
        }
        else if (ev == "passEnd" || ev == "stunFinish")
        {
            entity.Team.FSM.OnEvent(new Dictionary<string, object>()
            {
                { "tag1", ePlayerEvent.ePassFinished },
                { "tag2", entity }
            });
        }
    }

    public override void Exit(PlayerEntity entity)
    {
        Simulation.Instance.PlayerBall = null;
        Simulation.Instance.IsPaused = false;
        Debug.Log(string.Format("Exit -> [{0}]-[{1}] StateKickoff", entity.Team.Id, entity.PitchPosition));
    }
}
