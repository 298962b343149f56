// Stands in for UnityEngine's rendering side: Camera, Canvas, CanvasGroup, the Renderer family, Gizmos (no drawing), RectTransformUtility.
using System;

namespace UnityEngine
{
	/// <summary>
	/// Unity also has a WorldSpace mode; this stub offers only the two screen-space ones.
	/// </summary>
	public enum RenderMode { ScreenSpaceOverlay, ScreenSpaceCamera }

	// A fixed 1280x720 screen; the projection is a plain pinhole of the camera's transform (60 degree vertical field), or,
	// for an orthographic camera, a box half its size high, in which depth moves a point along the view only.
	public class Camera : Behaviour
	{
		const float Width = 1280f, Height = 720f;
		[SerializeField] internal float m_FieldOfView = 60f;
		[SerializeField] internal bool m_Orthographic;
		[SerializeField] internal float m_OrthographicSize = 5f;
		[SerializeField] internal RenderTexture m_TargetTexture;

		public RenderTexture targetTexture { get { return m_TargetTexture; } set { m_TargetTexture = value; } }

		public static Camera main
		{
			get
			{
				foreach (Object o in Engine.FindLive(typeof(Camera)))
					if (((Camera)o).m_gameObject.CompareTag("MainCamera") && ((Camera)o).enabled)
						return (Camera)o;
				return null;
			}
		}

		float Focal { get { return 0.5f / (float)Math.Tan(m_FieldOfView * 0.5f * Mathf.Deg2Rad); } }

		public Vector3 WorldToViewportPoint(Vector3 position)
		{
			Vector3 p = transform.InverseTransformPoint(position);
			if (m_Orthographic)
				return new Vector3(0.5f + p.x * 0.5f * (Height / Width) / m_OrthographicSize, 0.5f + p.y * 0.5f / m_OrthographicSize, p.z);
			if (Math.Abs(p.z) < 1e-6f)
				return new Vector3(0.5f, 0.5f, p.z);
			float f = Focal;
			return new Vector3(0.5f + p.x * f * (Height / Width) / p.z, 0.5f + p.y * f / p.z, p.z);
		}

		public Vector3 ViewportToWorldPoint(Vector3 v)
		{
			if (m_Orthographic)
				return transform.TransformPoint(new Vector3((v.x - 0.5f) * 2f * m_OrthographicSize * (Width / Height), (v.y - 0.5f) * 2f * m_OrthographicSize, v.z));
			float f = Focal;
			Vector3 local = new Vector3((v.x - 0.5f) * v.z / (f * (Height / Width)), (v.y - 0.5f) * v.z / f, v.z);
			return transform.TransformPoint(local);
		}

		public Vector3 WorldToScreenPoint(Vector3 position)
		{
			Vector3 v = WorldToViewportPoint(position);
			return new Vector3(v.x * Width, v.y * Height, v.z);
		}

		public Vector3 ScreenToWorldPoint(Vector3 position) { return ViewportToWorldPoint(new Vector3(position.x / Width, position.y / Height, position.z)); }

		public Ray ViewportPointToRay(Vector3 pos)
		{
			Vector3 far = ViewportToWorldPoint(new Vector3(pos.x, pos.y, 1f));
			return new Ray(transform.position, far - transform.position);
		}
	}

	public class Canvas : Behaviour
	{
		[SerializeField] internal RenderMode m_RenderMode;
		[SerializeField] internal Camera m_Camera;

		public RenderMode renderMode { get { return m_RenderMode; } set { m_RenderMode = value; } }
		public Camera worldCamera { get { return m_Camera; } set { m_Camera = value; } }
	}

	public class CanvasGroup : Behaviour
	{
		[SerializeField] internal float m_Alpha = 1f;
		[SerializeField] internal bool m_Interactable = true;
		[SerializeField] internal bool m_BlocksRaycasts = true;

		public float alpha { get { return m_Alpha; } set { m_Alpha = Mathf.Clamp01(value); } }
		public bool interactable { get { return m_Interactable; } set { m_Interactable = value; } }
		public bool blocksRaycasts { get { return m_BlocksRaycasts; } set { m_BlocksRaycasts = value; } }
	}

	public interface ICanvasRaycastFilter
	{
		bool IsRaycastLocationValid(Vector2 sp, Camera eventCamera);
	}

	public static class RectTransformUtility
	{
		public static bool RectangleContainsScreenPoint(RectTransform rect, Vector2 screenPoint) { return RectangleContainsScreenPoint(rect, screenPoint, null); }

		public static bool RectangleContainsScreenPoint(RectTransform rect, Vector2 screenPoint, Camera cam)
		{
			Vector2 local;
			return ScreenPointToLocalPointInRectangle(rect, screenPoint, cam, out local) && rect.rect.Contains(local);
		}

		public static bool ScreenPointToLocalPointInRectangle(RectTransform rect, Vector2 screenPoint, Camera cam, out Vector2 localPoint)
		{
			// The camera argument is ignored: the screen point is taken as a world point at the
			// rect's depth, and the call always answers true, so RectangleContainsScreenPoint
			// rests on the rect's own bounds alone. Unity, given a camera, casts a ray through the
			// point onto the rect's plane instead.
			localPoint = rect.InverseTransformPoint(new Vector3(screenPoint.x, screenPoint.y, rect.position.z));
			return true;
		}
	}

	public class Renderer : Component
	{
		[SerializeField] internal Material[] m_Materials;
		[SerializeField] internal bool m_Enabled = true;

		public bool enabled { get { return m_Enabled; } set { m_Enabled = value; } }
		[SerializeField] internal Bounds m_LocalBounds;
		/// <summary>
		/// Only the transform's position moves the stored local bounds here, whereas Unity's world
		/// bounds also follow rotation and scale.
		/// </summary>
		public Bounds bounds { get { return new Bounds(transform.position + m_LocalBounds.center, m_LocalBounds.size); } }

		public Material material
		{
			get { return materials[0]; }
			set { m_Materials = new[] { value }; }
		}

		// Unity hands out the renderer's own copies of its materials on first access.
		public Material[] materials
		{
			get
			{
				if (m_Materials == null || m_Materials.Length == 0)
					m_Materials = new[] { new Material() };
				for (int i = 0; i < m_Materials.Length; i++)
					if (!Object.Alive(m_Materials[i]))
						m_Materials[i] = new Material();
				return m_Materials;
			}
			set { m_Materials = value; }
		}
	}

	public class SkinnedMeshRenderer : Renderer
	{
	}

	public class SpriteRenderer : Renderer
	{
	}

	public class TrailRenderer : Renderer
	{
	}

	public static class Gizmos
	{
		public static Color color { get; set; }

		public static void DrawLine(Vector3 from, Vector3 to) { }
		public static void DrawRay(Vector3 from, Vector3 direction) { }
		public static void DrawSphere(Vector3 center, float radius) { }
		public static void DrawWireSphere(Vector3 center, float radius) { }
		public static void DrawWireCube(Vector3 center, Vector3 size) { }
	}
}

namespace UnityEngine.Rendering
{
	public enum ShadowCastingMode { Off, On }
}
