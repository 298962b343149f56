// Stand-in for LeanTween's LTSpline: a Catmull-Rom path through pts[1..n-2] (pts[0], pts[n-1] are control points), walked at even speed.
using System;
using UnityEngine;

public class LTSpline
{
	const int k_samplesPerSegment = 20;

	readonly Vector3[] m_pts;
	readonly float[] m_lengths;

	public LTSpline(Vector3[] pts)
	{
		m_pts = pts;
		int samples = Segments * k_samplesPerSegment;
		m_lengths = new float[samples + 1];
		Vector3 previous = Evaluate(0f);
		for (int i = 1; i <= samples; i++)
		{
			Vector3 p = Evaluate((float)i / samples);
			m_lengths[i] = m_lengths[i - 1] + Vector3.Distance(previous, p);
			previous = p;
		}
	}

	int Segments { get { return Mathf.Max(1, m_pts.Length - 3); } }

	Vector3 Evaluate(float u)
	{
		int last = m_pts.Length - 1;
		// Fewer than four points give one fixed point in this stub, where LeanTween logs an error
		// for a spline of under four points.
		if (last < 3) return m_pts[Math.Min(1, last)];
		float s = Mathf.Clamp01(u) * Segments;
		int i = Math.Min((int)s, Segments - 1);
		float t = s - i;
		Vector3 p0 = m_pts[i], p1 = m_pts[i + 1], p2 = m_pts[i + 2], p3 = m_pts[i + 3];
		float t2 = t * t, t3 = t2 * t;
		return 0.5f * (2f * p1 + (p2 - p0) * t + (2f * p0 - 5f * p1 + 4f * p2 - p3) * t2 + (3f * p1 - p0 - 3f * p2 + p3) * t3);
	}

	public Vector3 point(float ratio)
	{
		int samples = m_lengths.Length - 1;
		float target = Mathf.Clamp01(ratio) * m_lengths[samples];
		int i = 1;
		while (i < samples && m_lengths[i] < target) i++;
		float span = m_lengths[i] - m_lengths[i - 1];
		float f = span > 0f ? (target - m_lengths[i - 1]) / span : 1f;
		return Evaluate((i - 1 + f) / samples);
	}

	public void place(Transform transform, float ratio)
	{
		Vector3 p = point(ratio);
		transform.position = p;
		Vector3 ahead = point(ratio + 0.001f);
		if (Vector3.Distance(p, ahead) > 1e-5f) transform.LookAt(ahead);
	}

	public void gizmoDraw(float t = -1f)
	{
		Vector3 previous = point(0f);
		for (int i = 1; i <= 50; i++)
		{
			Vector3 p = point(i / 50f);
			Gizmos.DrawLine(previous, p);
			previous = p;
		}
	}
}
