/*
 * Ball state that does nothing on entry, per frame or on exit.
 */
using UnityEngine;

public class BallStateIdle : FSMState<Ball> 
{
    public override void Enter(Ball entity,object param = null)
	{
    }

    public override void Execute(Ball entity) 
	{                
    }

    public override void Exit(Ball entity)
	{
    }
}
