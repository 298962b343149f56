// Stands in for Unity's player loop: the host's EngineLoop entry, lifecycle messages, frames, destruction, scene loads.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
	public static class EngineLoop
	{
		public static float FixedStep = 1f / 30f;
		public static readonly List<Exception> Exceptions = new List<Exception>();
		static string s_dataPath;

		public static string DataPath
		{
			get { return s_dataPath ?? System.IO.Path.Combine(System.IO.Directory.GetCurrentDirectory(), "persistent"); }
			set { s_dataPath = value; }
		}

		public static void Frame() { Engine.Frame(); }

		public static void Run(int frames)
		{
			for (int i = 0; i < frames; i++)
				Engine.Frame();
		}

		public static bool RunUntil(Func<bool> condition, int maxFrames)
		{
			for (int i = 0; i < maxFrames; i++)
			{
				if (condition())
					return true;
				Engine.Frame();
			}
			return condition();
		}

		// The left button goes down during the next frame.
		public static void Tap() { Input.s_tapFrame = Time.frameCount + 1; }

		// The same, with the pointer moved to this screen point first.
		public static void Tap(Vector2 position)
		{
			Input.s_position = position;
			Tap();
		}

		// From the next frame the fingers are on the screen at these points (none: all lifted); a finger's move since the
		// last call is its delta in that frame.
		public static void Touch(params Vector2[] positions)
		{
			Input.s_previous = Input.s_touches;
			Input.s_touches = positions;
			Input.s_touchFrame = Time.frameCount + 1;
			if (positions.Length > 0)
				Input.s_position = positions[0];
		}

		// The wheel turns by delta during the next frame, with the pointer moved to this screen point first.
		public static void Scroll(Vector2 position, float delta)
		{
			Input.s_position = position;
			Input.s_scroll = new Vector2(0, delta);
			Input.s_scrollFrame = Time.frameCount + 1;
		}

		public static void Pause(bool paused)
		{
			Engine.Broadcast("OnApplicationFocus", !paused);
			Engine.Broadcast("OnApplicationPause", paused);
		}

		public static void Quit()
		{
			Engine.Broadcast("OnApplicationQuit", null);
			PlayerPrefs.Save();
		}

		public static void Reset() { Engine.Reset(); }
	}

	internal static class Engine
	{
		internal static readonly List<GameObject> s_objects = new List<GameObject>();
		internal static readonly List<Component> s_components = new List<Component>();
		static readonly List<Coroutine> s_coroutines = new List<Coroutine>();
		static readonly List<InvokeEntry> s_invokes = new List<InvokeEntry>();
		static readonly List<KeyValuePair<Object, double>> s_destroys = new List<KeyValuePair<Object, double>>();
		static readonly Dictionary<Type, Dictionary<string, MethodInfo>> s_methods = new Dictionary<Type, Dictionary<string, MethodInfo>>();
		static readonly HashSet<string> s_reported = new HashSet<string>();
		static readonly List<KeyValuePair<int, Action>> s_later = new List<KeyValuePair<int, Action>>();
		static bool s_inFrame, s_endPhase;
		static string s_pendingScene;

		class InvokeEntry
		{
			public MonoBehaviour owner;
			public string method;
			public double due;
			public float repeat;
		}

		internal static void Register(GameObject go) { s_objects.Add(go); }

		// Answers of the stand-in services: run in the next frame, after the coroutines.
		internal static void Later(Action a)
		{
			lock (s_later)
				s_later.Add(new KeyValuePair<int, Action>(Time.frameCount, a));
		}

		static void RunLater()
		{
			List<Action> due = new List<Action>();
			lock (s_later)
			{
				foreach (KeyValuePair<int, Action> p in s_later)
					if (p.Key < Time.frameCount)
						due.Add(p.Value);
				s_later.RemoveAll(p => p.Key < Time.frameCount);
			}
			foreach (Action a in due)
			{
				try
				{
					a();
				}
				catch (Exception e)
				{
					Report(e);
				}
			}
		}

		internal static IEnumerable<GameObject> LiveObjects()
		{
			foreach (GameObject go in s_objects.ToArray())
				if (!go.m_destroyed)
					yield return go;
		}

		internal static IEnumerable<Object> FindLive(Type type)
		{
			if (type == typeof(GameObject))
			{
				foreach (GameObject go in LiveObjects())
					if (go.activeInHierarchy)
						yield return go;
				yield break;
			}
			if (typeof(Transform).IsAssignableFrom(type))
			{
				foreach (GameObject go in LiveObjects())
					if (go.activeInHierarchy && type.IsInstanceOfType(go.m_transform))
						yield return go.m_transform;
				yield break;
			}
			for (int i = 0; i < s_components.Count; i++)
			{
				Component c = s_components[i];
				if (!c.m_destroyed && type.IsInstanceOfType(c) && c.m_gameObject.activeInHierarchy)
					yield return c;
			}
		}

		// ---- messages ----

		static MethodInfo FindMethod(Type type, string name)
		{
			Dictionary<string, MethodInfo> byName;
			if (!s_methods.TryGetValue(type, out byName))
				s_methods[type] = byName = new Dictionary<string, MethodInfo>();
			MethodInfo found;
			if (byName.TryGetValue(name, out found))
				return found;
			for (Type t = type; t != null && t != typeof(object) && found == null; t = t.BaseType)
				foreach (MethodInfo m in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
					if (m.Name == name && m.GetParameters().Length <= 1 && !m.ContainsGenericParameters && (found == null || m.GetParameters().Length == 0))
						found = m;
			byName[name] = found;
			return found;
		}

		internal static bool HasMethod(object target, string name) { return FindMethod(target.GetType(), name) != null; }

		internal static Type ParameterType(object target, string name)
		{
			ParameterInfo[] ps = FindMethod(target.GetType(), name).GetParameters();
			return ps.Length == 0 ? null : ps[0].ParameterType;
		}

		internal static object CallMethod(object target, string name, object arg)
		{
			MethodInfo m = FindMethod(target.GetType(), name);
			if (m == null)
				return null;
			ParameterInfo[] ps = m.GetParameters();
			object[] args = null;
			if (ps.Length == 1)
				args = new object[] { Convert(arg, ps[0].ParameterType) };
			try
			{
				return m.Invoke(target, args);
			}
			catch (TargetInvocationException e)
			{
				Report(e.InnerException ?? e);
				return null;
			}
		}

		internal static object Convert(object arg, Type type)
		{
			if (arg == null || type.IsInstanceOfType(arg))
				return arg == null && type.IsValueType ? Activator.CreateInstance(type) : arg;
			try
			{
				return System.Convert.ChangeType(arg, type, System.Globalization.CultureInfo.InvariantCulture);
			}
			catch (Exception)
			{
				return type.IsValueType ? Activator.CreateInstance(type) : null;
			}
		}

		internal static void Report(Exception e)
		{
			EngineLoop.Exceptions.Add(e);
			string key = e.GetType().Name + e.Message + e.StackTrace;
			// Only the first exception with a given type, message and stack trace is logged,
			// though each one still goes into EngineLoop.Exceptions; Unity logs every one.
			if (s_reported.Add(key))
				Debug.LogException(e);
		}

		static void Message(Component c, string name)
		{
			if (name == "OnDisable" && c is Animator)
				((Animator)c).Disabled();
			if (!(c is MonoBehaviour) || FindMethod(c.GetType(), name) == null)
				return;
			object r = CallMethod(c, name, null);
			if (name == "Start" && r is IEnumerator && !c.m_destroyed)
				StartCoroutine((MonoBehaviour)c, (IEnumerator)r);
		}

		internal static bool SendMessage(GameObject go, string name, object value, bool all)
		{
			bool any = false;
			foreach (Component c in go.m_components.ToArray())
			{
				if (c is MonoBehaviour && !c.m_destroyed && FindMethod(c.GetType(), name) != null)
				{
					any = true;
					CallMethod(c, name, value);
				}
			}
			return any;
		}

		internal static void Broadcast(string name, object arg)
		{
			foreach (Component c in s_components.ToArray())
				if (c is MonoBehaviour && !c.m_destroyed && c.m_awoken && c.m_gameObject.activeInHierarchy && FindMethod(c.GetType(), name) != null)
					CallMethod(c, name, arg);
		}

		// ---- components and activation ----

		internal static Component AddComponent(GameObject go, Type type)
		{
			if (go.m_destroyed || !typeof(Component).IsAssignableFrom(type) || type.IsAbstract)
				return null;
			if (typeof(Transform).IsAssignableFrom(type))
				return go.m_transform;
			foreach (RequireComponent rc in type.GetCustomAttributes(typeof(RequireComponent), true))
				if ((object)go.FindOwn(rc.m_Type0) == null)
					AddComponent(go, rc.m_Type0);
			Component c = Create(go, type);
			if (go.activeInHierarchy)
				Wake(c);
			return c;
		}

		internal static Component Create(GameObject go, Type type)
		{
			Component c = (Component)Activator.CreateInstance(type, true);
			c.m_gameObject = go;
			go.m_components.Add(c);
			s_components.Add(c);
			return c;
		}

		static void Wake(Component c)
		{
			if (c.m_destroyed || !c.m_gameObject.activeInHierarchy)
				return;
			if (!c.m_awoken)
			{
				if (!c.m_filled)
					Placeholders.Fill(c, c.m_gameObject);
				c.m_awoken = true;
				Message(c, "Awake");
			}
			Behaviour b = c as Behaviour;
			if (b != null && b.m_Enabled && !c.m_enableSent && !c.m_destroyed && c.m_gameObject.activeInHierarchy)
			{
				c.m_enableSent = true;
				Message(c, "OnEnable");
			}
		}

		internal static void HierarchyActiveChanged(GameObject go, bool was)
		{
			bool now = go.activeInHierarchy;
			if (was == now)
				return;
			if (now)
				Activate(go);
			else
				Deactivate(go);
		}

		static void Activate(GameObject go)
		{
			foreach (Component c in go.m_components.ToArray())
			{
				if (!go.activeInHierarchy)
					return;
				Wake(c);
			}
			foreach (Transform child in go.m_transform.m_children.ToArray())
				if (child.m_gameObject.m_activeSelf && go.activeInHierarchy)
					Activate(child.m_gameObject);
		}

		static void Deactivate(GameObject go)
		{
			foreach (Component c in go.m_components.ToArray())
			{
				if (c.m_enableSent)
				{
					c.m_enableSent = false;
					Message(c, "OnDisable");
				}
				if (c is MonoBehaviour)
					StopCoroutines((MonoBehaviour)c, null, null);
			}
			foreach (Transform child in go.m_transform.m_children.ToArray())
				if (child.m_gameObject.m_activeSelf)
					Deactivate(child.m_gameObject);
		}

		internal static void EnabledChanged(Behaviour b)
		{
			if (!b.m_awoken || b.m_destroyed || !b.m_gameObject.activeInHierarchy)
				return;
			if (b.m_Enabled && !b.m_enableSent)
			{
				b.m_enableSent = true;
				Message(b, "OnEnable");
			}
			else if (!b.m_Enabled && b.m_enableSent)
			{
				b.m_enableSent = false;
				Message(b, "OnDisable");
			}
		}

		// ---- destruction ----

		internal static void ScheduleDestroy(Object obj, float t)
		{
			s_destroys.Add(new KeyValuePair<Object, double>(obj, t > 0 ? Time.s_time + t : -1));
		}

		internal static void DestroyNow(Object obj)
		{
			if (obj.m_destroyed)
				return;
			if (obj is GameObject)
				DestroyObject((GameObject)obj);
			else if (obj is Transform)
				Debug.LogError("Destroying the transform component is not permitted.");
			else if (obj is Component)
				DestroyComponent((Component)obj);
			else
				obj.m_destroyed = true;
		}

		static void DestroyComponent(Component c)
		{
			if (c.m_enableSent)
			{
				c.m_enableSent = false;
				Message(c, "OnDisable");
			}
			if (c.m_awoken)
				Message(c, "OnDestroy");
			c.m_destroyed = true;
			c.m_gameObject.m_components.Remove(c);
			if (c is MonoBehaviour)
			{
				StopCoroutines((MonoBehaviour)c, null, null);
				CancelInvoke((MonoBehaviour)c, null);
			}
		}

		static void DestroyObject(GameObject go)
		{
			if (go.activeInHierarchy)
				Deactivate(go);
			List<GameObject> all = new List<GameObject>();
			Collect(go.m_transform, all);
			foreach (GameObject g in all)
				foreach (Component c in g.m_components.ToArray())
					if (c.m_awoken && !c.m_destroyed && !(c is Transform))
						Message(c, "OnDestroy");
			Transform p = go.m_transform.m_parent;
			if ((object)p != null)
				p.m_children.Remove(go.m_transform);
			go.m_transform.m_parent = null;
			foreach (GameObject g in all)
			{
				g.m_destroyed = true;
				foreach (Component c in g.m_components)
				{
					c.m_destroyed = true;
					if (c is MonoBehaviour)
					{
						StopCoroutines((MonoBehaviour)c, null, null);
						CancelInvoke((MonoBehaviour)c, null);
					}
				}
			}
			foreach (GameObject g in all)
				if (g.m_owned != null)
					foreach (GameObject o in g.m_owned.ToArray())
						if (!o.m_destroyed)
							DestroyObject(o);
		}

		static void Collect(Transform t, List<GameObject> all)
		{
			all.Add(t.m_gameObject);
			foreach (Transform c in t.m_children)
				Collect(c, all);
		}

		static void ProcessDestroys()
		{
			for (int i = 0; i < s_destroys.Count; i++)
			{
				KeyValuePair<Object, double> d = s_destroys[i];
				if (d.Value > Time.s_time + 1e-6)
					continue;
				s_destroys.RemoveAt(i--);
				if (!d.Key.m_destroyed)
					DestroyNow(d.Key);
			}
		}

		// ---- scenes ----

		internal static void LoadScene(string name)
		{
			if (s_inFrame)
				s_pendingScene = name;
			else
				DoLoadScene(name);
		}

		static bool Kept(GameObject go)
		{
			GameObject root = go.m_transform.root.m_gameObject;
			if (root.m_keep)
				return true;
			// An owner moved under its own placeholder (a card dragged into a blank container) ends the chain.
			return root.m_placeholder && Object.Alive(root.m_owner) && (object)root.m_owner.m_transform.root != root.m_transform && Kept(root.m_owner);
		}

		static void DoLoadScene(string name)
		{
			foreach (GameObject go in LiveObjects())
				if (!go.m_destroyed && (object)go.m_transform.m_parent == null && !Kept(go))
					DestroyObject(go);
			SceneManager.Activate(name);
		}

		// ---- frame ----

		internal static void Frame()
		{
			if (s_inFrame)
				throw new InvalidOperationException("EngineLoop.Frame called inside a frame");
			s_inFrame = true;
			try
			{
				// Each frame lasts exactly FixedStep of game time, and no FixedUpdate message is
				// ever sent, unlike Unity's variable frame time and fixed-step loop.
				Time.Advance(EngineLoop.FixedStep);
				MonoBehaviour[] all = Behaviours();
				StartNew(all);
				foreach (MonoBehaviour mb in all)
					if (mb.m_started && mb.m_enableSent && !mb.m_destroyed)
						Message(mb, "Update");
				// What the Updates enabled starts in this frame, before the coroutines and its first LateUpdate.
				StartNew(Behaviours());
				RunCoroutines();
				RunLater();
				RunInvokes();
				foreach (Component c in s_components.ToArray())
					if (c is Animator && ((Animator)c).isActiveAndEnabled)
						((Animator)c).Tick(Time.deltaTime);
				foreach (MonoBehaviour mb in Behaviours())
					if (mb.m_started && mb.m_enableSent && !mb.m_destroyed)
						Message(mb, "LateUpdate");
				// End-of-frame waits resume right after LateUpdate, since nothing is rendered
				// here; in Unity they resume only after the cameras and GUI have rendered.
				s_endPhase = true;
				RunCoroutines();
				s_endPhase = false;
				ProcessDestroys();
				string scene = s_pendingScene;
				s_pendingScene = null;
				if (scene != null)
					DoLoadScene(scene);
				s_objects.RemoveAll(go => go.m_destroyed);
				s_components.RemoveAll(c => c.m_destroyed);
				s_coroutines.RemoveAll(co => co.m_done);
			}
			finally
			{
				s_inFrame = false;
				s_endPhase = false;
			}
		}

		static void StartNew(MonoBehaviour[] all)
		{
			foreach (MonoBehaviour mb in all)
			{
				if (!mb.m_started && mb.m_enableSent && !mb.m_destroyed)
				{
					mb.m_started = true;
					Message(mb, "Start");
				}
			}
		}

		static MonoBehaviour[] Behaviours()
		{
			List<MonoBehaviour> list = new List<MonoBehaviour>();
			foreach (Component c in s_components)
				if (c is MonoBehaviour && !c.m_destroyed)
					list.Add((MonoBehaviour)c);
			return list.ToArray();
		}

		internal static void Reset()
		{
			foreach (GameObject go in LiveObjects())
				if (!go.m_destroyed && (object)go.m_transform.m_parent == null)
					DestroyObject(go);
			s_objects.Clear();
			s_components.Clear();
			s_coroutines.Clear();
			s_invokes.Clear();
			s_destroys.Clear();
			s_reported.Clear();
			lock (s_later)
				s_later.Clear();
			s_pendingScene = null;
			Input.s_position = Vector2.zero;
			Input.s_touches = Input.s_previous = new Vector2[0];
			EngineLoop.Exceptions.Clear();
			Debug.unityLogger.logEnabled = true;
			Time.ResetClock();
			Random.InitState(0);
			SceneManager.ResetActive();
			PlayerPrefs.Forget();
			Resources.Forget();
			Social.ResetState();
			UnityEngine.Purchasing.StandInStore.ResetState();
		}

		// ---- coroutines ----

		internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
		{
			if (routine == null)
				throw new NullReferenceException("routine is null");
			if (!owner.m_gameObject.activeInHierarchy)
			{
				Debug.LogError("Coroutine couldn't be started because the the game object '" + owner.name + "' is inactive!");
				return null;
			}
			Coroutine co = new Coroutine { m_owner = owner, m_root = routine };
			co.m_stack.Push(routine);
			s_coroutines.Add(co);
			Step(co);
			return co;
		}

		static void Step(Coroutine co)
		{
			while (!co.m_done)
			{
				IEnumerator top = co.m_stack.Peek();
				bool more;
				try
				{
					more = top.MoveNext();
				}
				catch (Exception e)
				{
					Report(e);
					Finish(co);
					return;
				}
				if (co.m_done)
					return;
				if (!more)
				{
					co.m_stack.Pop();
					if (co.m_stack.Count == 0)
					{
						Finish(co);
						return;
					}
					continue;
				}
				object y = top.Current;
				co.m_frame = Time.frameCount;
				co.m_waitEnd = s_endPhase;
				co.m_waitFor = null;
				if (y is WaitForSeconds)
				{
					co.m_wait = Coroutine.Wait.Time;
					co.m_until = Time.s_time + ((WaitForSeconds)y).m_Seconds;
				}
				else if (y is WaitForSecondsRealtime)
				{
					co.m_wait = Coroutine.Wait.Realtime;
					co.m_until = Time.s_realtime + ((WaitForSecondsRealtime)y).m_Seconds;
				}
				else if (y is WaitForEndOfFrame)
					co.m_wait = Coroutine.Wait.EndOfFrame;
				else if (y is Coroutine)
				{
					if (((Coroutine)y).m_done)
						continue;
					co.m_wait = Coroutine.Wait.Coroutine;
					co.m_waitFor = y;
				}
				else if (y is CustomYieldInstruction)
				{
					if (!((CustomYieldInstruction)y).keepWaiting)
						continue;
					co.m_wait = Coroutine.Wait.Custom;
					co.m_waitFor = y;
				}
				else if (y is IEnumerator)
				{
					co.m_stack.Push((IEnumerator)y);
					continue;
				}
				else
					co.m_wait = Coroutine.Wait.NextFrame;
				return;
			}
		}

		static void Finish(Coroutine co)
		{
			if (co.m_done)
				return;
			co.m_done = true;
			co.m_stack.Clear();
			foreach (Coroutine w in s_coroutines.ToArray())
				if (!w.m_done && w.m_wait == Coroutine.Wait.Coroutine && w.m_waitFor == co)
					Step(w);
		}

		static void RunCoroutines()
		{
			for (int i = 0; i < s_coroutines.Count; i++)
			{
				Coroutine co = s_coroutines[i];
				if (co.m_done)
					continue;
				if (co.m_owner.m_destroyed)
				{
					Finish(co);
					continue;
				}
				bool later = Time.frameCount > co.m_frame;
				bool ready;
				switch (co.m_wait)
				{
					case Coroutine.Wait.NextFrame: ready = !s_endPhase && later; break;
					case Coroutine.Wait.Time: ready = !s_endPhase && later && Time.s_time + 1e-6 >= co.m_until; break;
					case Coroutine.Wait.Realtime: ready = !s_endPhase && later && Time.s_realtime + 1e-6 >= co.m_until; break;
					case Coroutine.Wait.EndOfFrame: ready = s_endPhase && (later || !co.m_waitEnd); break;
					case Coroutine.Wait.Custom: ready = !s_endPhase && later && !((CustomYieldInstruction)co.m_waitFor).keepWaiting; break;
					default: ready = false; break;
				}
				if (ready)
					Step(co);
			}
		}

		internal static void StopCoroutines(MonoBehaviour owner, Coroutine which, IEnumerator routine)
		{
			foreach (Coroutine co in s_coroutines.ToArray())
				if (!co.m_done && co.m_owner == (object)owner && (which == null || co == which) && (routine == null || co.m_root == routine))
					Finish(co);
		}

		// ---- Invoke ----

		internal static void AddInvoke(MonoBehaviour owner, string method, float time, float repeat)
		{
			s_invokes.Add(new InvokeEntry { owner = owner, method = method, due = Time.s_time + Math.Max(0f, time), repeat = repeat });
		}

		internal static void CancelInvoke(MonoBehaviour owner, string method)
		{
			s_invokes.RemoveAll(e => e.owner == (object)owner && (method == null || e.method == method));
		}

		internal static bool IsInvoking(MonoBehaviour owner, string method)
		{
			return s_invokes.Exists(e => e.owner == (object)owner && e.method == method);
		}

		static void RunInvokes()
		{
			while (true)
			{
				InvokeEntry next = null;
				foreach (InvokeEntry e in s_invokes)
					if (e.due <= Time.s_time + 1e-6 && (next == null || e.due < next.due))
						next = e;
				if (next == null)
					return;
				if (next.repeat >= 0)
					next.due += Math.Max(next.repeat, Time.s_time - next.due + 1e-3);
				else
					s_invokes.Remove(next);
				if (next.owner.m_destroyed)
				{
					s_invokes.Remove(next);
					continue;
				}
				if (FindMethod(next.owner.GetType(), next.method) == null)
					Debug.LogError("Trying to Invoke method: " + next.owner.GetType().Name + "." + next.method + " couldn't be called.");
				else
					CallMethod(next.owner, next.method, null);
			}
		}
	}
}
