// Stands in for UnityEngine.Events: UnityAction delegates and UnityEvent with runtime listeners and inspector (persistent) calls.
using System;
using System.Collections.Generic;

namespace UnityEngine.Events
{
	public delegate void UnityAction();
	public delegate void UnityAction<T0>(T0 arg0);
	public delegate void UnityAction<T0, T1>(T0 arg0, T1 arg1);

	// An inspector-wired call: the method named on the target object (on a GameObject, a game component's method of
	// that name first), with the event's argument when the method takes one and the event has one, else with this
	// call's own argument (converted to the parameter type).
	[Serializable]
	public class PersistentCall
	{
		public Object target;
		public string methodName = "";
		public string argument = "";
	}

	[Serializable]
	public abstract class UnityEventBase
	{
		[SerializeField] internal List<PersistentCall> m_PersistentCalls = new List<PersistentCall>();

		internal void InvokePersistent(object[] args)
		{
			foreach (PersistentCall call in m_PersistentCalls.ToArray())
			{
				if (!Object.Alive(call.target) || string.IsNullOrEmpty(call.methodName))
					continue;
				object target = call.target;
				if (target is GameObject)
					foreach (Component c in ((GameObject)target).m_components)
						if (Engine.HasMethod(c, call.methodName) && (!Engine.HasMethod(target, call.methodName) || !Placeholders.IsEngineType(c.GetType())))
						{
							target = c;
							break;
						}
				if (!Engine.HasMethod(target, call.methodName))
				{
					Debug.LogError("UnityEvent: no method " + call.methodName + " on " + call.target.name);
					continue;
				}
				object arg = args.Length == 1 ? args[0] : call.argument;
				Type p = Engine.ParameterType(target, call.methodName);
				if (p != null && args.Length != 1)
					arg = typeof(Object).IsAssignableFrom(p) ? null : Engine.Convert(call.argument, p);
				Engine.CallMethod(target, call.methodName, arg);
			}
		}
	}

	[Serializable]
	public class UnityEvent : UnityEventBase
	{
		[NonSerialized] readonly List<UnityAction> m_calls = new List<UnityAction>();

		public void AddListener(UnityAction call) { m_calls.Add(call); }

		public void Invoke()
		{
			InvokePersistent(new object[0]);
			foreach (UnityAction a in m_calls.ToArray())
				a();
		}
	}

	[Serializable]
	public abstract class UnityEvent<T0> : UnityEventBase
	{
		[NonSerialized] readonly List<UnityAction<T0>> m_calls = new List<UnityAction<T0>>();

		public void AddListener(UnityAction<T0> call) { m_calls.Add(call); }

		public void Invoke(T0 arg0)
		{
			InvokePersistent(new object[] { arg0 });
			foreach (UnityAction<T0> a in m_calls.ToArray())
				a(arg0);
		}
	}
}
