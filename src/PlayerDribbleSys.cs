/*
 * Builds five-point paths with a random sideways bend, clamps inner points into the given Bounds,
 * and returns them with their summed length in a dictionary under "distance" and "destinations".
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class PlayerDribbleSys
{
	public PlayerDribbleSys()
	{
	}

	/// <summary>
	/// Start and destination are each stored twice, so the zero-length end segments add nothing to
	/// the distance. The middle point is placed halfway along the line plus a random whole number
	/// of yards sideways, from -yardsX to yardsX - 1, because the int overload of Random.Range
	/// excludes its maximum.
	/// </summary>
	public static Dictionary<string, object> ComputeChasePassPath( PlayerEntity e, Vector3 destination, Bounds bounds, int yardsX )
	{
		Vector3[] destinations = new Vector3[5];

		destinations[0] = e.transform.position;
		destinations[1] = e.transform.position;

		float destinationX = e.Pitch.YardsToUnits(Random.Range(-yardsX, yardsX));

		Vector3 dp			= destination - e.transform.position;
		Vector3 directionZ	= dp.normalized;
		// Horizontal perpendicular to the travel direction. If destination equals the start, both
		// vectors are zero and the middle point falls on the start.
		Vector3 directionX	= Vector3.Cross( directionZ, Vector3.up).normalized;
		
		Vector3 dest3		= e.transform.position + directionZ * (Vector3.Distance(e.transform.position, destination) * 0.5f) + directionX * destinationX;
		destinations[2] = dest3;

		destinations[3] = destination;
		destinations[4] = destination;
		
		if ( bounds.Contains( destinations[2] ) == false )
		{
			destinations[2] = bounds.ClosestPoint( destinations[2] );
		}

		float distance = 0f;
		for( int i = 0; i < destinations.ToList().Count; ++i)
		{
			if( i == 0 )
				continue;
			distance += Vector3.Distance(destinations[i - 1], destinations[i]);
		}

		return new Dictionary<string, object>()
		{
			{"distance", distance},
			{"destinations", destinations},
		};
	}

	public static Dictionary<string, object> ComputeDribblePath( PlayerEntity e, Bounds bounds, int yardsX, int yardsZ )
	{
		Vector3[] destinations = new Vector3[5];

		destinations[0] = Vector3.zero;
		destinations[1] = Vector3.zero;
		
		float destinationZ = e.Pitch.YardsToUnits(yardsZ);
		float destinationX = e.Pitch.YardsToUnits(Random.Range(-yardsX, yardsX));
		
		Vector3 dest2 = Vector3.forward * (destinationZ * 0.5f) + e.Team.GoalTransform.right * destinationX;
		Vector3 dest3 = Vector3.forward * destinationZ + e.Team.GoalTransform.right * destinationX;
		
		destinations[2] = dest2;
		destinations[3] = dest3;

		destinations[4] = dest3;

		Vector3 forward = e.Team.GoalTransform.right;
		if( Random.Range( 0, 1f ) < 0.5f )
			forward = -forward;

		// Randomly picks the goal's right or left (50/50) and blends forward up to halfway toward
		// it to set the dribble heading.
		Vector3 vForward = Vector3.Lerp( e.Team.GoalTransform.forward, forward, Random.Range( 0, 0.5f ) );


		for( int i = 0; i < destinations.ToList().Count;++i)
		{
			// Rotates each local point to that heading, then moves it to the player, so the two
			// origin points become the player's position.
			destinations[i] = Quaternion.LookRotation( vForward, Vector3.up ) * destinations[i];
			destinations[i] += e.transform.position;
		}

		if( bounds.Contains( destinations[2] ) == false )
		{
			destinations[2] = bounds.ClosestPoint( destinations[2] );
		}
		
		if( bounds.Contains( destinations[3] ) == false )
		{
			// When the end point is clamped, the repeated last point follows it; the middle point
			// is clamped separately.
			destinations[3] = bounds.ClosestPoint( destinations[3] );
			destinations[4] = destinations[3];
		}

		float distance = 0f;
		for( int i = 0; i < destinations.ToList().Count; ++i)
		{
			if( i == 0 )
				continue;
			distance += Vector3.Distance(destinations[i - 1], destinations[i]);
		}
		return new Dictionary<string, object>()
		{
			{"distance", distance},
			{"destinations", destinations},
		};
	}

	public static Dictionary<string, object> ComputeDribbleParams( PlayerEntity e, Bounds bounds, float t )
	{
		return new Dictionary<string, object>()
		{
			{"time", t},
		};
	}
}
