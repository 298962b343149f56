// Stands in for UnityEngine.GameObject: components, activation, tags, placeholder lookups.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public sealed class GameObject : Object
	{
		[NonSerialized] internal readonly List<Component> m_components = new List<Component>();
		[NonSerialized] internal Transform m_transform;
		[NonSerialized] internal bool m_activeSelf = true;
		[NonSerialized] internal bool m_keep;
		[NonSerialized] internal string m_tag = "Untagged";
		// placeholder state: see Placeholders
		[NonSerialized] internal bool m_placeholder;
		[NonSerialized] internal int m_depth;
		[NonSerialized] internal GameObject m_owner;
		[NonSerialized] internal List<GameObject> m_owned;

		public GameObject() : this("New Game Object") { }

		public GameObject(string name)
		{
			m_name = name;
			// Each new object gets a RectTransform here, whereas Unity gives an object made this
			// way a plain Transform.
			m_transform = new RectTransform();
			m_transform.m_gameObject = this;
			m_components.Add(m_transform);
			Engine.Register(this);
		}

		public GameObject gameObject { get { return this; } }
		public Transform transform { get { return m_transform; } }
		public bool activeSelf { get { return m_activeSelf; } }

		public bool activeInHierarchy
		{
			get
			{
				for (Transform t = m_transform; (object)t != null; t = t.m_parent)
					if (!t.m_gameObject.m_activeSelf)
						return false;
				return !m_destroyed;
			}
		}

		public string tag { get { return m_tag; } set { m_tag = value; } }
		public bool CompareTag(string tag) { return m_tag == tag; }

		public void SetActive(bool value)
		{
			if (m_activeSelf == value || m_destroyed)
				return;
			bool was = activeInHierarchy;
			m_activeSelf = value;
			Engine.HierarchyActiveChanged(this, was);
		}

		internal bool IsPlaceholder
		{
			get
			{
				for (Transform t = m_transform; (object)t != null; t = t.m_parent)
					if (t.m_gameObject.m_placeholder)
						return true;
				return false;
			}
		}

		/// <summary>
		/// The name is compared whole, so a path with '/' finds only an object whose name contains
		/// it, unlike Unity, which walks such a path through the hierarchy.
		/// </summary>
		public static GameObject Find(string name)
		{
			foreach (GameObject go in Engine.LiveObjects())
				if (go.name == name && go.activeInHierarchy)
					return go;
			return null;
		}

		public static GameObject FindWithTag(string tag)
		{
			foreach (GameObject go in Engine.LiveObjects())
				if (go.m_tag == tag && go.activeInHierarchy)
					return go;
			return null;
		}

		public T AddComponent<T>() where T : Component { return (T)Engine.AddComponent(this, typeof(T)); }
		public Component AddComponent(Type type) { return Engine.AddComponent(this, type); }

		public T GetComponent<T>() { return (T)(object)GetComponent(typeof(T)); }

		/// <summary>
		/// On a placeholder object, a missing component is added through Placeholders, where Unity
		/// returns null.
		/// </summary>
		public Component GetComponent(Type type)
		{
			Component c = FindOwn(type);
			if ((object)c == null && IsPlaceholder)
				c = Placeholders.AddFor(this, type);
			return c;
		}

		internal Component FindOwn(Type type)
		{
			if (m_destroyed)
				return null;
			foreach (Component c in m_components)
				if (!c.m_destroyed && type.IsInstanceOfType(c))
					return c;
			return null;
		}

		public T[] GetComponents<T>()
		{
			List<T> list = new List<T>();
			foreach (Component c in m_components)
				if (!c.m_destroyed && c is T)
					list.Add((T)(object)c);
			return list.ToArray();
		}

		public T GetComponentInChildren<T>()
		{
			// For a placeholder object this falls back to inactive children and then adds the
			// component, where Unity returns null.
			Component c = FindInChildren(m_transform, typeof(T), false);
			if ((object)c == null && IsPlaceholder)
				c = FindInChildren(m_transform, typeof(T), true) ?? Placeholders.AddFor(this, typeof(T));
			return (T)(object)c;
		}

		static Component FindInChildren(Transform t, Type type, bool includeInactive)
		{
			if (!includeInactive && !t.m_gameObject.activeInHierarchy)
				return null;
			Component c = t.m_gameObject.FindOwn(type);
			if ((object)c != null)
				return c;
			foreach (Transform child in t.m_children)
			{
				c = FindInChildren(child, type, includeInactive);
				if ((object)c != null)
					return c;
			}
			return null;
		}

		public T[] GetComponentsInChildren<T>()
		{
			List<T> list = new List<T>();
			CollectInChildren(m_transform, list, false);
			return list.ToArray();
		}

		static void CollectInChildren<T>(Transform t, List<T> list, bool includeInactive)
		{
			if (!includeInactive && !t.m_gameObject.activeInHierarchy)
				return;
			list.AddRange(t.m_gameObject.GetComponents<T>());
			foreach (Transform child in t.m_children)
				CollectInChildren(child, list, includeInactive);
		}

		public T GetComponentInParent<T>()
		{
			for (Transform t = m_transform; (object)t != null; t = t.m_parent)
			{
				if (!t.m_gameObject.activeInHierarchy)
					continue;
				Component c = t.m_gameObject.FindOwn(typeof(T));
				if ((object)c != null)
					return (T)(object)c;
			}
			return default(T);
		}

		public void SendMessage(string methodName) { SendMessage(methodName, null); }

		public void SendMessage(string methodName, object value)
		{
			if (!Engine.SendMessage(this, methodName, value, false))
				Debug.LogError("SendMessage " + methodName + " has no receiver!");
		}
	}
}
