using UnityEngine;
using System.Linq;
using System.Collections.Generic;


public class PlayerTackleSys {

    public PlayerTackleSys ()
    {

    }
	    
	public static Vector3 ProjectPointOnLine(Vector3 linePoint, Vector3 lineVec, Vector3 point)
	{
		// get vector from point on line to point in space
		Vector3 linePointToPoint = point - linePoint;
		
		// lineVec must be unit length, otherwise t is scaled by its squared length and the
		// projected point lands off the line.
		float t = Vector3.Dot(linePointToPoint, lineVec);
		
		return linePoint + lineVec * t;
	}
	
	/// <summary>
	/// Returns 0 when the point lies within the segment, 2 when it lies beyond linePoint2, and 1
	/// when it lies behind or level with linePoint1.
	/// </summary>
	public static int PointOnWhichSideOfLineSegment(Vector3 linePoint1, Vector3 linePoint2, Vector3 point)
	{
		// get vector from point on line to point in space
		Vector3 lineVec = linePoint2 - linePoint1;
		Vector3 pointVec = point - linePoint1;
		
		float dot = Vector3.Dot(pointVec, lineVec);
		
		// point is on side of linePoint2, compared to linePoint1
		if (dot > 0)
		{
			// point is on the line segment
			if (pointVec.magnitude <= lineVec.magnitude)
			{
				// Only the distance is compared, so a point off the line still counts as inside
				// when it is ahead of linePoint1 and no further away than linePoint2.
				return 0;
			}
			
			// point is not on the line segment and it is on the side of linePoint2
			else
			{
				return 2;
			}
		}
		// Point is not on side of linePoint2, compared to linePoint1.
		// Point is not on the line segment and it is on the side of linePoint1.
		else
		{
			// A dot product of exactly zero falls here, so a point level with linePoint1 is
			// reported as side 1.
			return 1;
		}
	}

	public static Vector3 ProjectPointOnLineSegment(Vector3 linePoint1, Vector3 linePoint2, Vector3 point)
	{
		Vector3 lineVec = linePoint2 - linePoint1;
		// The direction is normalized because ProjectPointOnLine expects unit length.
		Vector3 pondLine = ProjectPointOnLine(linePoint1, lineVec.normalized, point);
		
		int side = PointOnWhichSideOfLineSegment(linePoint1, linePoint2, pondLine);
		
		//The projected point is on the line segment
		if (side == 0)
		{
			return pondLine;
		}
		
		if (side == 1)
		{
			// A projection that falls behind the segment is clamped to the nearer end point.
			return linePoint1;
		}
		
		if (side == 2)
		{
			return linePoint2;
		}
		
		//output is invalid
		return Vector3.zero;	
	}
		
	
	// Give a start and end cordinate and a pnt
	// this function will return a point that is nearest to the pnt and is on the line
	public static Vector3 NearestPointOnFiniteLine(Vector3 start, Vector3 end, Vector3 pnt) {

		// When start equals end, Normalize leaves a zero vector, so d is zero and start is
		// returned.
		Vector3 line = (end - start);
		float len = line.magnitude;
		line.Normalize();
		
		Vector3 v = pnt - start;
		float d = Vector3.Dot(v, line);
		// Clamping to the segment length keeps the result between start and end. For example, a 10
		// long segment with d = 14 gives end.
		d = Mathf.Clamp(d, 0f, len);
		return start + line * d;
	}
	
	/// <summary>
	/// Ray and triangle test using barycentric u and v. hit is written before the distance along
	/// the ray is checked, so it can change even when the result is false.
	/// </summary>
	public static bool Intersect(Vector3 p1, Vector3 p2, Vector3 p3, Ray ray, ref Vector3 hit)
	{
		Vector3 e1 = p2 - p1;
		Vector3 e2 = p3 - p1;
		
		Vector3 p = Vector3.Cross(ray.direction, e2);
		float det = Vector3.Dot(e1, p);
		
		// the ray is parallel to the triangle
		if (det > -Mathf.Epsilon && det < Mathf.Epsilon)
		{
			return false;
		}
		float invDet = 1f / det;
		
		// Calculate u parameter, test bound
		Vector3 T = ray.origin - p1;
		float u = Vector3.Dot(T, p) * invDet;
		
		// Intersection outside of triangle?
		if (u < 0f || u > 1f)
		{
			return false;
		}
		
		// Prepare to test v parameter
		Vector3 Q = Vector3.Cross(T, e1);
		
		// Calculate V parameter, test bound
		float v = Vector3.Dot(ray.direction, Q) * invDet;
		// Intersection outside of triangle?
		if (v < 0f || u + v  > 1f)
		{
			return false;
		}
		
		hit = p1 + u * e1 + v * e2;
		
		// get intersection parameter
		float t = Vector3.Dot(e2, Q) * invDet;
		// Only hits strictly in front of the ray origin count. A triangle behind the ray fails
		// here even though hit is already set.
		if (t > Mathf.Epsilon)
		{
			return true;
		}
		return false;
	}
	


	/// <summary>
	/// True only when the player this entity marks currently owns the ball. Entity.Ball must not be
	/// null.
	/// </summary>
	public static bool TacklePlayer(PlayerEntity entity)
	{

		if (entity.MarkPlayer != null && entity.Ball.Owner != null)
		if (entity.Ball.Owner == entity.MarkPlayer)
		{
			return true;
		}

		return false;
	}

	
	// use quadtree to track the player entity
	public static bool TrackPlayer(PlayerEntity entity, Bounds bounds)
	{
		//first check if the quadtree contains the enty and then check if it still is valide
		if (!SpacialQuadTree.DefenseBoundsList.ContainsKey(entity))
		{
			return false;
		}
		SpacialDefenseQuad quad = SpacialQuadTree.DefenseBoundsList[entity];

		if (entity.MarkPlayer != null)
		{
			// The mark is dropped once the marked player leaves either this entity's defence quad
			// or the given bounds.
			if (!quad.m_bounds.Contains(entity.MarkPlayer.transform.position) || !bounds.Contains(entity.MarkPlayer.transform.position))
			{
				entity.MarkPlayer = null;
			}
		}

		if (entity.MarkPlayer == null)
		{
			List<PlayerEntity> opp = Simulation.Instance.GetOpponentTeam(entity).Players;
			foreach (PlayerEntity p in opp)
			{
				if (p.IsGKP)
					continue;

				// Skips opponents already marked by a team-mate, so two defenders are never given
				// the same fresh mark.
				bool assigned = entity.Team.Players.Any(e => e.MarkPlayer == p);
				if (!assigned)
				if (quad.m_bounds.Contains(p.transform.position) && bounds.Contains(p.transform.position) )
				{
					// The first free opponent inside both areas is taken, in team list order, not
					// the nearest one.
					entity.MarkPlayer = p;
					return true;
				}
			}

			// No opponent inside both areas, so the entity stays unmarked.
			return false;
		}	

		return true;
	}

	/// <summary>
	/// Plane.Raycast reports false for a hit behind the ray, and the else branch below treats that
	/// as a hit on the far side. minimumDistance defaults to -1, which turns the spacing checks
	/// off.
	/// </summary>
	public static bool QueryPlayerInterceptBall(PlayerEntity entity, PlayerEntity opponentPlayer, Vector3 ballDestination, float totalPassTime, ref float interceptTime, ref Vector3 interceptPosition, float minimumDistance = -1)
	{
	
		Vector3 ballPathMiddle = Vector3.Lerp(entity.transform.position, ballDestination, 0.5f);
		Vector3 ballPathDir = (ballDestination - entity.transform.position).normalized;
		// Cross with world up gives a horizontal sideways axis. The plane through the passer with
		// this normal contains the pass line.
		Vector3 ballPathPerp = Vector3.Cross(ballPathDir, Vector3.up);

		// this gives me a plane
		Plane plane = new Plane();
		plane.SetNormalAndPosition(ballPathPerp, entity.transform.position);

		// Casting sideways from the opponent toward the pass line gives the spot he reaches by
		// moving straight across it.
		Ray ray = new Ray(opponentPlayer.transform.position, -ballPathPerp);
		
		float hitDistance;
		float distToBallDest = Vector3.Distance(ballPathMiddle, ballDestination);
		if (plane.Raycast(ray, out hitDistance)) 
		{
			// get the hit point:
			Vector3 hitPos = ray.GetPoint (hitDistance);
			
			// check if will travel passed the ball path point
			if (Vector3.Distance(ballPathMiddle, hitPos) > distToBallDest)
			{
				// A hit more than half the pass length from the middle lies off the pass segment.
				return false;
			}

			// check if the player wants to pass too close to him
			if (minimumDistance != -1)
			{
				if (Vector3.Distance(entity.transform.position, hitPos) < minimumDistance)
				{
					return false;
				}

				// check if the ball destination is too close to the passing player
				if (Vector3.Distance(ballDestination, hitPos) < minimumDistance)
				{
					return false;
				}

			}
			
			

			// see if the player time will allow him to catch the ball here
			float distance = Vector3.Distance(entity.transform.position, ballDestination);
			
			float distOfIntersectionPoint = Vector3.Distance(entity.transform.position, hitPos);
			// Assumes the ball moves at constant speed. For example, a hit 6 along a 12 pass in 2
			// seconds gives 1 second.
			float percentage = distOfIntersectionPoint / distance;
			float playerInterceptTime = totalPassTime * percentage;

			// can he reach in time
			if (opponentPlayer.CanGetToDestinationInTime(hitPos, playerInterceptTime))
			{
				interceptTime = playerInterceptTime;
				interceptPosition = hitPos;

				return true;
			}
			
		} else if (hitDistance < 0) {
			// get the hit point:	
			Vector3 hitPos = ray.GetPoint (hitDistance);

			// ball path goes passed the ball
			if (Vector3.Distance(ballPathMiddle, hitPos) > distToBallDest)
			{
				return false;
			}
			
			// check if the player wants to pass too close to him
			if (Vector3.Distance(entity.transform.position, hitPos) < minimumDistance)
			{
				return false;
			}

			if (Vector3.Distance(ballDestination, hitPos) < minimumDistance)
			{
				return false;
			}
			
			// see if the player time will allow him to catch the ball here
			float distance = Vector3.Distance(entity.transform.position, ballDestination);
			
			float distOfIntersectionPoint = Vector3.Distance(entity.transform.position, hitPos);
			float percentage = distOfIntersectionPoint / distance;
			float playerInterceptTime = totalPassTime * percentage;
			
			// can he reach in time
			if (opponentPlayer.CanGetToDestinationInTime(hitPos, playerInterceptTime))
			{
				interceptTime = playerInterceptTime;
				interceptPosition = hitPos;

				return true;
			}
		} 
			
		return false;
	}

}
