/*
 * Resting state: clears the keeper-active animator flag for goalkeepers on entry and damps the
 * movement blend values toward zero each frame.
 */
using Assets.Scripts.Simulation;
using UnityEngine;

public class StateIdle : FSMState<PlayerEntity>
{
    public override void Enter(PlayerEntity entity, object param = null)
    {
        if (entity.IsGKP && entity.Animator.GetBool(AnimationHashController.GetHashID("ss_gkp_active")))
        {
            entity.Animator.SetBool(AnimationHashController.GetHashID("ss_gkp_active"), false);
        }
    }

    public override void Execute(PlayerEntity entity)
    {
        // A damp time of 0.1 s eases the blend down instead of snapping it to zero.
        entity.Animator.SetFloat("movement_x", 0f, 0.1f, Time.deltaTime);
        entity.Animator.SetFloat("movement_y", 0f, 0.1f, Time.deltaTime);
    }

    public override void Exit(PlayerEntity entity)
    {

    }
}
