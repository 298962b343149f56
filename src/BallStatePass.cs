/*
 * Starts a pass by detaching the ball from its parent and giving it a launch velocity toward the
 * destination taken from the parameter dictionary. It picks a direct, lofted or bouncing long-ball
 * launch from the distance and the target height.
 */
using DG.Tweening;
using System.Collections.Generic;
using UnityEngine;

[RequireComponent(typeof(AudioSource))]
public class BallStatePass : FSMState<Ball> 
{
    public override void Enter(Ball entity, object param = null)
	{
        Dictionary<string, object> d = (Dictionary<string, object>)param;
        PlayerEntity pe = (PlayerEntity)d["playerEntity"];
        Ease ease = Ease.Linear;
       
        if (d.ContainsKey("easeType"))
        {
            ease = (Ease)d["easeType"];
        }
        
        Vector3 destination = (Vector3)d["destination"];
        
        float time = (float)d["time"];

        entity.transform.parent = null;

        // Intercepts and passes within medium-pass range use a direct velocity. Longer passes use
        // a lofted launch when the target is above ground (y > 0) and a bouncing one otherwise.
        if (d.ContainsKey("intercept") || Vector3.Distance(entity.transform.position,destination) <= entity.Pitch.YardsToUnits(entity.Pitch.MediumPassYards))
        {
            entity.SetVelocityWithDestination(destination, pe.Team.Id);
        }
        else
        {
            if (destination.y > 0)
            {
                entity.SetLongBallVelocity(destination,pe.Team.Id);
            }
            else
            {
                entity.SetLongBallVelocityWithBounce(destination,pe.Team.Id);
            }
        }



    }

    public override void Execute(Ball entity) 
	{
    }

    public override void Exit(Ball entity) 
	{
        entity.ResetHeight();
        entity.EnableTrail = false;
	}
}
