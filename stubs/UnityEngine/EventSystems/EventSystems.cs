// Stands in for UnityEngine.EventSystems: the pointer/drag handler interfaces, event data and the EventSystem.
using System;

namespace UnityEngine.EventSystems
{
	public class UIBehaviour : MonoBehaviour
	{
	}

	// With the input module's part: a tap (EngineLoop.Tap) is a press and release at the pointer. The click goes to the
	// topmost raycast target there (a Graphic under a GraphicRaycaster, the last drawn, that the raycast filters and
	// canvas groups above it let through), to the nearest object up from it that has a click handler. The pointer
	// enters and exits the objects under it as it moves; fingers (EngineLoop.Touch) pressed on an object that has a
	// drag handler drag it while they move, and on release drop on the object under them and end the drag.
	public class EventSystem : UIBehaviour
	{
		public static EventSystem current { get { return (EventSystem)Object.FindObjectOfType(typeof(EventSystem)); } }

		Vector2 m_pointer;
		GameObject m_hover, m_drag;
		bool m_dragging;

		void Update()
		{
			Vector2 point = Input.mousePosition;
			if (point != m_pointer)
			{
				m_pointer = point;
				GameObject hover = Find<IPointerEnterHandler>(Hit(point));
				if (hover != m_hover)
				{
					Send<IPointerExitHandler>(m_hover, h => h.OnPointerExit(new PointerEventData(this) { position = point }));
					Send<IPointerEnterHandler>(m_hover = hover, h => h.OnPointerEnter(new PointerEventData(this) { position = point }));
				}
			}
			if (Input.s_touchFrame == Time.frameCount)
				Touch(point);
			if (!Input.GetMouseButtonDown(0))
				return;
			GameObject hit = Hit(point);
			for (Transform t = (object)hit != null ? hit.transform : null; (object)t != null; t = t.parent)
			{
				bool handled = false;
				foreach (IPointerClickHandler h in t.gameObject.GetComponents<IPointerClickHandler>())
					if (((Behaviour)h).isActiveAndEnabled)
					{
						h.OnPointerClick(new PointerEventData(this) { position = point });
						handled = true;
					}
				if (handled)
					return;
			}
		}

		void Touch(Vector2 point)
		{
			if (Input.s_previous.Length == 0)
				m_drag = Find<IDragHandler>(Hit(point));
			else if (Input.touchCount > 0)
			{
				PointerEventData data = new PointerEventData(this) { position = point, delta = Input.GetTouch(0).deltaPosition, dragging = true };
				if (!m_dragging)
					Send<IBeginDragHandler>(m_drag, h => h.OnBeginDrag(data));
				m_dragging = true;
				Send<IDragHandler>(m_drag, h => h.OnDrag(data));
			}
			else if (m_dragging)
			{
				PointerEventData data = new PointerEventData(this) { position = point, dragging = true };
				Send<IDropHandler>(Find<IDropHandler>(Hit(point)), h => h.OnDrop(data));
				Send<IEndDragHandler>(m_drag, h => h.OnEndDrag(data));
				m_dragging = false;
			}
		}

		static GameObject Hit(Vector2 point)
		{
			GameObject hit = null;
			foreach (Object o in Engine.FindLive(typeof(UI.GraphicRaycaster)))
				hit = Raycast(((Component)o).transform, point) ?? hit;
			return hit;
		}

		// The nearest object up from this one that has an active handler of this kind.
		static GameObject Find<T>(GameObject hit)
		{
			for (Transform t = (object)hit != null ? hit.transform : null; (object)t != null; t = t.parent)
				foreach (T h in t.gameObject.GetComponents<T>())
					if (((Behaviour)(object)h).isActiveAndEnabled)
						return t.gameObject;
			return null;
		}

		static void Send<T>(GameObject target, Action<T> call)
		{
			if ((object)target != null)
				foreach (T h in target.GetComponents<T>())
					if (((Behaviour)(object)h).isActiveAndEnabled)
						call(h);
		}

		static GameObject Raycast(Transform t, Vector2 point)
		{
			if (!t.gameObject.activeInHierarchy)
				return null;
			UI.Graphic g = t.GetComponent<UI.Graphic>();
			GameObject hit = null;
			if (g != null && g.isActiveAndEnabled && g.raycastTarget && RectTransformUtility.RectangleContainsScreenPoint((RectTransform)t, point) && LetThrough(t, point))
				hit = t.gameObject;
			foreach (Transform child in t)
				hit = Raycast(child, point) ?? hit;
			return hit;
		}

		static bool LetThrough(Transform t, Vector2 point)
		{
			for (; (object)t != null; t = t.parent)
				foreach (Component c in t.GetComponents<Component>())
				{
					if (c is CanvasGroup && ((CanvasGroup)c).enabled && !((CanvasGroup)c).blocksRaycasts)
						return false;
					if (c is ICanvasRaycastFilter && (!(c is Behaviour) || ((Behaviour)c).enabled) && !((ICanvasRaycastFilter)c).IsRaycastLocationValid(point, null))
						return false;
				}
			return true;
		}
	}

	public class BaseEventData
	{
		public BaseEventData(EventSystem eventSystem) { }
	}

	public class PointerEventData : BaseEventData
	{
		public PointerEventData(EventSystem eventSystem) : base(eventSystem) { }

		public Vector2 position { get; set; }
		public Vector2 delta { get; set; }
		public bool dragging { get; set; }
	}

	public interface IEventSystemHandler { }
	public interface IPointerClickHandler : IEventSystemHandler { void OnPointerClick(PointerEventData eventData); }
	public interface IPointerDownHandler : IEventSystemHandler { void OnPointerDown(PointerEventData eventData); }
	public interface IPointerUpHandler : IEventSystemHandler { void OnPointerUp(PointerEventData eventData); }
	public interface IPointerEnterHandler : IEventSystemHandler { void OnPointerEnter(PointerEventData eventData); }
	public interface IPointerExitHandler : IEventSystemHandler { void OnPointerExit(PointerEventData eventData); }
	public interface IBeginDragHandler : IEventSystemHandler { void OnBeginDrag(PointerEventData eventData); }
	public interface IDragHandler : IEventSystemHandler { void OnDrag(PointerEventData eventData); }
	public interface IEndDragHandler : IEventSystemHandler { void OnEndDrag(PointerEventData eventData); }
	public interface IDropHandler : IEventSystemHandler { void OnDrop(PointerEventData eventData); }
}
