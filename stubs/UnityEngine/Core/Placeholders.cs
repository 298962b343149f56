// Stands in for the missing scenes and prefabs: blank placeholders for inspector references (DESIGN.md), and Unity's field rules.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
	// Termination rule: objects made by code or the host have depth 0; a placeholder GameObject made for a field of an
	// object of depth d has depth d + 1 and is "owned" by that object (cloned, kept across scene loads and destroyed with
	// it). Fields of depth-2 objects get no placeholder GameObjects (left null); blank assets, strings, empty lists and
	// plain [Serializable] classes are always filled, except a plain class already being filled further up the chain.
	internal static class Placeholders
	{
		const int MaxDepth = 2;
		static readonly Dictionary<Type, FieldInfo[]> s_fields = new Dictionary<Type, FieldInfo[]>();

		internal static bool IsEngineType(Type t) { return t.Assembly == typeof(Object).Assembly; }

		internal static FieldInfo[] SerializedFields(Type type)
		{
			FieldInfo[] found;
			if (s_fields.TryGetValue(type, out found))
				return found;
			List<FieldInfo> list = new List<FieldInfo>();
			for (Type t = type; t != null && t != typeof(object); t = t.BaseType)
				foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
					if (!f.IsInitOnly && !f.IsDefined(typeof(NonSerializedAttribute), false) && (f.IsPublic || f.IsDefined(typeof(SerializeField), false)) && IsSerializable(f.FieldType))
						list.Add(f);
			return s_fields[type] = list.ToArray();
		}

		internal static bool IsList(Type t) { return t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>); }

		internal static Type ElementType(Type t) { return t.IsArray ? t.GetElementType() : t.GetGenericArguments()[0]; }

		internal static bool IsSerializable(Type t)
		{
			if (typeof(Object).IsAssignableFrom(t) || t.IsPrimitive || t.IsEnum || t == typeof(string))
				return true;
			if ((t.IsArray && t.GetArrayRank() == 1) || IsList(t))
			{
				Type e = ElementType(t);
				return !e.IsArray && !IsList(e) && IsSerializable(e);
			}
			if (t.IsValueType && IsEngineType(t))
				return true;
			return IsPlain(t);
		}

		internal static bool IsPlain(Type t)
		{
			return t.IsDefined(typeof(SerializableAttribute), false) && !t.IsAbstract && !t.IsInterface && !t.IsPrimitive && !t.IsEnum
				&& !typeof(Delegate).IsAssignableFrom(t) && !typeof(Object).IsAssignableFrom(t)
				&& (t.Namespace == null || !t.Namespace.StartsWith("System", StringComparison.Ordinal));
		}

		internal static object New(Type t)
		{
			if (t.IsValueType || t.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null)
				return Activator.CreateInstance(t, true);
			return RuntimeHelpers.GetUninitializedObject(t);
		}

		// Done before the component's first Awake (so data applied to an inactive object comes first) and again after
		// JsonUtility fills an awake component.
		internal static void Fill(Component c, GameObject go)
		{
			c.m_filled = true;
			if (!IsEngineType(c.GetType()))
				FillObject(c, go, go.m_depth, new HashSet<Type>());
		}

		static void FillObject(object target, GameObject owner, int depth, HashSet<Type> chain)
		{
			foreach (FieldInfo f in SerializedFields(target.GetType()))
			{
				object v = f.GetValue(target);
				Type ft = f.FieldType;
				if (v == null)
				{
					v = MakeValue(ft, f.Name, owner, depth, chain);
					if (v != null)
						f.SetValue(target, v);
				}
				else if (!ft.IsValueType && IsPlain(ft) && chain.Add(ft))
				{
					FillObject(v, owner, depth, chain);
					chain.Remove(ft);
				}
				else if ((ft.IsArray || IsList(ft)) && IsPlain(ElementType(ft)) && !ElementType(ft).IsValueType && chain.Add(ElementType(ft)))
				{
					foreach (object e in (IList)v)
						if (e != null)
							FillObject(e, owner, depth, chain);
					chain.Remove(ElementType(ft));
				}
			}
		}

		static object MakeValue(Type ft, string name, GameObject owner, int depth, HashSet<Type> chain)
		{
			if (ft == typeof(string))
				return "";
			if (ft.IsArray)
				return Array.CreateInstance(ft.GetElementType(), 0);
			if (IsList(ft))
				return Activator.CreateInstance(ft);
			if (ft.IsAbstract && !typeof(ScriptableObject).IsAssignableFrom(ft) && ft != typeof(Component))
				return null;
			if (ft == typeof(GameObject) || typeof(Component).IsAssignableFrom(ft))
			{
				if (depth >= MaxDepth || ft.IsAbstract)
					return null;
				GameObject go = NewObject(name, depth + 1, owner);
				if (ft == typeof(GameObject))
					return go;
				return typeof(Transform).IsAssignableFrom(ft) ? go.m_transform : go.GetComponent(ft);
			}
			if (typeof(ScriptableObject).IsAssignableFrom(ft))
			{
				if (ft.IsAbstract || !chain.Add(ft))
					return null;
				ScriptableObject so = ScriptableObject.CreateInstance(ft);
				so.m_name = name;
				FillObject(so, owner, depth, chain);
				chain.Remove(ft);
				return so;
			}
			if (typeof(Object).IsAssignableFrom(ft))
				return NewAsset(ft, name);
			if (IsPlain(ft) && !ft.IsValueType && chain.Add(ft))
			{
				object v = New(ft);
				FillObject(v, owner, depth, chain);
				chain.Remove(ft);
				return v;
			}
			return null;
		}

		internal static GameObject NewObject(string name, int depth, GameObject owner)
		{
			GameObject go = new GameObject(name);
			go.m_placeholder = true;
			go.m_depth = depth;
			Own(go, owner);
			return go;
		}

		internal static void Own(GameObject go, GameObject owner)
		{
			go.m_owner = owner;
			if ((object)owner == null)
				return;
			if (owner.m_owned == null)
				owner.m_owned = new List<GameObject>();
			owner.m_owned.Add(go);
		}

		internal static Component AddFor(GameObject go, Type type)
		{
			if (!typeof(Component).IsAssignableFrom(type) || type.IsAbstract)
				return null;
			return Engine.AddComponent(go, type);
		}

		internal static Object NewAsset(Type type, string name)
		{
			if (type.IsAbstract || type == typeof(Object))
				return null;
			Object o = typeof(ScriptableObject).IsAssignableFrom(type) ? ScriptableObject.CreateInstance(type) : (Object)New(type);
			o.m_name = name;
			return o;
		}
	}

	// Instantiate: deep clone of a hierarchy (and of the placeholders its objects own); serialized fields are copied,
	// references into the cloned objects are remapped to the clones.
	internal static class Cloner
	{
		internal static Object Instantiate(Object original)
		{
			if (!Object.Alive(original))
				throw new ArgumentException("The Object you want to instantiate is null.");
			GameObject src = original as GameObject ?? (original is Component ? ((Component)original).m_gameObject : null);
			Dictionary<object, object> map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
			if ((object)src == null)
			{
				Object copy = (Object)Placeholders.New(original.GetType());
				CopyFields(original, copy, map);
				copy.m_name = original.m_name + "(Clone)";
				return copy;
			}
			List<GameObject> roots = new List<GameObject>();
			Collect(src, roots);
			List<KeyValuePair<GameObject, GameObject>> pairs = new List<KeyValuePair<GameObject, GameObject>>();
			foreach (GameObject r in roots)
				CloneTree(r.m_transform, null, map, pairs);
			foreach (KeyValuePair<GameObject, GameObject> p in pairs)
			{
				for (int i = 0; i < p.Key.m_components.Count; i++)
				{
					CopyFields(p.Key.m_components[i], map[p.Key.m_components[i]], map);
					((Component)map[p.Key.m_components[i]]).m_filled = p.Key.m_components[i].m_filled;
				}
				if ((object)p.Key.m_owner != null && (object)p.Key.m_transform.m_parent == null)
				{
					object owner;
					Placeholders.Own(p.Value, map.TryGetValue(p.Key.m_owner, out owner) ? (GameObject)owner : p.Key.m_owner);
				}
				p.Value.m_activeSelf = p.Key.m_activeSelf;
			}
			GameObject clone = (GameObject)map[src];
			clone.m_name = src.m_name + "(Clone)";
			for (int i = roots.Count - 1; i >= 0; i--)
			{
				GameObject rc = (GameObject)map[roots[i]];
				bool active = rc.m_activeSelf;
				rc.m_activeSelf = false;
				rc.SetActive(active);
			}
			return (Object)map[original];
		}

		static void Collect(GameObject go, List<GameObject> roots)
		{
			if (roots.Contains(go))
				return;
			roots.Add(go);
			List<Transform> all = new List<Transform>();
			AllIn(go.m_transform, all);
			foreach (Transform t in all)
				if (t.m_gameObject.m_owned != null)
					foreach (GameObject o in t.m_gameObject.m_owned)
						if (!o.m_destroyed && (object)o.m_transform.m_parent == null)
							Collect(o, roots);
		}

		static void AllIn(Transform t, List<Transform> all)
		{
			all.Add(t);
			foreach (Transform c in t.m_children)
				AllIn(c, all);
		}

		static void CloneTree(Transform src, Transform parent, Dictionary<object, object> map, List<KeyValuePair<GameObject, GameObject>> pairs)
		{
			GameObject s = src.m_gameObject;
			GameObject g = new GameObject(s.m_name);
			g.m_activeSelf = false;
			g.m_tag = s.m_tag;
			g.m_placeholder = s.m_placeholder;
			g.m_depth = s.m_depth;
			map[s] = g;
			map[src] = g.m_transform;
			foreach (Component c in s.m_components)
				if (!(c is Transform) && !c.m_destroyed)
					map[c] = Engine.Create(g, c.GetType());
			if ((object)parent != null)
			{
				g.m_transform.m_parent = parent;
				parent.m_children.Add(g.m_transform);
			}
			pairs.Add(new KeyValuePair<GameObject, GameObject>(s, g));
			foreach (Transform child in src.m_children)
				CloneTree(child, g.m_transform, map, pairs);
		}

		internal static void CopyFields(object src, object dst, Dictionary<object, object> map)
		{
			foreach (FieldInfo f in Placeholders.SerializedFields(src.GetType()))
				f.SetValue(dst, CopyValue(f.GetValue(src), map));
		}

		static object CopyValue(object v, Dictionary<object, object> map)
		{
			// A null plain [Serializable] object or list element stays null in the copy, whereas
			// Unity's serializer gives such a slot a new instance.
			if (v == null || v is string || v.GetType().IsValueType)
				return v;
			object mapped;
			if (v is Object)
				return map.TryGetValue(v, out mapped) ? mapped : v;
			Type t = v.GetType();
			if (t.IsArray)
			{
				Array a = (Array)v, copy = Array.CreateInstance(t.GetElementType(), a.Length);
				for (int i = 0; i < a.Length; i++)
					copy.SetValue(CopyValue(a.GetValue(i), map), i);
				return copy;
			}
			if (Placeholders.IsList(t))
			{
				IList list = (IList)Activator.CreateInstance(t);
				foreach (object e in (IList)v)
					list.Add(CopyValue(e, map));
				return list;
			}
			if (Placeholders.IsPlain(t))
			{
				object copy = Placeholders.New(t);
				CopyFields(v, copy, map);
				return copy;
			}
			return v;
		}
	}
}
