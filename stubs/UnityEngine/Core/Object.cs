// Stands in for UnityEngine.Object: null-equality of destroyed objects, Instantiate, Destroy, FindObjectOfType.
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
	public class Object
	{
		[NonSerialized] internal bool m_destroyed;
		[NonSerialized] internal string m_name = "";

		public string name
		{
			get { Component c = this as Component; return c != null && (object)c.m_gameObject != null ? c.m_gameObject.m_name : m_name; }
			set { Component c = this as Component; if (c != null && (object)c.m_gameObject != null) c.m_gameObject.m_name = value; else m_name = value; }
		}

		internal static bool Alive(Object o) { return (object)o != null && !o.m_destroyed; }

		public static bool operator ==(Object a, Object b)
		{
			bool an = !Alive(a), bn = !Alive(b);
			if (an || bn)
				return an && bn;
			return ReferenceEquals(a, b);
		}

		public static bool operator !=(Object a, Object b) { return !(a == b); }

		public static implicit operator bool(Object o) { return Alive(o); }

		public override bool Equals(object o) { return ReferenceEquals(this, o) || (o == null && m_destroyed); }
		public override int GetHashCode() { return RuntimeHelpers.GetHashCode(this); }
		public override string ToString() { return name + " (" + GetType().FullName + ")"; }

		public static void Destroy(Object obj) { Destroy(obj, 0f); }
		public static void Destroy(Object obj, float t) { if (Alive(obj)) Engine.ScheduleDestroy(obj, t); }
		public static void DestroyImmediate(Object obj) { if (Alive(obj)) Engine.DestroyNow(obj); }

		/// <summary>
		/// This sets the flag on any object, child or root, whereas Unity accepts only root objects
		/// and warns for others.
		/// </summary>
		public static void DontDestroyOnLoad(Object target)
		{
			GameObject go = target as GameObject ?? (target is Component ? ((Component)target).gameObject : null);
			if ((object)go != null)
				go.m_keep = true;
		}

		public static T FindObjectOfType<T>() where T : Object { return (T)FindObjectOfType(typeof(T)); }

		public static Object FindObjectOfType(Type type)
		{
			foreach (Object o in Engine.FindLive(type))
				return o;
			return null;
		}

		public static T[] FindObjectsOfType<T>() where T : Object
		{
			List<T> list = new List<T>();
			foreach (Object o in Engine.FindLive(typeof(T)))
				list.Add((T)o);
			return list.ToArray();
		}

		public static T Instantiate<T>(T original) where T : Object { return (T)Cloner.Instantiate(original); }
	}
}
