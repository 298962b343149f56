// Stands in for UnityEngine's physics: Physics (gravity, raycast against sphere colliders), Rigidbody, Collider, SphereCollider.
using System;

namespace UnityEngine
{
	public static class Physics
	{
		/// <summary>
		/// Fixed and read-only here, unlike Unity, where gravity has this default but can be set.
		/// </summary>
		public static Vector3 gravity { get { return new Vector3(0, -9.81f, 0); } }

		public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance)
		{
			hitInfo = new RaycastHit();
			float best = maxDistance;
			bool hit = false;
			foreach (Object o in Engine.FindLive(typeof(SphereCollider)))
			{
				SphereCollider s = (SphereCollider)o;
				Vector3 c = s.transform.position, oc = ray.origin - c;
				float b = Vector3.Dot(oc, ray.direction), q = oc.sqrMagnitude - s.radius * s.radius, disc = b * b - q;
				if (!s.enabled || disc < 0)
					continue;
				float t = -b - Mathf.Sqrt(disc);
				if (t < 0)
					t = -b + Mathf.Sqrt(disc);
				if (t >= 0 && t <= best)
				{
					best = t;
					hit = true;
					hitInfo.m_transform = s.transform;
					hitInfo.m_point = ray.GetPoint(t);
				}
			}
			return hit;
		}
	}

	// No simulation: the game moves its bodies itself; the stand-in only keeps the values set.
	public class Rigidbody : Component
	{
		public Vector3 velocity { get; set; }
		public Vector3 angularVelocity { get; set; }
		[SerializeField] internal bool m_UseGravity = true;
		[SerializeField] internal bool m_DetectCollisions = true;

		public bool useGravity { get { return m_UseGravity; } set { m_UseGravity = value; } }
		public bool detectCollisions { get { return m_DetectCollisions; } set { m_DetectCollisions = value; } }
	}

	public class Collider : Component
	{
		[SerializeField] internal bool m_Enabled = true;

		public bool enabled { get { return m_Enabled; } set { m_Enabled = value; } }
		public virtual Bounds bounds { get { return new Bounds(transform.position, Vector3.zero); } }
	}

	public class SphereCollider : Collider
	{
		[SerializeField] internal float m_Radius = 0.5f;

		public float radius { get { return m_Radius; } set { m_Radius = value; } }
		public override Bounds bounds { get { float r = m_Radius * 2f; return new Bounds(transform.position, new Vector3(r, r, r)); } }
	}
}
