/*
 * Keeps a short queue of scripted player events for each team, keyed by team id 0 and 1, plus
 * spatial queries used to pick pass targets. EvaluateTeamEvents refills a team's queue with passes
 * ending in a shot when a goal event for that team is due within five seconds. Callers then drain
 * the queue front first with PeekEvent and PopEvent. The queues are static, so all callers share
 * them and each rebuild discards whatever was left.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;
using Assets.Scripts.Simulation;

public class PlayerEventBehaviourSys
{
	/// <summary>
	/// Only keys 0 and 1 exist, so any other team id makes the indexers below throw
	/// KeyNotFoundException.
	/// </summary>
	private static Dictionary<int, List<PlayerEvent>> m_teamEventsDict = new Dictionary<int, List<PlayerEvent>>(){{0, new List<PlayerEvent>(5)}, {1, new List<PlayerEvent>(5)}};

	public static float GoalEventForwardTime = 5f;

	/// <summary>
    /// Gets the team events dictionary
    /// </summary>
    public static Dictionary<int, List<PlayerEvent>> TeamEventsDict => m_teamEventsDict;

	/// <summary>
	/// Returns true only when both team queues are empty.
	/// </summary>
	public static bool AnyRollForwardEvents()
	{
		return m_teamEventsDict[0].Count == 0 && m_teamEventsDict[1].Count == 0;
	}

	/// <summary>
	/// Takes from the front, so events come out in the order they were added; returns null when the
	/// team has none.
	/// </summary>
	public static PlayerEvent PopEvent(int teamId)
	{
		if(m_teamEventsDict[teamId].Count > 0)
		{
			PlayerEvent passEvent = m_teamEventsDict[teamId].ElementAt(0);
			m_teamEventsDict[teamId].RemoveAt(0);
			return passEvent;
		}

		return null;
	}

	public static PlayerEvent PeekEvent(int teamId)
	{
		if (m_teamEventsDict[teamId].Count > 0)
		{
			PlayerEvent passEvent = m_teamEventsDict[teamId].ElementAt(0);			
			return passEvent;
		}

		return null;
	}

	/// <summary>
	/// Sorts the player's own team by distance to the opponent goal. OrderBy is stable, so on equal
	/// distances the earlier entry in Players wins. distanceFromGoal is written only when the
	/// result is true and otherwise keeps its incoming value.
	/// </summary>
	public static bool IsPlayerNearestOpponentGoal(PlayerEntity e, ref float distanceFromGoal)
	{
		var oppTeam = Simulation.Instance.GetOpponentTeam(e);
		var orderdList = e.Team.Players.OrderBy(p => Vector3.Distance(p.transform.position, oppTeam.GoalPosition)).ToList();
		var closestP = orderdList.FirstOrDefault();
		if (closestP == e)
		{
			distanceFromGoal = Vector3.Distance(e.transform.position, oppTeam.GoalPosition);
			return true;
		}
		
		return false;
	}

	/// <summary>
	/// Clears the team's queue first, so the team is left with no events unless the goal event is
	/// for this team and due within five seconds.
	/// </summary>
	public static void EvaluateTeamEvents(TeamEntity team, GoalScoreEvent nextGoalEvent)
    {
	    m_teamEventsDict[team.Id].Clear();
	    float timeRemaining = Simulation.Instance.GetNextEventTimeRemaining;

	    if (nextGoalEvent != null && timeRemaining < 5f && nextGoalEvent.m_team == team.Id)
	    {
		    if (team.Side == TeamSide.ATT)
				{
					// Random.Range with ints excludes its upper bound, so maxEvents is 3, 4 or 5,
					// and the queue gets maxEvents - 1 passes plus one shot, all sharing one time.
					// Example: 4 seconds left with 4 events gives 1 second each; 2 seconds with 5
					// gives 0.4, raised to MinimumPassTime if that is larger.
					var maxEvents = Mathf.Max(3, Random.Range(0, 6));
					var nextAvailableTime = Mathf.Clamp(timeRemaining / maxEvents, PlayerPassSys.MinimumPassTime, 1f);
					for (int i = 0; i < maxEvents - 1; i++)
					{
						PlayerEvent tEvent = new PlayerEvent();
						tEvent.Time = nextAvailableTime;
						tEvent.ID = "pass";
						m_teamEventsDict[team.Id].Add(tEvent);
					}

					PlayerEvent goalEvent = new PlayerEvent();
					goalEvent.Time = nextAvailableTime;
					goalEvent.ID = "shoot";
					goalEvent.GoalScoreEvent = nextGoalEvent;
					m_teamEventsDict[team.Id].Add(goalEvent);
				}
				else
				{
					m_teamEventsDict[team.Id].Clear();
					var maxEvents = Mathf.Max(3, Random.Range(0, 6));
					var nextAvailableTime = Mathf.Clamp(timeRemaining / maxEvents, PlayerPassSys.MinimumPassTime, 1f);
					// Any side other than ATT builds the same pass-then-shot queue and also sets
					// the pass system's Intercept flag.
					PlayerPassSys.Intercept = true;
					for (int i = 0; i < maxEvents - 1; i++)
					{
						PlayerEvent tEvent = new PlayerEvent();
						tEvent.Time = nextAvailableTime;
						tEvent.ID = "pass";
						m_teamEventsDict[team.Id].Add(tEvent);
					}

					PlayerEvent goalEvent = new PlayerEvent();
					goalEvent.Time = nextAvailableTime;
					goalEvent.ID = "shoot";
					goalEvent.GoalScoreEvent = nextGoalEvent;
					m_teamEventsDict[team.Id].Add(goalEvent);
				}
		    }
	}

	/// <summary>
	/// Compares facing directions only, not positions. A player is kept when the dot product of the
	/// two forward vectors is negative, meaning they face more than 90 degrees apart. The entity
	/// itself and goalkeepers are skipped.
	/// </summary>
	public static List<PlayerEntity> GetPlayersFacing(PlayerEntity entity, List<PlayerEntity> players, float angle)
    {
	    var playersInRange = new List<PlayerEntity>();
	    foreach (var p in players)
	    {
		    if (p == entity || p.IsGKP)
                continue;
		    
		    var dotP = Vector3.Dot(entity.transform.forward, p.transform.forward);
		    if (dotP < 0f)
		    {
			    playersInRange.Add(p);
		    }
	    }

	    return playersInRange;
    }
	
	/// <summary>
	/// A distance bound of -1 switches that check off. angle is a cosine threshold on the direction
	/// to each player: 0.707 keeps players within about 45 degrees either side of forward, and 0
	/// keeps anyone in front.
	/// </summary>
	public static List<PlayerEntity> GetPlayersWithinForwardRange(PlayerEntity entity, List<PlayerEntity> players, float angle, float minimumDistance = -1, float maximumistance = -1)
	{
		var playersInRange = new List<PlayerEntity>();
		float distance = -1f;
		foreach (var p in players)
		{
			if (p == entity || p.IsGKP)
				continue;

			if (minimumDistance != -1)
			{
				distance = Vector3.Distance(entity.transform.position, p.transform.position);
				if(distance < minimumDistance)
				{
					continue;
				}
			}

			if (maximumistance != -1)
			{
				distance = Vector3.Distance(entity.transform.position, p.transform.position);
				if (distance > maximumistance)
				{
					continue;
				}
			}

			var targetDir = (p.transform.position - entity.transform.position).normalized;
			var dotP = Vector3.Dot(entity.transform.forward, targetDir);
			if (dotP > angle)
			{
				playersInRange.Add(p);
			}
		}

		return playersInRange;
	}

	/// <summary>
	/// Same filter as GetPlayersWithinForwardRange, but it always searches the entity's own team
	/// and also skips anyone in omitList; a null omitList omits no one.
	/// </summary>
	public static List<PlayerEntity> GetPlayersWithinForwardRangeOmit(PlayerEntity entity, List<PlayerEntity> omitList, float angle, float minimumDistance = -1, float maximumistance = -1)
	{
		var playersInRange = new List<PlayerEntity>();
		float distance = -1f;
		foreach (var p in entity.Team.Players)
		{
			if (p == entity || p.IsGKP)
				continue;

			if (omitList != null)
			{
				if (omitList.Contains(p))
					continue;
			}
			
			if (minimumDistance != -1)
			{
				distance = Vector3.Distance(entity.transform.position, p.transform.position);
				if (distance < minimumDistance)
				{
					continue;
				}
			}

			if (maximumistance != -1)
			{
				distance = Vector3.Distance(entity.transform.position, p.transform.position);
				if (distance > maximumistance)
				{
					continue;
				}
			}

			var targetDir = (p.transform.position - entity.transform.position).normalized;
			var dotP = Vector3.Dot(entity.transform.forward, targetDir);
			if (dotP > angle)
			{
				playersInRange.Add(p);
			}
		}

		return playersInRange;
	}
}
