// Stands in for UnityEngine.UI: graphics (Text, Image, RawImage), selectables (Button, Toggle, Slider, InputField), ScrollRect, layout.
using System;
using System.Collections.Generic;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
	public class Graphic : UIBehaviour
	{
		[SerializeField] internal Color m_Color = Color.white;
		[SerializeField] internal bool m_RaycastTarget = true;

		public virtual Color color { get { return m_Color; } set { m_Color = value; } }
		public bool raycastTarget { get { return m_RaycastTarget; } set { m_RaycastTarget = value; } }
	}

	public class MaskableGraphic : Graphic
	{
	}

	public class Text : MaskableGraphic
	{
		[SerializeField] internal string m_Text = "";

		public virtual string text { get { return m_Text; } set { m_Text = value ?? ""; } }
	}

	public class Image : MaskableGraphic
	{
		[SerializeField] internal Sprite m_Sprite;
		[SerializeField] internal float m_FillAmount = 1f;

		public Sprite sprite { get { return m_Sprite; } set { m_Sprite = value; } }
		public float fillAmount { get { return m_FillAmount; } set { m_FillAmount = Mathf.Clamp01(value); } }
	}

	public class RawImage : MaskableGraphic
	{
		[SerializeField] internal Texture m_Texture;

		public Texture texture { get { return m_Texture; } set { m_Texture = value; } }
	}

	public class Selectable : UIBehaviour
	{
		[SerializeField] internal bool m_Interactable = true;

		public bool interactable { get { return m_Interactable; } set { m_Interactable = value; } }

		// As in Unity, a CanvasGroup above that is not interactable holds the presses too.
		internal bool Usable
		{
			get
			{
				for (Transform t = transform; isActiveAndEnabled && m_Interactable && t != null; t = t.parent)
				{
					CanvasGroup g = t.GetComponent<CanvasGroup>();
					if (g != null && g.enabled && !g.interactable)
						return false;
				}
				return isActiveAndEnabled && m_Interactable;
			}
		}
	}

	public class Button : Selectable, IPointerClickHandler
	{
		[Serializable]
		public class ButtonClickedEvent : UnityEvent { }

		[SerializeField] internal ButtonClickedEvent m_OnClick = new ButtonClickedEvent();

		public ButtonClickedEvent onClick { get { return m_OnClick; } set { m_OnClick = value; } }

		/// <summary>
		/// The eventData is ignored, so any pointer button clicks here and in Toggle, whereas
		/// Unity's Button and Toggle act on the left button only.
		/// </summary>
		public virtual void OnPointerClick(PointerEventData eventData)
		{
			if (Usable)
				m_OnClick.Invoke();
		}
	}

	public class Toggle : Selectable, IPointerClickHandler
	{
		[Serializable]
		public class ToggleEvent : UnityEvent<bool> { }

		[SerializeField] internal bool m_IsOn;
		[SerializeField] internal ToggleGroup m_Group = null;
		[SerializeField] internal ToggleEvent m_OnValueChanged = new ToggleEvent();

		public ToggleEvent onValueChanged { get { return m_OnValueChanged; } set { m_OnValueChanged = value; } }

		public bool isOn
		{
			get { return m_IsOn; }
			set
			{
				if (m_IsOn == value)
					return;
				// The group rules apply to an active toggle only, as in Unity.
				if (!value && Object.Alive(m_Group) && isActiveAndEnabled && !m_Group.m_AllowSwitchOff && m_Group.OnlyOn(this))
					return;
				m_IsOn = value;
				if (value && Object.Alive(m_Group) && isActiveAndEnabled)
					m_Group.TurnOffOthers(this);
				m_OnValueChanged.Invoke(value);
			}
		}

		public virtual void OnPointerClick(PointerEventData eventData)
		{
			if (Usable)
				isOn = !isOn;
		}
	}

	public class ToggleGroup : UIBehaviour
	{
		[SerializeField] internal bool m_AllowSwitchOff = false;

		List<Toggle> Members()
		{
			List<Toggle> list = new List<Toggle>();
			foreach (Component c in Engine.s_components.ToArray())
				if (c is Toggle && !c.m_destroyed && ((Toggle)c).m_Group == (object)this && c.m_gameObject.activeInHierarchy)
					list.Add((Toggle)c);
			return list;
		}

		public IEnumerable<Toggle> ActiveToggles() { return Members().FindAll(t => t.m_IsOn); }

		internal bool OnlyOn(Toggle t)
		{
			foreach (Toggle o in Members())
				if (o != t && o.m_IsOn)
					return false;
			return true;
		}

		internal void TurnOffOthers(Toggle on)
		{
			foreach (Toggle o in Members())
			{
				if (o != on && o.m_IsOn)
				{
					o.m_IsOn = false;
					o.m_OnValueChanged.Invoke(false);
				}
			}
		}
	}

	public class Slider : Selectable
	{
		[Serializable]
		public class SliderEvent : UnityEvent<float> { }

		[SerializeField] internal float m_MinValue = 0f;
		[SerializeField] internal float m_MaxValue = 1f;
		[SerializeField] internal float m_Value;
		[SerializeField] internal SliderEvent m_OnValueChanged = new SliderEvent();

		public SliderEvent onValueChanged { get { return m_OnValueChanged; } set { m_OnValueChanged = value; } }

		public float value
		{
			get { return m_Value; }
			set
			{
				float v = Mathf.Clamp(value, m_MinValue, m_MaxValue);
				if (v == m_Value)
					return;
				m_Value = v;
				m_OnValueChanged.Invoke(v);
			}
		}
	}

	public class InputField : Selectable
	{
		[SerializeField] internal string m_Text = "";

		public string text { get { return m_Text; } set { m_Text = value ?? ""; } }
	}

	public class ScrollRect : UIBehaviour
	{
		[SerializeField] internal RectTransform m_Content;

		public RectTransform content { get { return m_Content; } set { m_Content = value; } }
		/// <summary>
		/// A plain stored value in this stub: setting it, or verticalNormalizedPosition, does not
		/// move the content as Unity's ScrollRect does.
		/// </summary>
		public Vector2 normalizedPosition { get; set; }
		public Vector2 velocity { get; set; }

		public float verticalNormalizedPosition
		{
			get { return normalizedPosition.y; }
			set { normalizedPosition = new Vector2(normalizedPosition.x, Mathf.Clamp01(value)); }
		}
	}

	public class LayoutElement : UIBehaviour
	{
		[SerializeField] internal float m_PreferredHeight = -1f;

		public float preferredHeight { get { return m_PreferredHeight; } set { m_PreferredHeight = value; } }
	}

	public class GridLayoutGroup : UIBehaviour
	{
	}

	public class GraphicRaycaster : UIBehaviour
	{
	}
}
