using UnityEngine;
using System.Collections.Generic;
using System.Linq;
namespace ss.quadrant;
public class Quadrant
{
	public Vector3 vPos = new Vector3();
	public KeyValuePair<int,int> indices  = new KeyValuePair<int, int>();

	// pick any quadrant of the goal at random
	public static Quadrant GetShotFailDestinationQuadrant(PlayerEntity goalKeeperEntity)
	{
		Vector3 vGoalPosition = goalKeeperEntity.transform.position;
		Vector3 goalRight = goalKeeperEntity.Team.GoalTransform.right;

		Quadrant retVal = new Quadrant();


		List<KeyValuePair<int, int>> quads = new List<KeyValuePair<int, int>>();
		GetQuadrantsAll(goalKeeperEntity, ref quads);

		// Random.Range with int values excludes the upper bound, so every index is valid. It
		// throws when the pitch has no quadrants.
		KeyValuePair<int, int> randomQuad = quads.ElementAt(Random.Range(0, quads.Count));

		// save the data in the quad
		retVal.indices = new KeyValuePair<int, int>(randomQuad.Key, randomQuad.Value);
		// vGoalPosition is the keeper's position here, while the other lookups use the goal
		// transform, so the target spot moves with the keeper.
		retVal.vPos = GetQuadrantPostionFromIndices(goalKeeperEntity, vGoalPosition, goalRight, randomQuad.Key, randomQuad.Value);
	
		return retVal;
	}

	public static Quadrant GetQuadrant(PlayerEntity goalKeeperEntity, int x, int y)
	{
		Vector3 vGoalPosition = goalKeeperEntity.Team.GoalTransform.position;
		Vector3 goalRight = goalKeeperEntity.Team.GoalTransform.right;

		Quadrant retVal = new Quadrant();
		retVal.indices = new KeyValuePair<int, int>(x, y);
		retVal.vPos = GetQuadrantPostionFromIndices(goalKeeperEntity, vGoalPosition, goalRight, x, y);
		return retVal;
	}

	public static Quadrant GetShotSuccessDestinationQuadrant(PlayerEntity goalKeeperEntity)
	{
		Vector3 vGoalPosition = goalKeeperEntity.Team.GoalTransform.position;
		Vector3 goalRight = goalKeeperEntity.Team.GoalTransform.right;

		// optimize the search a little to make it faster
		// just check the first row to find the nearest quadrant
		Quadrant retVal = new Quadrant();
		List<KeyValuePair<int, int>> quads = new List<KeyValuePair<int, int>>();
		// Only row 0 is searched, so nearestQuad is the bottom cell closest to the keeper.
		GetQuadrantsX(goalKeeperEntity, ref quads);
		Quadrant nearestQuad = GetNearestQuadrant(goalKeeperEntity, goalKeeperEntity.transform.position, vGoalPosition, goalRight, quads);
		
		// get a random quad from the near one
		List<KeyValuePair<int, int>> unadjacentQuads = new List<KeyValuePair<int, int>>();
		// includeSelf also removes the nearest cell, leaving only cells away from the keeper.
		GetNoneAdjacentQuadrants(goalKeeperEntity, nearestQuad.indices.Key, nearestQuad.indices.Value, ref unadjacentQuads, true);

		float cheat = Random.Range(0.0f, 1.0f);

		// About 75% of the time a cell away from the keeper is chosen. Otherwise a cell from the
		// leftover set is used.
		if (unadjacentQuads.Count > 0 && cheat < 0.75f)
		{
			KeyValuePair<int, int> randomNoneAdjacentQuad = unadjacentQuads.ElementAt(Random.Range(0, unadjacentQuads.Count));
			// save the data in the quad
			retVal.indices = new KeyValuePair<int, int>(randomNoneAdjacentQuad.Key, randomNoneAdjacentQuad.Value);
			retVal.vPos = GetQuadrantPostionFromIndices(goalKeeperEntity, vGoalPosition, goalRight, randomNoneAdjacentQuad.Key, randomNoneAdjacentQuad.Value);
		}
		else
		{
			// we cheat here just a little
			// lets pick a random quad but always pick a close one
			List<KeyValuePair<int, int>> omitQuads = new List<KeyValuePair<int, int>>();
			// add itself so we don't pick our quad

			List<KeyValuePair<int, int>> closeQuads = new List<KeyValuePair<int, int>>();
			closeQuads.Add(new KeyValuePair<int, int>(nearestQuad.indices.Key, nearestQuad.indices.Value));
			// The omit set is the keeper's cell plus every non-adjacent cell, so only the keeper's
			// neighbours remain to pick from.
			closeQuads.AddRange(unadjacentQuads);

			GetQuadrantsAll(goalKeeperEntity, ref omitQuads, closeQuads);
		
			// Throws when omitQuads is empty, which happens when the neighbours set turns out
			// empty, for example on a 1x1 grid.
			KeyValuePair<int, int> randomQuad = omitQuads.ElementAt(Random.Range(0, omitQuads.Count));

			// save the data in the quad
			retVal.indices = new KeyValuePair<int, int>(randomQuad.Key, randomQuad.Value);
			retVal.vPos = GetQuadrantPostionFromIndices(goalKeeperEntity, vGoalPosition, goalRight, randomQuad.Key, randomQuad.Value);

		}
		return retVal;
	}
	
	public static void GetNoneAdjacentQuadrants(PlayerEntity entity, int x, int y, ref List<KeyValuePair<int, int>> quads, bool includeSelf)
	{

		// first Get a List Of Adjacent quadrants
		List<KeyValuePair<int, int>> ajacentQuads = new List<KeyValuePair<int, int>>();
		GetAdjacentQuadrantsAll(entity, x, y, ref ajacentQuads, includeSelf);


		// Get a list of all quads
		List<KeyValuePair<int, int>> allQuads = new List<KeyValuePair<int, int>>();
		GetQuadrantsAll(entity, ref allQuads);

		// rule out the adjacent ones
		quads = allQuads.Where(e => (ajacentQuads.Any(q => q.Key == e.Key && q.Value == e.Value) == false)).ToList();
	}

	public static void GetAdjacentQuadrantsX(PlayerEntity entity, int x, int y, ref List<KeyValuePair<int, int>> quads, bool includeSelf)
	{
		
		// first Get a List Of Adjacent quadrants
		List<KeyValuePair<int, int>> ajacentQuads = new List<KeyValuePair<int, int>>();
		// The result goes into a local list and is filtered into quads below.
		GetAdjacentQuadrantsAll(entity, x, y, ref ajacentQuads, includeSelf);

		// keep only the ones in the first column
		quads.AddRange(ajacentQuads.Where(q=>q.Key == 0));
	}


	// use "right" as the aim side of the goal, need to start from left
	public static void GetAdjacentQuadrantsAll(PlayerEntity entity, int x, int y, ref List<KeyValuePair<int, int>> quads, bool includeSelf)
	{
		// include the left 3 if they exist
		if (x > 0)
		{
			quads.Add(new KeyValuePair<int, int>(x - 1, y));
				
			// up
			if (y < entity.Pitch.GoalQuadrantsY - 1)
			{
				quads.Add(new KeyValuePair<int, int>(x - 1, y + 1));
			}

			// down
			if (y > 0)
			{
				quads.Add(new KeyValuePair<int, int>(x - 1, y - 1));
			}
		}

		// include the right 3 if they exist
		if (x < entity.Pitch.GoalQuadrantsX - 1)
		{
			quads.Add(new KeyValuePair<int, int>(x + 1, y));
			
			// up
			if (y < entity.Pitch.GoalQuadrantsY - 1)
			{
				quads.Add(new KeyValuePair<int, int>(x + 1, y + 1));
			}
			
			// down
			if (y > 0)
			{
				quads.Add(new KeyValuePair<int, int>(x + 1, y - 1));
			}
		}

		if (y < entity.Pitch.GoalQuadrantsY - 1) // top
		{
			quads.Add(new KeyValuePair<int, int>(x, y + 1));
		}
		
		if (y > 0) // bottom
		{
			quads.Add(new KeyValuePair<int, int>(x, y - 1));
		}

		if (includeSelf)
		{
			quads.Add(new KeyValuePair<int, int>(x, y));
		}
	}

	public static void GetQuadrantsAll(PlayerEntity entity, ref List<KeyValuePair<int, int>> quads)
	{
		for (int x = 0; x < entity.Pitch.GoalQuadrantsX; x++)
		{
			for (int y = 0; y < entity.Pitch.GoalQuadrantsY; y++)
			{
				quads.Add(new KeyValuePair<int, int>(x, y));
			}
		}
	}

	/// <summary>
	/// Appends every grid cell except those listed in omitQuads. A null omitQuads omits nothing.
	/// </summary>
	public static void GetQuadrantsAll(PlayerEntity entity, ref List<KeyValuePair<int, int>> resultQuads, List<KeyValuePair<int, int>> omitQuads)
	{
		for (int x = 0; x < entity.Pitch.GoalQuadrantsX; x++)
		{
			for (int y = 0; y < entity.Pitch.GoalQuadrantsY; y++)
			{
				if (omitQuads != null && omitQuads.Any(q=>q.Key == x && q.Value == y))
				{
					continue;
				}
				resultQuads.Add(new KeyValuePair<int, int>(x, y));
			}
		}
	}

	public static void GetQuadrantsX(PlayerEntity entity, ref List<KeyValuePair<int, int>> quads)
	{
		for (int x = 0; x < entity.Pitch.GoalQuadrantsX; x++)
		{
			quads.Add(new KeyValuePair<int, int>(x, 0));
		}
	}

	public static Quadrant GetNearestAjacentQuadrant(PlayerEntity entity, Vector3 vGoalPosition, Vector3 goalRight, Vector3 vPosition, int x, int y)
	{
		Quadrant retVal = new Quadrant();

		retVal.indices = new KeyValuePair<int, int>();

		// see if left neighbour is valid
		float leftDist = -1;
		if (x > 0)
		{
			Vector3 vLeftNeighbour = GetQuadrantPostionFromIndices(entity, vGoalPosition, goalRight, x - 1, y);
			leftDist = Vector3.Distance(vPosition, vLeftNeighbour);
		}

		// see if right neighbour is valid
		float rightDist = -1;
		if (x < entity.Pitch.GoalQuadrantsX - 1)
		{
			Vector3 vRightNeighbour = GetQuadrantPostionFromIndices(entity, vGoalPosition, goalRight, x + 1, y);
			rightDist = Vector3.Distance(vPosition, vRightNeighbour);
		}

		// Assumes the grid is at least two columns wide. With a single column, this picks x + 1,
		// which is outside the grid.
		if (leftDist == -1)
		{	// pick the right instead
			retVal.indices = new KeyValuePair<int, int>(x + 1, y);
			retVal.vPos = GetQuadrantPostionFromIndices(entity, vGoalPosition, goalRight, x + 1, y);
		}
		else if (rightDist == -1)
		{	// pick the left instead
			retVal.indices = new KeyValuePair<int, int>(x - 1, y);
			retVal.vPos = GetQuadrantPostionFromIndices(entity, vGoalPosition, goalRight, x - 1, y);
		}
		else if (leftDist < rightDist)
		{	// pick the left instead
			retVal.indices = new KeyValuePair<int, int>(x - 1, y);
			retVal.vPos = GetQuadrantPostionFromIndices(entity, vGoalPosition, goalRight, x - 1, y);
		}
		else 
		{	// pick the right instead
			retVal.indices = new KeyValuePair<int, int>(x + 1, y);
			retVal.vPos = GetQuadrantPostionFromIndices(entity, vGoalPosition, goalRight, x + 1, y);
		}
		return retVal;
	}	

	public static Quadrant GetNearestQuadrant(PlayerEntity entity, Vector3 vPosition, Vector3 vGoalPosition, Vector3 goalRight, List<KeyValuePair<int, int>> quads)

	{

		float nearestDist = -1;
		KeyValuePair<int, int> nearestKeyValuePair = new KeyValuePair<int, int>();
		foreach (KeyValuePair<int, int> quad in quads)
		{
			Vector3 vQuadPos = GetQuadrantPostionFromIndices(entity, vGoalPosition, goalRight, quad.Key, quad.Value);
			float dist = Vector3.Distance(vPosition, vQuadPos);
			// The -1 sentinel marks that nothing has been chosen yet. With an empty list, cell
			// (0,0) is returned.
			if (nearestDist == -1)
			{
				nearestDist = dist;
				nearestKeyValuePair = quad;
			}
			else if (dist < nearestDist)
			{
				nearestDist = dist;
				nearestKeyValuePair = quad;
			}	
		}

		Quadrant retVal = new Quadrant();
		// save the data in the quad
		retVal.vPos = GetQuadrantPostionFromIndices(entity, vGoalPosition, goalRight, nearestKeyValuePair.Key, nearestKeyValuePair.Value);
		retVal.indices = nearestKeyValuePair;
		return retVal;
	}

	public static Vector3 GetQuadrantPostionFromIndices(PlayerEntity entity, Vector3 vGoalPosition, Vector3 goalRight, int x, int y)
	{
		Vector3 vQuadPosition = new Vector3();

		// get world pos of goal keeper
		vQuadPosition = vGoalPosition;
		
		// translate posistion to the left of the goal pole
		vQuadPosition += entity.Pitch.GoalSize * 0.5f * goalRight;

		// get index of quadrant in scale of two, because we will place object in the middle of the quadrants
		// e.g 0,1,2,3 -> 1,3,5,7
		int xIndex = x * 2 + 1;
		int yIndex = y * 2+1;

		// the offsets are half the size of a quadrant
		float quadOffsetX = entity.Pitch.GoalSize / (entity.Pitch.GoalQuadrantsX * 2f);
		// For example, a 6 wide goal with 3 columns gives an offset of 1, so x = 1 sits 3 units
		// from the edge, the goal centre.
		float quadOffsetY = entity.Pitch.GoalHeight / (entity.Pitch.GoalQuadrantsY * 2f);

		// move postion to the correct quadrant
		vQuadPosition += quadOffsetX * xIndex * -goalRight; // left
		// Height uses the entity's own up vector rather than the goal's, so a tilted entity tilts
		// the grid.
		vQuadPosition += quadOffsetY * yIndex * entity.transform.up;
		
		return vQuadPosition;  
	}
}
