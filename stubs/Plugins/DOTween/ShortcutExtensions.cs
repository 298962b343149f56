// Stand-in for DOTween's shortcut extensions (DG.Tweening.ShortcutExtensions, ShortcutExtensions46).
using UnityEngine;
using UnityEngine.UI;

namespace DG.Tweening
{
	public static class ShortcutExtensions
	{
		public static Tweener DOMove(this Transform target, Vector3 endValue, float duration)
		{
			return DOTween.Create(() => target.position, v => target.position = v, Lerp, endValue, duration, target);
		}

		public static Tweener DOMoveX(this Transform target, float endValue, float duration)
		{
			return DOTween.Create(() => target.position.x, x => { var p = target.position; p.x = x; target.position = p; },
				(a, b, t) => a + (b - a) * t, endValue, duration, target);
		}

		public static Tweener DORotate(this Transform target, Vector3 endValue, float duration)
		{
			return DOTween.Create(() => target.rotation, q => target.rotation = q, Quaternion.Slerp, Quaternion.Euler(endValue.x, endValue.y, endValue.z), duration, target);
		}

		public static Tweener DOScale(this Transform target, Vector3 endValue, float duration)
		{
			return DOTween.Create(() => target.localScale, v => target.localScale = v, Lerp, endValue, duration, target);
		}

		public static Tweener DOScale(this Transform target, float endValue, float duration)
		{
			return target.DOScale(new Vector3(endValue, endValue, endValue), duration);
		}

		internal static Vector3 Lerp(Vector3 a, Vector3 b, float t)
		{
			return new Vector3(a.x + (b.x - a.x) * t, a.y + (b.y - a.y) * t, a.z + (b.z - a.z) * t);
		}

		internal static Vector2 Lerp(Vector2 a, Vector2 b, float t)
		{
			return new Vector2(a.x + (b.x - a.x) * t, a.y + (b.y - a.y) * t);
		}
	}

	public static class ShortcutExtensions46
	{
		public static Tweener DOAnchorPos(this RectTransform target, Vector2 endValue, float duration)
		{
			return DOTween.Create(() => target.anchoredPosition, v => target.anchoredPosition = v, ShortcutExtensions.Lerp, endValue, duration, target);
		}

		public static Tweener DOSizeDelta(this RectTransform target, Vector2 endValue, float duration)
		{
			return DOTween.Create(() => target.sizeDelta, v => target.sizeDelta = v, ShortcutExtensions.Lerp, endValue, duration, target);
		}

		public static Tweener DOColor(this Image target, Color endValue, float duration)
		{
			return DOTween.Create(() => target.color, c => target.color = c,
				(a, b, t) => new Color(a.r + (b.r - a.r) * t, a.g + (b.g - a.g) * t, a.b + (b.b - a.b) * t, a.a + (b.a - a.a) * t),
				endValue, duration, target);
		}

		public static Tweener DOValue(this Slider target, float endValue, float duration)
		{
			return DOTween.Create(() => target.value, v => target.value = v, (a, b, t) => a + (b - a) * t, endValue, duration, target);
		}
	}
}
