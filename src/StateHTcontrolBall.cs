/*
 * Holds play while a player controls the ball. Enter pauses the simulation, makes the entity the
 * ball holder and subscribes a static handler to the ball's pass-complete event. The "ctrl"
 * animation event sends the ball a short pass forward. When that pass completes, the handler puts
 * the player named in the entry dictionary into StateKickoff and unsubscribes.
 */
using System.Collections.Generic;
using UnityEngine;

[RequireComponent(typeof(AudioSource))]
public class StateHTcontrolBall : FSMState<PlayerEntity>
{
    private bool m_wait = false;
    /// <summary>
    /// Static so the static OnPassComplete can read them; each Enter overwrites the values left by
    /// any earlier entry.
    /// </summary>
    private static Dictionary<string, object> m_dict;
    private static PlayerEntity m_player;
    private float m_ballNodeLocalOffset;

    public override void Enter(PlayerEntity entity, object param = null)
    {
        m_dict = (Dictionary<string, object>)param;


        Simulation.Instance.IsPaused = true;
        Simulation.Instance.PlayerBall = entity;
        m_player = entity;
        entity.Stop();

        // Distance from the player to his ball node, used as the length of the forward vector
        // passed on "ctrl".
        m_ballNodeLocalOffset = Vector3.Distance(entity.transform.position, entity.BallNode.position);
        m_wait = false;
        entity.Animator.SetTrigger("plyr_control_l");
        entity.Animator.SetTrigger("plyr_motion");
        // Each Enter adds one subscription, which the handler removes.
        entity.Ball.OnPassComplete += OnPassComplete;


        Debug.Log(string.Format("Enter -> [{0}]-[{1}] StateHTcontrolBall", entity.Team.Id, entity.PitchPosition));

    }

    public static void OnPassComplete()
    {
        // "playerEntity" must be in Enter's dictionary; the controlling player goes into the omit
        // list.
        PlayerEntity player = (PlayerEntity)m_dict["playerEntity"];
        player.FSM.ChangeState<StateKickoff>(new Dictionary<string, object> { { "omitList", new List<PlayerEntity> { m_player } } });

        m_player.Ball.OnPassComplete -= OnPassComplete;
    }

    public override void Execute(PlayerEntity entity)
    {
    }

    public override void OnAnimationEvent(string ev, PlayerEntity entity)
    {
        if (ev == "ctrl")
        {
            m_wait = true;
            Simulation.Instance.PlayPassFX(entity.transform.position);
            AudioSource.PlayClipAtPoint(entity.Pitch.m_pass2AudioClip, entity.transform.position);
            entity.Ball.ExecutePass(entity.transform.forward * m_ballNodeLocalOffset, entity.Team.Id, 0.75f, true, DG.Tweening.Ease.OutCubic, null, 0.2f, 0f);

        }
        else if (ev == "finish")
        {
            // Reports ePassFinished to the team FSM, with this player as tag2.
            entity.Team.FSM.OnEvent(new Dictionary<string, object>{
                                    {"tag1", ePlayerEvent.ePassFinished}
                                    ,{"tag2", entity}}
                );
        }
    }

    public override void Exit(PlayerEntity entity)
    {
        Debug.Log(string.Format("Exit -> [{0}]-[{1}] StateHTcontrolBall", entity.Team.Id, entity.PitchPosition));
    }
}
