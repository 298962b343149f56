/*
 * Throw-in state. Enter pauses the simulation, makes the thrower the ball holder and starts the
 * throw-in animation. The "throw" animation event releases the ball and passes it using the
 * dictionary given to Enter, and the later "throwfinished" event reports ePassFinished to the team
 * state machine.
 */
using System.Collections.Generic;
using Assets.Scripts.Simulation;
using UnityEngine;

public class BallLineoutData
{
    public Vector3 position;
    public Vector3 targetPosition;
    public Vector3 throwPosition;
}

public class StateLineout : FSMState<PlayerEntity>
{
    private PlayerEntity m_target;
    private Dictionary<string, object> m_dic;

    public override void Enter(PlayerEntity entity, object param = null)
    {
        m_dic = (Dictionary<string, object>)param;

        Simulation.Instance.IsPaused = true;
        Simulation.Instance.PlayerBall = entity;

        entity.Animator.SetTrigger(AnimationHashController.GetHashID("plyr_throw_in"));
    }

    public override void Execute(PlayerEntity entity)
    {
    }

    public override void OnAnimationEvent(string ev, PlayerEntity entity)
    {
        if (ev == "throw")
        {
            Simulation.Instance.PossessionChanged();
            // The ball is unparented from the thrower and its rotation reset before the pass, so
            // it moves in world space instead of following the player.
            entity.Ball.transform.SetParent(null);
            entity.Ball.transform.rotation = Quaternion.identity;
            Simulation.Instance.PlayerBall = null;
            Simulation.Instance.IsPaused = false;

            Simulation.Instance.InvokeTeamStateOffTheBall(new List<PlayerEntity>() { entity });
            PlayerPassSys.Pass(m_dic, entity, true, false);
        }
        else if (ev == "throwfinished")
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

    }
}
