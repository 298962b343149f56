// Stand-in for DOTween (DG.Tweening): tweens, their settings and the per-frame runner.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace DG.Tweening.Core
{
	public delegate void DOSetter<in T>(T pNewValue);
}

namespace DG.Tweening
{
	public delegate void TweenCallback();

	/// <summary>
	/// Only these eases exist here; DOTween's Ease also has InQuad, InOutQuad, the elastic and back
	/// eases and others.
	/// </summary>
	public enum Ease { Linear, InSine, OutSine, InOutSine, OutQuad, InCubic, OutCubic, InQuint, OutQuint, InCirc, OutCirc, OutBounce }

	/// <summary>
	/// DOTween's LoopType also has Incremental, which this stub lacks.
	/// </summary>
	public enum LoopType { Restart, Yoyo }

	public abstract class Tween
	{
		internal float duration;
		internal float delay;
		internal int loops = 1;
		internal LoopType loopType;
		internal Ease ease = Ease.OutQuad;
		internal bool unscaled;
		internal bool autoKill = true;
		internal TweenCallback onComplete, onUpdate, onKill;
		internal object target;
		float m_elapsed;
		bool m_started, m_completed, m_killed;

		protected abstract void Begin();
		protected abstract void Apply(float ratio);

		internal bool Active { get { return !m_killed; } }

		bool TargetGone { get { var o = target as UnityEngine.Object; return target != null && o == null; } }

		internal void Step(float dt)
		{
			if (m_killed || m_completed) return;
			if (TargetGone) { DoKill(); return; }
			if (!m_started)
			{
				delay -= dt;
				if (delay > 0f) return;
				dt = -delay;
				m_started = true;
				Begin();
			}
			m_elapsed += dt;
			bool done = loops >= 0 && m_elapsed >= duration * loops;
			Render(done ? duration * loops : m_elapsed);
			if (onUpdate != null) onUpdate();
			if (done) Finish();
		}

		void Render(float time)
		{
			float local = 1f;
			int loop = 0;
			if (duration > 0f)
			{
				loop = (int)(time / duration);
				local = time / duration - loop;
				if (loop > 0 && local == 0f && (loops < 0 || loop >= loops)) { loop--; local = 1f; }
			}
			if (loopType == LoopType.Yoyo && loop % 2 == 1) local = 1f - local;
			Apply(Evaluate(ease, local));
		}

		void Finish()
		{
			m_completed = true;
			if (onComplete != null) onComplete();
			if (autoKill) DoKill();
		}

		internal void DoComplete()
		{
			if (m_killed || m_completed || loops < 0) return;
			if (TargetGone) { DoKill(); return; }
			if (!m_started) { m_started = true; Begin(); }
			m_elapsed = duration * loops;
			Render(m_elapsed);
			if (onUpdate != null) onUpdate();
			Finish();
		}

		internal void DoKill()
		{
			if (m_killed) return;
			m_killed = true;
			DOTween.s_tweens.Remove(this);
			if (onKill != null) onKill();
		}

		static float Evaluate(Ease e, float t)
		{
			const float halfPi = Mathf.PI * 0.5f;
			switch (e)
			{
			case Ease.InSine: return 1f - (float)Math.Cos(t * halfPi);
			case Ease.OutSine: return (float)Math.Sin(t * halfPi);
			case Ease.InOutSine: return 0.5f * (1f - (float)Math.Cos(t * Mathf.PI));
			case Ease.OutQuad: return t * (2f - t);
			case Ease.InCubic: return t * t * t;
			case Ease.OutCubic: { float u = 1f - t; return 1f - u * u * u; }
			case Ease.InQuint: return t * t * t * t * t;
			case Ease.OutQuint: { float u = 1f - t; return 1f - u * u * u * u * u; }
			case Ease.InCirc: return 1f - (float)Math.Sqrt(Math.Max(0f, 1f - t * t));
			case Ease.OutCirc: { float u = t - 1f; return (float)Math.Sqrt(Math.Max(0f, 1f - u * u)); }
			case Ease.OutBounce:
				if (t < 1f / 2.75f) return 7.5625f * t * t;
				if (t < 2f / 2.75f) { t -= 1.5f / 2.75f; return 7.5625f * t * t + 0.75f; }
				if (t < 2.5f / 2.75f) { t -= 2.25f / 2.75f; return 7.5625f * t * t + 0.9375f; }
				t -= 2.625f / 2.75f; return 7.5625f * t * t + 0.984375f;
			default: return t;
			}
		}
	}

	public abstract class Tweener : Tween { }

	sealed class TweenerCore<T> : Tweener
	{
		readonly Func<T> m_getter;
		readonly Action<T> m_setter;
		readonly Func<T, T, float, T> m_lerp;
		readonly T m_end;
		T m_start;

		public TweenerCore(Func<T> getter, Action<T> setter, Func<T, T, float, T> lerp, T end)
		{
			m_getter = getter; m_setter = setter; m_lerp = lerp; m_end = end;
		}

		protected override void Begin() { m_start = m_getter(); }
		protected override void Apply(float ratio) { m_setter(m_lerp(m_start, m_end, ratio)); }
	}

	public static class DOTween
	{
		internal static readonly List<Tween> s_tweens = new List<Tween>();
		static DOTweenComponent s_component;

		public static Tweener To(Core.DOSetter<float> setter, float startValue, float endValue, float duration)
		{
			return Create(() => startValue, v => setter(v), (a, b, t) => a + (b - a) * t, endValue, duration, null);
		}

		internal static Tweener Create<T>(Func<T> getter, Action<T> setter, Func<T, T, float, T> lerp, T end, float duration, object target)
		{
			var tween = new TweenerCore<T>(getter, setter, lerp, end) { duration = duration, target = target };
			s_tweens.Add(tween);
			if (s_component == null)
			{
				var go = new GameObject("[DOTween]");
				s_component = go.AddComponent<DOTweenComponent>();
				UnityEngine.Object.DontDestroyOnLoad(go);
			}
			return tween;
		}

		internal static void Update()
		{
			foreach (var tween in s_tweens.ToArray())
			{
				if (!tween.Active) continue;
				try
				{
					tween.Step(tween.unscaled ? Time.unscaledDeltaTime : Time.deltaTime);
				}
				catch (Exception e)
				{
					EngineLoop.Exceptions.Add(e);
					Debug.LogError(e);
					tween.DoKill();
				}
			}
		}
	}

	public class DOTweenComponent : MonoBehaviour
	{
		void Update() { DOTween.Update(); }
	}

	public static class TweenExtensions
	{
		public static void Complete(this Tween t) { if (t != null) t.DoComplete(); }

		public static void Kill(this Tween t, bool complete = false)
		{
			if (t == null) return;
			if (complete) t.DoComplete();
			t.DoKill();
		}
	}

	public static class TweenSettingsExtensions
	{
		public static T OnComplete<T>(this T t, TweenCallback action) where T : Tween { t.onComplete = action; return t; }
		public static T OnKill<T>(this T t, TweenCallback action) where T : Tween { t.onKill = action; return t; }
		public static T OnUpdate<T>(this T t, TweenCallback action) where T : Tween { t.onUpdate = action; return t; }
		public static T SetAutoKill<T>(this T t) where T : Tween { t.autoKill = true; return t; }
		public static T SetDelay<T>(this T t, float delay) where T : Tween { t.delay = delay; return t; }
		public static T SetEase<T>(this T t, Ease ease) where T : Tween { t.ease = ease; return t; }
		public static T SetLoops<T>(this T t, int loops) where T : Tween { t.loops = loops; return t; }
		public static T SetLoops<T>(this T t, int loops, LoopType loopType) where T : Tween { t.loops = loops; t.loopType = loopType; return t; }
		public static T SetUpdate<T>(this T t, bool isIndependentUpdate) where T : Tween { t.unscaled = isIndependentUpdate; return t; }
	}
}
