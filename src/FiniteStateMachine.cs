/*
 * Keeps one registered instance per state type and switches an owner between them, calling Exit on
 * the old state and Enter on the new one with an optional parameter. Configure must run first
 * because it sets the owner passed to every state callback. Update then runs the global state, if
 * set, and then the current state.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class FiniteStateMachine<T>
{
    private T Owner;
    public FSMState<T> CurrentState;
    private FSMState<T> PreviousState;
    private FSMState<T> GlobalState;
    private Dictionary<Type, FSMState<T>> m_states = new Dictionary<Type, FSMState<T>>();

    public void Awake()
    {
        CurrentState = null;
        PreviousState = null;
        GlobalState = null;
    }

    public void RegisterState(FSMState<T> state)
    {
        // Dictionary.Add throws if the same state type is registered twice. ChangeState<V> and
        // Configure<V> throw for types that were never registered.
        m_states.Add(state.GetType(), state);
    }

    public void OnEvent(object param)
    {
        if (CurrentState != null)
        {
            CurrentState.OnEvent(Owner, param);
        }
    }

    public bool ChangeState<V>(object param = null) where V : FSMState<T>
    {
        // Refuses to re-enter the current state type and returns false, so Enter is not rerun.
        if (CurrentState != null && CurrentState.GetType() == typeof(V))
        {
            Debug.Log(" CurrentState.GetType() == typeof(V):" + CurrentState.GetType());
            return false;
        }
        ChangeState(m_states[typeof(V)], param);
        return true;
    }

    public void Configure<V>(T owner) where V : FSMState<T>
    {
        Configure(owner, m_states[typeof(V)]);
    }

    public void Configure(T owner, FSMState<T> InitialState)
    {
        Owner = owner;
        ChangeState(InitialState);
    }

    public void Update()
    {
        if (GlobalState != null)
        {
            GlobalState.Execute(Owner);
        }
        if (CurrentState != null)
        {
            CurrentState.Execute(Owner);
        }
    }

    public void ChangeState(FSMState<T> NewState, object param = null)
    {
        PreviousState = CurrentState;
        if (CurrentState != null)
        {
            CurrentState.Exit(Owner);
        }
        CurrentState = NewState;
        if (CurrentState != null)
        {
            CurrentState.Enter(Owner, param);
        }
    }

    public void RevertToPreviousState()
    {
        // Reverting passes no parameter to Enter.
        if (PreviousState != null)
        {
            ChangeState(PreviousState);
        }
    }

    public void TraceCurrentState()
    {
        if (CurrentState != null)
        {
            Debug.Log(CurrentState);
        }
    }
}
