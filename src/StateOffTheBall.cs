/*
 * Positions a player who does not have the ball. ComputeTargetPosition starts from the dynamic
 * formation spot. An attacker due to score within 5 seconds looks for open space toward the
 * opponent last defender, and other attackers ask the team's StateTeamCore state for nearby space.
 * Defenders mark, may start a tackle, or, as a centreback with no one to mark, also move into
 * space. Execute runs toward the target at a speed meant to arrive within m_time and recomputes
 * the target on arrival.
 */
using Assets.Scripts.FSM;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class StateOffTheBall : FSMState<PlayerEntity>
{
    private const int m_formationLineEquidistantYardsMax = 20;
    private const float m_decisionTimer = 1f;

    /// <summary>
    /// Time budget in seconds handed to ComputePlayerSpeedToDestination: 0.5 by default and 0.4
    /// while marking.
    /// </summary>
    private float m_time;

    private Vector3 m_targetPosition;

    private List<float> m_oppositionTriangles = new List<float>();

    public Vector3 TargetPosition
    {
        get { return m_targetPosition; }
    }

    private bool m_moveDecision;
    private bool m_waitForTurn;

    private float m_currentDecisionTimer;

    public override void Enter(PlayerEntity entity, object param = null)
    {
        ComputeTargetPosition(entity);
        m_time = 0.5f;

        Debug.Log(string.Format("Enter -> [{0}]-[{1}] StateOffTheBall", entity.Team.Id, entity.PitchPosition));
    }

    public void ComputeTargetPosition(PlayerEntity entity)
    {
        m_time = 0.5f;

        m_targetPosition = GetEntityFormationPositionRelative(entity, entity.Team.Side, entity.Pitch);
        // CommitAttack is cleared first, so it ends up true only for the player whose team and
        // pitch position match a score event due within 5 seconds.
        entity.CommitAttack = false;

        if (entity.Team.Side == TeamSide.eAttacking)
        {
            //Attack should only come from a goal scoring event, not using a card.
            var nextScoreEvent = Simulation.Instance.NextScoreEvent;

            if (nextScoreEvent != null && Simulation.Instance.GetNextEventTimeRemaining <= 5f)
            {
                if (entity.Team.Id == nextScoreEvent.m_team && entity.PitchPosition == nextScoreEvent.m_pitchPosition)
                {
                    entity.CommitAttack = true;
                }
            }

            if (entity.CommitAttack)
            {
                // If no open quad is found, the formation spot stays the target.
                var tmp = QueryCommitAttackSpace(entity, m_targetPosition);

                if (tmp != null)
                {
                    m_targetPosition = tmp.m_bounds.center;
                }
            }
            else
            {
                // The team state machine must currently be in a StateTeamCore state or a derived
                // one; any other state makes this cast throw.
                var currentState = (StateTeamCore)entity.Team.FSM.CurrentState;
                var bounds = new Bounds();

                if (!currentState.QueryMoveIntoSpaceBounds(entity, m_targetPosition, ref bounds))
                {
                    // Fallback area when no move-into-space bounds are returned. Bounds takes a
                    // size, so this is a square SpacialMoveQuadYards across on x and z, flat on y,
                    // centred on the formation spot.
                    var extents = entity.Pitch.YardsToUnits(entity.Pitch.SpacialMoveQuadYards);
                    bounds = new Bounds(m_targetPosition, new Vector3(extents, 0f, extents));
                }

                var tmp = currentState.QueryMoveIntoSpace(entity, m_targetPosition, bounds, PlayerQuadSpace.eAll);

                if (tmp != null)
                {
                    m_targetPosition = tmp.m_bounds.center;
                }
            }
        }
        else
        {
            var currentState = (StateTeamCore)entity.Team.FSM.CurrentState;
            var bounds = new Bounds();

            currentState.QueryTrackPlayerBounds(entity.Team, ref bounds);
            PlayerTackleSys.TrackPlayer(entity, bounds);

            // A player being marked after tracking replaces the formation spot with the goal-side
            // marking position, and the time budget shrinks to 0.4 seconds.
            if (entity.MarkPlayer != null)
            {
                m_targetPosition = PlayerNavigationSys.GetGoalSideMarkerPosition(entity);
                m_time = 0.4f;
            }

            // Half the time this is a running tackle, left or right at even odds. Otherwise it is
            // a slide tackle with probability 0.75 or a short tackle with 0.25, giving 50%, 37.5%
            // and 12.5% overall. Each variant starts with success set to false.
            if (PlayerTackleSys.TacklePlayer(entity))
            {
                if (Random.Range(0f, 1f) < 0.5f)
                {
                    var tackleMask = Random.Range(0f, 1f) < 0.5f ? "plyr_tackle_run_right" : "plyr_tackle_run_left";
                    var param = new Dictionary<string, object>()
                    {
                        { "tackleMask", tackleMask },
                        { "success", false }
                    };
                    entity.FSM.ChangeState<StateTackle>(param);
                }
                else if (Random.Range(0f, 1f) < 0.75f)
                {
                    var param = new Dictionary<string, object>()
                    {
                        { "tackleMask", "plyr_slide_tackle" },
                        { "success", false }
                    };
                    entity.FSM.ChangeState<StateTackle>(param);
                }
                else
                {
                    var param = new Dictionary<string, object>()
                    {
                        { "tackleMask", "plyr_tackle_short" },
                        { "success", false }
                    };
                    entity.FSM.ChangeState<StateTackle>(param);
                }
			}
            else if (entity.MarkPlayer == null && entity.Team.GetCentrebacks().Contains(entity))
            {

                // Only a centreback with no one to mark gets here; it uses the same fallback
                // square as attackers.
                if (!currentState.QueryMoveIntoSpaceBounds(entity, m_targetPosition, ref bounds))
                {
                    var extents = entity.Pitch.YardsToUnits(entity.Pitch.SpacialMoveQuadYards);
                    bounds = new Bounds(m_targetPosition, new Vector3(extents, 0f, extents));
                }

                var tmp = currentState.QueryMoveIntoSpace(entity, m_targetPosition, bounds, PlayerQuadSpace.eAll);

                if (tmp != null)
                {
                    m_targetPosition = tmp.m_bounds.center;
                    m_time = 0.5f;
                }
            }
        }

        // Both flags are set on every recompute, and the "turnEnd" animation event clears
        // m_waitForTurn again.
        m_waitForTurn = true;
        m_moveDecision = true;
    }

    public override void Execute(PlayerEntity entity)
    {
        // The timer counts down only while it is positive; when it reaches zero, the target is
        // recomputed and the timer is redrawn.
        if (m_currentDecisionTimer > 0f)
        {
            m_currentDecisionTimer -= Time.deltaTime;

            if (m_currentDecisionTimer <= 0f)
            {
                ComputeTargetPosition(entity);
                m_currentDecisionTimer = Random.Range(75f, m_decisionTimer);
            }
        }

        // Being within the player's radius counts as arrival: the target is recomputed, the
        // movement blend values ease to zero over 0.1 seconds and the player turns toward the
        // ball.
        if (Vector3.Distance(entity.transform.position, m_targetPosition) < entity.Radius)
        {
            ComputeTargetPosition(entity);
            entity.Animator.SetFloat("movement_x", 0f, 0.1f, Time.deltaTime);
            entity.Animator.SetFloat("movement_y", 0f, 0.1f, Time.deltaTime);
            var direction = entity.Ball.transform.position - entity.transform.position;
            entity.LookAt(direction);
        }
        else
        {
            // Speed is whatever reaches the target within m_time, but never below 0.1, so a very
            // near target still gets a small positive speed.
            var speed = entity.ComputePlayerSpeedToDestination(m_targetPosition, m_time);

            if (PlayerNavigationSys.UpdatePlayerEntityPosition(entity, m_targetPosition, Mathf.Max(0.1f, speed), false))
            {
                entity.Animator.SetFloat("movement_x", 0f, 0.1f, Time.deltaTime);
                entity.Animator.SetFloat("movement_y", 0f, 0.1f, Time.deltaTime);
                var direction = entity.Ball.transform.position - entity.transform.position;
                entity.LookAt(direction);
            }
            else
            {
                entity.UpdateUpperBodyTurn(1);
            }
        }
    }

    private SpacialQuad QueryCommitAttackSpace(PlayerEntity entity, Vector3 position)
    {
        var boundsList = SpacialQuadTree.TeamBoundsList;

        var xExtents = entity.Pitch.YardsToUnits(entity.Pitch.SpacialCommitAttackYardsX);
        var opponentTeam = Simulation.Instance.GetOpponentTeam(entity);
        var lastDefenderPosition = opponentTeam.LastDefender.transform.position;
        // The search box is centred midway between the formation spot and the opponent last
        // defender and spans the gap between them on z. Example: a spot at z 10 and a defender at
        // z 30 give centre z 20 and size 20, covering z 10 to 30; the x size is
        // SpacialCommitAttackYardsX in units.
        var bounds = new Bounds(Vector3.Lerp(position, lastDefenderPosition, 0.5f), new Vector3(xExtents, 0f, Mathf.Abs(lastDefenderPosition.z - position.z)));
        var bestSpacialList = SpacialQuadTree.ComputeAreaBoundsSpace(bounds, boundsList);
        var spacials = SpacialQuadTree.ComputeGridBoundsSpacials(entity, bestSpacialList, bounds);

        if (spacials.Count > 0)
        {
            // Random.Range with ints excludes the maximum. A team whose own goal lies at positive
            // z picks area 0, 1 or 2, and the other team picks area 6, 7 or 8; within that area
            // the quad nearest the opponent goal wins.
            if (entity.Team.GoalPosition.z > 0f)
            {
                var randomArea = Random.Range(0, 3);
                var spacial = spacials[randomArea];
                if (spacial.Count > 0)
                {
                    //Order by distance to the opponent goal
                    var posSpacial = spacial.OrderBy(q => q.m_distanceToOpponentGoal).FirstOrDefault();
                    return posSpacial;
                }
            }
            else
            {
                var randomArea = Random.Range(6, 9);
                var spacial = spacials[randomArea];
                if (spacial.Count > 0)
                {
                    //Order by distance to the opponent goal
                    var posSpacial = spacial.OrderBy(q => q.m_distanceToOpponentGoal).FirstOrDefault();
                    return posSpacial;
                }
            }
        }

        // Null tells the caller to keep its formation target.
        return null;
    }

    /// <summary>
    /// Being static, it can be called without a state instance. The player's pitch position is
    /// mapped to a formation role, and the quad tree turns that role into a dynamic attacking or
    /// defending spot.
    /// </summary>
    public static Vector3 GetEntityFormationPositionRelative(PlayerEntity entity, TeamSide side, Pitch pitch)
    {
        var position = entity.Team.FormationData.GetPositionFromNumber(entity.PitchPosition);

		if (side == TeamSide.eAttacking)
        {
            return SpacialQuadTree.GetDynamicPlayerFormationATTPosition(entity, position);
        }
        else
        {
			return SpacialQuadTree.GetDynamicPlayerFormationDEFPosition(entity, position);
		}
    }

    /// <summary>
    /// Picks the closest player in the formation line behind, measured by z distance alone. The
    /// result is null and distance stays -1 when that line is empty, as it is for defenders.
    /// </summary>
    private PlayerEntity GetNearestFormationTeamPlayerBehind(PlayerEntity entity, out float distance)
    {
        distance = -1f;

        var formationPlayers = GetFormationPlayersBehind(entity);
        var orderPlayers = formationPlayers.OrderBy(p => Mathf.Abs(p.transform.position.z - entity.transform.position.z));
        var orderList = orderPlayers.ToList();
        var player = orderList.FirstOrDefault();

        if (player != null)
        {
            distance = Mathf.Abs(player.transform.position.z - entity.transform.position.z);
        }

        return player;
    }

    /// <summary>
    /// Works the same way for the line ahead; any role other than defender or midfielder gets an
    /// empty line, so the result is null and -1.
    /// </summary>
    private PlayerEntity GetNearestFormationTeamPlayerAhead(PlayerEntity entity, out float distance)
    {
        distance = -1f;

        var formationPlayers = GetFormationPlayersAhead(entity);
        var orderPlayers = formationPlayers.OrderBy(p => Mathf.Abs(p.transform.position.z - entity.transform.position.z));
        var orderList = orderPlayers.ToList();
        var player = orderList.FirstOrDefault();

        if (player != null)
        {
            distance = Mathf.Abs(player.transform.position.z - entity.transform.position.z);
        }

        return player;
    }

    /// <summary>
    /// Returns false and leaves position untouched when nobody owns the ball; otherwise the owner's
    /// pitch position is looked up in this entity's team formation data.
    /// </summary>
    private bool GetBallPlayerPositionType(PlayerEntity entity, ref PlayerPosition position)
    {
        if (entity.Ball.Owner == null)
        {
            return false;
        }

        position = entity.Team.FormationData.GetPositionFromNumber(entity.Ball.Owner.PitchPosition);

        return true;
    }

    /// <summary>
    /// For a team attacking toward positive z, the result is true only when the ball has lower z
    /// than the player and is more than yards away in a straight line, for example 15 yards back
    /// with yards 10. For a team attacking the other way, any ball with higher z counts, with no
    /// distance test.
    /// </summary>
    private bool IsBallBehindGreaterThanYards(PlayerEntity entity, int yards)
    {
        if (entity.Team.OpponentGoalPosition.z > 0f)
        {
            if (entity.transform.position.z > entity.Ball.transform.position.z)
            {
                var distance = Vector3.Distance(entity.transform.position, entity.Ball.transform.position);

                if (distance > entity.Pitch.YardsToUnits(yards))
                    return true;

                return false;
            }
            return false;
        }

        if (entity.transform.position.z < entity.Ball.transform.position.z)
        {
            return true;
        }

        return false;
    }

    /// <summary>
    /// Mirrors the behind test. For a team attacking toward positive z, the ball must have higher z
    /// and be farther than yards away; otherwise any ball with lower z counts.
    /// </summary>
    private bool IsBallAheadGreaterThanYards(PlayerEntity entity, int yards)
    {
        if (entity.Team.OpponentGoalPosition.z > 0f)
        {
            if (entity.transform.position.z < entity.Ball.transform.position.z)
            {
                var distance = Vector3.Distance(entity.transform.position, entity.Ball.transform.position);

                if (distance > entity.Pitch.YardsToUnits(yards))
                    return true;

                return false;
            }
            return false;
        }

        if (entity.transform.position.z > entity.Ball.transform.position.z)
        {
            return true;
        }

        return false;
    }

    /// <summary>
    /// Offside means beyond the opponent last defender's z in the attacking direction; level counts
    /// as onside because the comparisons are strict.
    /// </summary>
    private bool IsPlayerPositionOffside(PlayerEntity entity, Vector3 position)
    {
        var opponentTeam = Simulation.Instance.GetOpponentTeam(entity);
        var opponentLastDefender = opponentTeam.LastDefender;

        if (entity.Team.OpponentGoalPosition.z > 0f)
        {
            if (position.z > opponentLastDefender.transform.position.z)
            {
                return true;
            }

            return false;
        }

        if (position.z < opponentLastDefender.transform.position.z)
        {
            return true;
        }

        return false;
    }

    /// <summary>
    /// Applies the same line test to the player's current position, but a player in their own half
    /// is never offside.
    /// </summary>
    private bool IsPlayerOffside(PlayerEntity entity)
    {
        var inOpponentHalf = entity.IsInOpponentHalf();

        if (!inOpponentHalf)
        {
            return false;
        }

        var opponentTeam = Simulation.Instance.GetOpponentTeam(entity);
        var opponentLastDefender = opponentTeam.LastDefender;

        if (entity.Team.OpponentGoalPosition.z > 0f)
        {
            if (entity.transform.position.z > opponentLastDefender.transform.position.z)
            {
                return true;
            }

            return false;
        }

        if (entity.transform.position.z < opponentLastDefender.transform.position.z)
        {
            return true;
        }

        return false;
    }

    /// <summary>
    /// The line steps one role forward: defenders get midfielders and midfielders get strikers; any
    /// other role has nothing ahead.
    /// </summary>
    public List<PlayerEntity> GetFormationPlayersAhead(PlayerEntity entity)
    {
        var position = entity.Team.FormationData.GetPositionFromNumber(entity.PitchPosition);

        if (position == PlayerPosition.DEF)
        {
            return entity.Team.GetMidfielders();
        }
        else if (position == PlayerPosition.MID)
        {
            return entity.Team.GetStrikers();
        }
        else
        {
            return new List<PlayerEntity>();
        }
    }

    /// <summary>
    /// The line steps one role back: midfielders get defenders and strikers get midfielders;
    /// defenders and any other role get an empty list.
    /// </summary>
    public List<PlayerEntity> GetFormationPlayersBehind(PlayerEntity entity)
    {
        var position = entity.Team.FormationData.GetPositionFromNumber(entity.PitchPosition);

        if (position == PlayerPosition.DEF)
        {
            return new List<PlayerEntity>();
        }
        else if (position == PlayerPosition.MID)
        {
            return entity.Team.GetDefenders();
        }
        else if (position == PlayerPosition.STK)
        {
            return entity.Team.GetMidfielders();
        }
        else
        {
            return new List<PlayerEntity>();
        }
    }

    /// <summary>
    /// A box across the full pitch width, centred at x 0 and y 0, running along z from this team's
    /// goal to the opponent last defender. Example: a goal at z -50 and a defender at z 20 give
    /// centre z -15 and z size 70.
    /// </summary>
    public static Bounds GetTeamZonalArea(PlayerEntity entity)
    {
        var opponentTeam = Simulation.Instance.GetOpponentTeam(entity);
        var opponentLastDefender = opponentTeam.LastDefender;
        var opponentPosition = opponentLastDefender.transform.position;
        var entityPosition = entity.Team.GoalPosition;
        var teamMiddleMarker = Vector3.Lerp(opponentLastDefender.transform.position, entity.Team.GoalPosition, 0.5f);
        var extent = Mathf.Abs(opponentPosition.z - entityPosition.z);

        teamMiddleMarker = new Vector3(0f, 0f, teamMiddleMarker.z);

        return new Bounds(teamMiddleMarker, new Vector3(entity.Pitch.Bounds.size.x, 0f, extent));
    }

    /// <summary>
    /// Half the absolute 2D cross product of two edges. Example: (0,0), (4,0) and (0,3) give (4*3 -
    /// 0*0) * 0.5 = 6.
    /// </summary>
    private static float TriangleArea(float dX0, float dY0, float dX1, float dY1, float dX2, float dY2)
    {
        float dArea = ((dX1 - dX0) * (dY2 - dY0) - (dX2 - dX0) * (dY1 - dY0)) * 0.5f;

        return dArea > 0.0 ? dArea : -dArea;
    }

    /// <summary>
    /// Shoelace formula over the x and y components, closing the polygon by wrapping the last point
    /// to the first; an empty list gives 0.
    /// </summary>
    private float PolygonArea(List<Vector3> points)
    {
        float sum = 0.0f;

        for (int i = 0; i < points.Count; i++)
        {
            int j = (i + 1) % points.Count;
            sum += points[i].x * points[j].y;
            sum -= points[i].y * points[j].x;
        }

        sum *= 0.5f;

        return sum < 0.0 ? -sum : sum;
    }

    /// <summary>
    /// Results are appended, so callers clear the lists first. Uses x and z of positions, and each
    /// triangle is added 6 times, once per ordering; 10 outfield players give 720 entries.
    /// </summary>
    public static void ComputeTriangleMidpoints(TeamEntity team, ref List<Vector3> triangleCentres, ref List<float> triangleAreas)
    {
        foreach (var p0 in team.Players)
        {
            if (p0.IsGKP)
            {
                continue;
            }

            foreach (var p1 in team.Players)
            {
                if (p1 == p0 || p1.IsGKP)
                {
                    continue;
                }

                foreach (var p2 in team.Players)
                {
                    if (p2 == p0 || p2 == p1 || p2.IsGKP)
                    {
                        continue;
                    }

                    var area = TriangleArea(p0.transform.position.x, p0.transform.position.z, p1.transform.position.x, p1.transform.position.z, p2.transform.position.x, p2.transform.position.z);
                    // The centre averages the full positions, y included.
                    triangleCentres.Add((p0.transform.position + p1.transform.position + p2.transform.position) / 3);
                    triangleAreas.Add(area);
                }
            }
        }
    }

    public override void OnAnimationEvent(string ev, PlayerEntity entity)
    {
        if (ev == "turnEnd")
        {
            m_waitForTurn = false;
        }
    }

    public override void Exit(PlayerEntity entity)
    {
        Debug.Log(string.Format("Exit -> [{0}]-[{1}] StateOffTheBall", entity.Team.Id, entity.PitchPosition));
    }
}
