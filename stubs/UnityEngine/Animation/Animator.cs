// Stands in for UnityEngine's Animator: clips and their events come from data; triggers and Play start clips, events are sent on time.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	[Serializable]
	public class AnimationEvent
	{
		public float time;
		public string functionName = "";
		public string stringParameter = "";
		public float floatParameter;
		public int intParameter;
	}

	public class AnimationClip : Object
	{
		public float length;
		public AnimationEvent[] events = new AnimationEvent[0];
		// Host data: the state entered when the clip ends, as a Unity transition with exit time (none when empty).
		public string next = "";
	}

	// Host data: the clips, which clip each trigger starts (a trigger without an entry starts the clip of its own name)
	// and the state entered when the Animator starts (none when empty).
	[Serializable]
	public class AnimatorTransition
	{
		public string trigger;
		public string state;
	}

	public class RuntimeAnimatorController : Object
	{
		public AnimationClip[] animationClips = new AnimationClip[0];
		public AnimatorTransition[] transitions = new AnimatorTransition[0];
		public string defaultState = "";

		internal AnimationClip Clip(string name)
		{
			foreach (AnimationClip c in animationClips)
				if (c != null && string.Equals(c.name, name, StringComparison.OrdinalIgnoreCase))
					return c;
			return null;
		}
	}

	public struct AnimatorStateInfo
	{
		internal string m_name;
		internal float m_normalizedTime;
		internal float m_length;

		public float normalizedTime { get { return m_normalizedTime; } }

		public bool IsName(string name) { return m_name != null && (name == m_name || name == "Base Layer." + m_name); }
	}

	public class Animator : Behaviour
	{
		static readonly Dictionary<int, string> s_names = new Dictionary<int, string>();

		[SerializeField] internal RuntimeAnimatorController m_Controller;
		[SerializeField] internal float m_Speed = 1f;
		[NonSerialized] readonly Dictionary<int, float> m_floats = new Dictionary<int, float>();
		[NonSerialized] readonly Dictionary<int, bool> m_bools = new Dictionary<int, bool>();
		[NonSerialized] readonly Dictionary<int, float> m_layerWeights = new Dictionary<int, float>();
		[NonSerialized] string m_state;
		[NonSerialized] AnimationClip m_clip;
		[NonSerialized] float m_time;
		[NonSerialized] int m_nextEvent;
		[NonSerialized] bool m_entered;

		// FNV-1a: deterministic across runs; the table answers names for hashes.
		public static int StringToHash(string name)
		{
			uint h = 2166136261;
			foreach (char c in name)
			{
				h ^= c;
				h *= 16777619;
			}
			int hash = (int)h;
			lock (s_names)
				s_names[hash] = name;
			return hash;
		}

		static string NameOf(int hash)
		{
			string name;
			lock (s_names)
				return s_names.TryGetValue(hash, out name) ? name : null;
		}

		public RuntimeAnimatorController runtimeAnimatorController { get { return m_Controller; } set { m_Controller = value; m_entered = false; m_state = null; m_clip = null; } }
		public float speed { get { return m_Speed; } set { m_Speed = value; } }
		public bool isInitialized { get { return (object)m_Controller != null && isActiveAndEnabled; } }
		public Vector3 velocity { get { return Vector3.zero; } }

		public void SetTrigger(string name)
		{
			if ((object)m_Controller == null || name == null)
				return;
			foreach (AnimatorTransition t in m_Controller.transitions)
			{
				if (t != null && string.Equals(t.trigger, name, StringComparison.OrdinalIgnoreCase))
				{
					Enter(t.state, 0f);
					return;
				}
			}
			if (m_Controller.Clip(name) != null)
				Enter(name, 0f);
		}

		public void SetTrigger(int id) { SetTrigger(NameOf(id)); }

		public void SetBool(string name, bool value) { m_bools[StringToHash(name)] = value; }
		public void SetBool(int id, bool value) { m_bools[id] = value; }

		public bool GetBool(int id)
		{
			bool v;
			return m_bools.TryGetValue(id, out v) && v;
		}

		public void SetFloat(string name, float value) { m_floats[StringToHash(name)] = value; }

		public void SetFloat(string name, float value, float dampTime, float deltaTime)
		{
			int id = StringToHash(name);
			float cur;
			m_floats.TryGetValue(id, out cur);
			m_floats[id] = dampTime <= 0f ? value : cur + (value - cur) * Mathf.Clamp01(deltaTime / dampTime);
		}

		public void SetLayerWeight(int layerIndex, float weight) { m_layerWeights[layerIndex] = weight; }

		public void Play(string stateName, int layer, float normalizedTime)
		{
			Enter(stateName, float.IsNegativeInfinity(normalizedTime) ? 0f : normalizedTime);
		}

		public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex)
		{
			EnterDefault();
			float len = (object)m_clip != null ? m_clip.length : 0f;
			return new AnimatorStateInfo { m_name = m_state, m_length = len, m_normalizedTime = m_state == null ? 0f : len > 0f ? m_time / len : 1f };
		}

		void EnterDefault()
		{
			if (m_entered || (object)m_Controller == null)
				return;
			m_entered = true;
			if (!string.IsNullOrEmpty(m_Controller.defaultState) && m_state == null)
				Enter(m_Controller.defaultState, 0f);
		}

		void Enter(string state, float normalizedTime)
		{
			m_entered = true;
			m_state = state;
			m_clip = (object)m_Controller != null ? m_Controller.Clip(state) : null;
			m_time = (object)m_clip != null ? normalizedTime * m_clip.length : 0f;
			m_nextEvent = 0;
			if ((object)m_clip != null)
				while (m_nextEvent < m_clip.events.Length && m_clip.events[m_nextEvent].time < m_time)
					m_nextEvent++;
		}

		// As in Unity, a disabled Animator drops its state and parameters: enabled again, it starts from its default state.
		internal void Disabled()
		{
			m_entered = false;
			m_state = null;
			m_clip = null;
			m_floats.Clear();
			m_bools.Clear();
		}

		// Called by the frame loop after Update and the coroutines: advances the clip, sends the events now due and, at its
		// end, enters the state that follows.
		internal void Tick(float dt)
		{
			EnterDefault();
			if ((object)m_clip == null)
				return;
			AnimationClip clip = m_clip;
			m_time += dt * m_Speed;
			while (m_clip == clip && m_nextEvent < clip.events.Length && clip.events[m_nextEvent].time <= m_time && !m_destroyed)
				Fire(clip.events[m_nextEvent++]);
			if (m_clip == clip && !string.IsNullOrEmpty(clip.next) && m_time >= clip.length && !m_destroyed)
				Enter(clip.next, 0f);
		}

		// Events go to the components of the Animator's object, and, when that object is a placeholder made for a field,
		// to the components of the object that owns it (the missing prefab would have held both on one object).
		void Fire(AnimationEvent ev)
		{
			if (string.IsNullOrEmpty(ev.functionName))
				return;
			bool sent = Send(m_gameObject, ev);
			if (!sent && m_gameObject.m_placeholder && Object.Alive(m_gameObject.m_owner))
				Send(m_gameObject.m_owner, ev);
		}

		static bool Send(GameObject go, AnimationEvent ev)
		{
			bool any = false;
			foreach (Component c in go.m_components.ToArray())
			{
				if (!(c is MonoBehaviour) || c.m_destroyed || !Engine.HasMethod(c, ev.functionName))
					continue;
				any = true;
				Type p = Engine.ParameterType(c, ev.functionName);
				object arg = p == null ? null : p == typeof(string) ? ev.stringParameter : p == typeof(float) ? ev.floatParameter
					: p == typeof(int) ? ev.intParameter : p == typeof(AnimationEvent) ? (object)ev : null;
				Engine.CallMethod(c, ev.functionName, arg);
			}
			return any;
		}
	}
}
