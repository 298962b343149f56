/*
 * Base state for owner type T. Enter, Execute and Exit are required, and the animation, gizmo and
 * event hooks do nothing by default.
 */
using UnityEngine;

public abstract class FSMState<T>
{
    public abstract void Enter(T entity, object param = null);

    public abstract void Execute(T entity);

    public abstract void Exit(T entity);

    public virtual void OnAnimationEvent(string ev, T entity)
    {
    }

    public virtual void OnDrawGizmos()
    {
    }

    public virtual void OnEvent(T entity, object param)
    {
    }
}
