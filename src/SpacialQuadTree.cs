/*
 * Divides a football pitch, with x running across and z along its length, into axis-aligned Bounds
 * regions, and computes shifted formation targets for players. Update rebuilds two static
 * collections on each call. UpdateTeamSpaceBounds slices the attacking team's space into left and
 * right strips between players sorted by z. UpdateDefenseQuads gives each defending outfield
 * player a zone bounded by midpoints to neighbouring teammates. ComputeGridBoundsSpacials cuts an
 * area into a 3x3 grid, clips the strips into each cell and measures distances, and
 * ScoreAreaBoundsGridSpace and ScoreGridSpace then rank cells by nearest-opponent distance.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class SpacialQuadTree
{
    /// <summary>
    /// Holds the strips built by UpdateTeamSpaceBounds in ascending z order. Each player adds two
    /// entries, the left strip at an even index and the right strip at the next odd index, and a
    /// final pair runs to the pitch's +z edge. Eleven players give 24 entries, matching the initial
    /// capacity. The list is cleared and refilled on each rebuild, so anything holding it sees the
    /// newest contents.
    /// </summary>
    static readonly List<Bounds> m_teamBoundsList = new List<Bounds>(24);
    /// <summary>
    /// Maps each defender, midfielder and striker of the defending team to its zone. It is cleared
    /// at the start of UpdateDefenseQuads, so Add never meets a key left over from an earlier call.
    /// </summary>
    static readonly Dictionary<PlayerEntity, SpacialDefenseQuad> m_defenseBoundsList = new Dictionary<PlayerEntity, SpacialDefenseQuad>(10);

    public float STK_MID_SPACIAL_DIST = -1;
    public float MID_DEF_SPACIAL_DIST = -1;

    public SpacialQuadTree()
    {

    }

    public List<PlayerEntity> GetAdjacientPlayersAhead(PlayerEntity entity)
    {
        Vector3 pos = Simulation.Instance.GetPlayerFormationPosition(entity, false);
        return null;
    }

    /// <summary>
    /// Both properties return the shared static instances themselves, so callers see later
    /// rebuilds, and any change a caller makes affects every other reader.
    /// </summary>
    public static List<Bounds> TeamBoundsList { get { return m_teamBoundsList; } }
    public static Dictionary<PlayerEntity, SpacialDefenseQuad> DefenseBoundsList { get { return m_defenseBoundsList; } }

    /// <summary>
    /// Returns a flat box centred on x = 0 that spans in z from the ball to the team's goal. Its x
    /// size is the pitch's x extent, so it covers half the pitch width around the centre line.
    /// Example: ball z 10 and goal z -50 give centre z -20 and size z 60, so the box runs from -50
    /// to 10.
    /// </summary>
    public static Bounds GetBallToGoalZonalArea(Ball ball, TeamEntity team)
    {
        Vector3 ballPosition = ball.transform.position;

        // Clamps the ball's z to the pitch's z range on the side it is on and flattens y. A ball
        // at exactly z 0 skips both branches, which does not matter because only z of the result
        // is used.
        if (ballPosition.z < 0.0f)
            ballPosition = new Vector3(ballPosition.x, 0.0f, Mathf.Max(ballPosition.z, ball.Pitch.Bounds.min.z));
        else if (ballPosition.z > 0.0f)
            ballPosition = new Vector3(ballPosition.x, 0.0f, Mathf.Min(ballPosition.z, ball.Pitch.Bounds.max.z));

        Vector3 goalPosition = team.GoalPosition;
        Vector3 middle = Vector3.Lerp(ballPosition, goalPosition, 0.5f);
        // Only z enters the distance, so it equals |ball z - goal z| whatever the x offsets are.
        float distBallGoal = Vector3.Distance(new Vector3(0.0f, 0.0f, ballPosition.z), new Vector3(0.0f, 0.0f, goalPosition.z));

        middle = new Vector3(0.0f, 0.0f, middle.z);
        return new Bounds(middle,
            new Vector3(ball.Pitch.Bounds.extents.x, 0.0f, distBallGoal));
    }

    /// <summary>
    /// Clears the caller's dictionary and refills it with one target per player. A Host team gets
    /// attacking positions and any other side gets defensive ones, each chosen from the position
    /// type of the player's pitch number. Add throws if a player appears twice in entity.Players.
    /// </summary>
    public static void GetEntityFormationPositionsRelative(TeamEntity entity, ref Dictionary<PlayerEntity, Vector3> list)
    {
        list.Clear();

        if (entity.Side == TeamSide.Host)
        {
            foreach (PlayerEntity player in entity.Players)
            {
                PlayerPosition position = entity.FormationData.GetPositionFromNumber(player.PitchPosition);
                Vector3 p = GetDynamicPlayerFormationATTPosition(player, position);

                list.Add(player, p);
            }
        }
        else
        {
            foreach (PlayerEntity player in entity.Players)
            {
                PlayerPosition position = entity.FormationData.GetPositionFromNumber(player.PitchPosition);
                Vector3 p = GetDynamicPlayerFormationDEFPosition(player, position);

                list.Add(player, p);
            }
        }
    }

    /// <summary>
    /// Builds an attacking target: the formation position plus a ball-side x shift, with z measured
    /// from the opponent's last defender. A team whose goal is at negative z uses Min with negative
    /// yard lines, and the other branch mirrors this with Max. Park-the-bus defenders are held at
    /// or behind the state's DEF line, further back by Width for bottom-line players. Other DEF
    /// players are held at or behind GetDefensiveLineMax's point.
    /// </summary>
    public static Vector3 GetDynamicPlayerFormationATTPosition(PlayerEntity entity, PlayerPosition playerPosition)
    {
        Dictionary<PlayerEntity, Vector3> formationPositions = Simulation.Instance.GetPlayerFormationPositions(entity.Team, true);
        Vector3 position = Simulation.Instance.GetPlayerFormationPosition(entity, true);
        position.y = 0.0f;

        // Formation z is added to this player's z, so the whole attacking shape moves with the
        // opponent's deepest defender.
        PlayerEntity opponentLastDefender = Simulation.Instance.GetOpponentTeam(entity).LastDefender;
        position.x += GetWidePlayerBallScaleFactor(entity, formationPositions);

        if (entity.Team.GoalPosition.z < 0.0f)
        {
            Vector3 p = new Vector3(position.x, 0.0f, position.z + opponentLastDefender.transform.position.z);
            // Compares the exact state type, so a subclass of StateTeamParkTheBus takes the DEF or
            // default branch instead.
            if (entity.Team.CurrentState.GetType() == typeof(StateTeamParkTheBus) &&
                StateTeamParkTheBus.IsPlayerDEFParkTheBus(entity))
            {
                if (StateTeamParkTheBus.GetBottomLineDEFFPlayers(entity.Team).Contains(entity))
                    p.z = Mathf.Min(p.z, entity.Pitch.YardsToUnits(-(StateTeamParkTheBus.DEFLine +
                        StateTeamParkTheBus.Width)));
                else
                    p.z = Mathf.Min(p.z, entity.Pitch.YardsToUnits(-StateTeamParkTheBus.DEFLine));
            }
            else if (playerPosition == PlayerPosition.DEF)
            {
                // GetDefensiveLineMax returns either the zero vector or a point a threshold number
                // of yards into one half. A DEF player's z is therefore capped at the halfway line
                // or at that point.
                Vector3 fallback = GetDefensiveLineMax(entity.Team, Simulation.Instance.GetOpponentTeam(entity), entity.Pitch);
                if (p.z > fallback.z)
                    p.z = fallback.z;
            }

            return p;
        }

        // Mirror of the branch above for a goal at z >= 0. Caps use Max and positive yard lines,
        // and a goal at exactly z 0 lands here.
        Vector3 pm = new Vector3(position.x, 0.0f, position.z + opponentLastDefender.transform.position.z);
        if (entity.Team.CurrentState.GetType() == typeof(StateTeamParkTheBus) &&
            StateTeamParkTheBus.IsPlayerDEFParkTheBus(entity))
        {
            if (StateTeamParkTheBus.GetBottomLineDEFFPlayers(entity.Team).Contains(entity))
                pm.z = Mathf.Max(pm.z, entity.Pitch.YardsToUnits(StateTeamParkTheBus.DEFLine +
                    StateTeamParkTheBus.Width));
            else
                pm.z = Mathf.Max(pm.z, entity.Pitch.YardsToUnits(StateTeamParkTheBus.DEFLine));
        }
        else if (playerPosition == PlayerPosition.DEF)
        {
            Vector3 fallback = GetDefensiveLineMax(entity.Team, Simulation.Instance.GetOpponentTeam(entity), entity.Pitch);
            if (pm.z < fallback.z)
                pm.z = fallback.z;
        }

        return pm;
    }

    /// <summary>
    /// Returns an x shift that slides the team toward the ball's side, by up to the width left
    /// beyond its widest outfield player. It returns 0 while the simulation is paused. Example:
    /// pitch max x 34, widest outfield |x| 24 and ball x 17 give (34 - 24) * 0.5 = 5.
    /// </summary>
    public static float GetWidePlayerBallScaleFactor(PlayerEntity entity, Dictionary<PlayerEntity, Vector3> formationPositions)
    {
        if (Simulation.Instance.IsPaused)
            return 0.0f;

        // With no outfield entries, FirstOrDefault yields a default pair whose Value is
        // Vector3.zero, so the spare width becomes the full max x.
        var maxTeamPosition = formationPositions
            .Where(p => p.Key.IsGKP.Equals(false))
            .OrderByDescending(p => Mathf.Abs(p.Value.x)).FirstOrDefault();
        float unitedMaxX = entity.Pitch.Bounds.max.x - Mathf.Abs(maxTeamPosition.Value.x);
        // Ball x as a fraction of the half-width, clamped to [-1, 1] so a ball past the touchline
        // cannot exceed the full spare width. A ball at x exactly 0 gives 0.
        float ballSide = entity.Ball.transform.position.x / entity.Pitch.Bounds.max.x;

        if (ballSide > 0.0f)
            ballSide = Mathf.Min(1.0f, ballSide);
        else
            ballSide = Mathf.Max(-1.0f, ballSide);

        return unitedMaxX * ballSide;
    }

    /// <summary>
    /// Builds a defensive target. The formation block is pushed toward the goal's end by the spare
    /// depth behind the deepest outfield player, then pulled back by half the ball-to-goal length.
    /// It is kept at least 10 yards inside the pitch edge at the goal's end. Strikers also slide
    /// toward the ball side, and outside the opponent half x is narrowed toward the centre the
    /// further the player sits from z 0.
    /// </summary>
    public static Vector3 GetDynamicPlayerFormationDEFPosition(PlayerEntity entity, PlayerPosition playerPosition)
    {
        Dictionary<PlayerEntity, Vector3> formationPositions = Simulation.Instance.GetPlayerFormationPositions(entity.Team, true);
        Vector3 position = Simulation.Instance.GetPlayerFormationPosition(entity, true);
        position.y = 0.0f;

        var maxTeamPosition = formationPositions
            .Where(p => p.Key.IsGKP.Equals(false))
            .OrderByDescending(p => Mathf.Abs(p.Value.z)).FirstOrDefault();
        // Spare depth between the pitch's z edge and the outfield player furthest from z 0.
        float unitedMaxZ = entity.Pitch.Bounds.max.z - Mathf.Abs(maxTeamPosition.Value.z);

        Bounds bounds = GetBallToGoalZonalArea(entity.Ball, entity.Team);

        if (entity.PlayerPositionType == PlayerPosition.STK)
            position.x += GetWidePlayerBallScaleFactor(entity, formationPositions);

        if (entity.Team.GoalPosition.z > 0.0f)
        {
            position.z += unitedMaxZ;
            // bounds.size.z is |ball z - goal z|, so subtracting half of it moves the block
            // halfway from its goal toward the ball.
            position.z -= bounds.size.z * 0.5f;
            position.z = Mathf.Min(position.z, entity.Pitch.Bounds.max.z - entity.Pitch.YardsToUnits(10.0f));

            // Narrowing factor = (|z| / max z) * 2 * (max x - half goal width) / pitch width.
            // Example: max x 30, width 60, goal 6 and z 25 of 50 give 0.5 * 0.9 = 0.45, so x is
            // scaled by 0.55.
            if (!IsEntityInOpponentHalf(entity.Team.GoalPosition, position))
            {
                float normalizedGoalWidthX = (entity.Pitch.Bounds.max.x - entity.Pitch.GoalSize * 0.5f) / entity.Pitch.Bounds.size.x;
                float normalizedLengthZ = Mathf.Abs(position.z) / entity.Pitch.Bounds.max.z;
                float weightFactor = normalizedLengthZ * normalizedGoalWidthX * 2.0f;

                position.x = position.x * (1.0f - weightFactor);
                return new Vector3(position.x, 0.0f, position.z);
            }
            
            return new Vector3(position.x, 0.0f, position.z);
        }

        // Mirror for a goal at z <= 0. The push goes toward -z and the floor is 10 yards above the
        // pitch's min z.
        position.z -= unitedMaxZ;
        position.z += bounds.size.z * 0.5f;
        position.z = Mathf.Max(position.z, entity.Pitch.Bounds.min.z + entity.Pitch.YardsToUnits(10.0f));
        if (!IsEntityInOpponentHalf(entity.Team.GoalPosition, position))
        {
            float normalizedGoalWidthX = (entity.Pitch.Bounds.max.x - entity.Pitch.GoalSize * 0.5f) / entity.Pitch.Bounds.size.x;
            float normalizedLengthZ = Mathf.Abs(position.z) / entity.Pitch.Bounds.max.z;
            float weightFactor = normalizedLengthZ * normalizedGoalWidthX * 2.0f;

            position.x = position.x * (1.0f - weightFactor);
            return new Vector3(position.x, 0.0f, position.z);
        }

        return new Vector3(position.x, 0.0f, position.z);
    }

    /// <summary>
    /// Treats the half opposite the goal's sign as the opponent half, and z = 0 as part of neither
    /// half. A goal at exactly z 0 counts +z as the opponent half.
    /// </summary>
    public static bool IsEntityInOpponentHalf(Vector3 goalPosition, Vector3 position)
    {
        if (goalPosition.z > 0.0f)
        {
            if (position.z < 0.0f)
                return true;

            return false;
        }

        if (position.z > 0.0f)
            return true;

        return false;
    }

    /// <summary>
    /// Compares angles measured from the +x goal post d: a is the point at the pitch's +x extent on
    /// z 0. Returns true when the direction from the post to the player is closer to the team
    /// goal's forward axis than the direction from the post to a, judged by comparing cosines. A
    /// player standing on the post gives a zero direction and a cosine of 0.
    /// </summary>
    public static bool IsEntityOutsideFunnel(PlayerEntity entity, Vector3 goalPosition)
    {
        Vector3 a = new Vector3(entity.Pitch.Bounds.extents.x, 0.0f, 0.0f);
        Vector3 d = goalPosition + new Vector3(entity.Pitch.GoalSize * 0.5f, 0.0f, 0.0f);
        Vector3 ad = (a - d).normalized;

        Vector3 pVec = (entity.transform.position - d).normalized;
        float w = Vector3.Dot(entity.Team.GoalTransform.forward, ad);
        float wwitch = Vector3.Dot(entity.Team.GoalTransform.forward, pVec);

        return wwitch > w;
    }

    /// <summary>
    /// Returns where the defensive line may advance. The zero vector, the halfway line, is returned
    /// when validOpponentsInRegion is true and any opponent is past the last defender or below the
    /// threshold point. Otherwise the threshold point, opponentHalfThresYards past halfway, is
    /// returned. With validOpponentsInRegion false both checks are ignored. Example: default 5
    /// yards, opponent goal at +z and no opponent below z = 5 yards give (0, 0, 5 yards).
    /// </summary>
    public static Vector3 GetDefensiveLineMax(TeamEntity team, TeamEntity opponentTeam, Pitch pitch, int opponentHalfThresYards = 5, bool validOpponentsInRegion = true)
    {
        PlayerEntity lastDefender = team.LastDefender;

        // Defines where to stand when no opponents are in the attacking region
        if (team.OpponentGoalPosition.z > 0.0f)
        {
            // With the opponent goal at +z, opponents with lower z than the last defender are
            // further from that goal than he is.
            bool anyOpponentsInHalf = opponentTeam.Players.Any(p => p.transform.position.z < lastDefender.transform.position.z);
            if (anyOpponentsInHalf && validOpponentsInRegion)
                return Vector3.zero;

            float unitsOpponentRegion = pitch.YardsToUnits(opponentHalfThresYards);
            bool anyOpponentsInRegion = opponentTeam.Players.Any(p => p.transform.position.z < unitsOpponentRegion);
            if (anyOpponentsInRegion && validOpponentsInRegion)
                return Vector3.zero;

            return new Vector3(0.0f, 0.0f, unitsOpponentRegion);
        }

        // -z opponent goal dir
        bool anyOpponentsInHalf2 = opponentTeam.Players.Any(p => p.transform.position.z > lastDefender.transform.position.z);
        // Mirror for an opponent goal at z <= 0: the checks use greater z and the threshold point
        // is negated.
        if (anyOpponentsInHalf2 && validOpponentsInRegion)
            return Vector3.zero;

        float unitsOpponentRegion2 = pitch.YardsToUnits(opponentHalfThresYards);
        bool anyOpponentsInRegion2 = opponentTeam.Players.Any(p => p.transform.position.z > -unitsOpponentRegion2);
        if (anyOpponentsInRegion2 && validOpponentsInRegion)
            return Vector3.zero;

        return new Vector3(0.0f, 0.0f, -unitsOpponentRegion2);
    }

    /// <summary>
    /// Returns the z where the next band starts. That is the top z edge of the last strip added,
    /// which equals the previous player's z, or the pitch's -z extent for the first player.
    /// </summary>
    static float GetBoundsMinZ(PlayerEntity entity, List<Bounds> boundsList)
    {
        if (boundsList.Count == 0)
            return -entity.Pitch.Bounds.extents.z;

        var bound = boundsList[boundsList.Count - 1];
        return bound.center.z + bound.extents.z;
    }

    /// <summary>
    /// Returns the z where entity's band ends: the next player's z in the list, or the pitch's +z
    /// extent when entity is last. UpdateTeamSpaceBounds calls it only for the last player. Last()
    /// throws on an empty list.
    /// </summary>
    static float GetBoundsMaxZ(PlayerEntity entity, List<PlayerEntity> players)
    {
        if (players.Last() == entity)
            return entity.Pitch.Bounds.extents.z;

        int idx = players.IndexOf(entity);
        var pl = players.ElementAt(idx + 1);

        return pl.transform.position.z;
    }

    /// <summary>
    /// Instance overload: keeps the strips whose boxes overlap bounds, in list order.
    /// </summary>
    public List<Bounds> QueryTeamSpaceBounds(Bounds bounds, List<Bounds> boundsList)
    {
        return boundsList.Where(b => b.Intersects(bounds)).ToList();
    }

    /// <summary>
    /// Static overload: keeps the strips that contain pos, in list order.
    /// </summary>
    public static List<Bounds> QueryTeamSpaceBounds(Vector3 pos, List<Bounds> boundsList)
    {
        return boundsList.Where(b => b.Contains(pos)).ToList();
    }

    /// <summary>
    /// Returns the opponents of entity whose current position lies in at least one of the given
    /// bounds, in team order.
    /// </summary>
    public List<PlayerEntity> GetOpponentsInBounds(PlayerEntity entity, List<Bounds> boundsList)
    {
        TeamEntity opponentTeam = Simulation.Instance.GetOpponentTeam(entity);
        return opponentTeam.Players.Where(p => boundsList.Any(b => b.Contains(p.transform.position))).ToList();
    }

    /// <summary>
    /// Returns if the new bounds is valid / any opponents intersect bounds
    /// </summary>
    public bool IsBoundsExpandValid(Bounds bounds, List<PlayerEntity> players)
    {
        // An empty region counts as invalid. QueryBoundsExpanded reverts any growth step that
        // fails this test.
        return players.Any(p => bounds.Contains(p.transform.position));
    }

    /// <summary>
    /// Writes the width-to-depth ratio and the product of the half-sizes, which is a quarter of the
    /// box's area. A zero z extent gives an infinite or NaN ratio.
    /// </summary>
    public void GetBoundsParams(ref float ratio, ref float area, Bounds bounds)
    {
        ratio = bounds.extents.x / bounds.extents.z;
        area = bounds.extents.x * bounds.extents.z;
    }

    /// <summary>
    /// Grows bounds by encapsulating corner points derived from strips on the same side. It steps
    /// two entries at a time because strips are stored in left/right pairs. A step is kept only
    /// while the grown box still contains at least one of players; the first failing step reverts
    /// to the previous box and stops. A step whose corner leaves areaBounds is replaced by a corner
    /// derived from the area's top edge, tried once, and ends that loop.
    /// </summary>
    public Bounds QueryBoundsExpanded(Bounds areaBounds, Bounds bounds, List<Bounds> boundsList, List<PlayerEntity> players)
    {
        // IndexOf compares Bounds by value and returns -1 when absent. That starts the forward
        // loop at index 1 and skips the backward loop.
        int indexDist = boundsList.IndexOf(bounds);
        // Bounds is a struct, so lastBounds is a snapshot that Encapsulate on retBounds leaves
        // unchanged, and a failed step is undone by assignment.
        Bounds lastBounds = bounds;
        Bounds retBounds = lastBounds;

        for (int i = indexDist + 2; i < boundsList.Count; i += 2)
        {
            Bounds b = boundsList.ElementAt(i);

            Vector3 maxCornerVec = bounds.center + bounds.extents;
            // The corner keeps the original box's max x and sets z to its max z plus the strip's
            // top edge. Example: max z 10 and a strip centred at 20 with extent 5 give 35.
            Vector3 maxBoundsCorner = new Vector3(maxCornerVec.x, 0.0f, maxCornerVec.z + b.center.z + b.extents.z);

            if (areaBounds.Contains(maxBoundsCorner) == false)
            {
                // Falls back to the original max z plus the area's top edge. The growth is kept if
                // players remain inside, and the loop ends either way.
                maxBoundsCorner = new Vector3(maxCornerVec.x, 0.0f, maxCornerVec.z + areaBounds.center.z + areaBounds.extents.z);
                retBounds.Encapsulate(maxBoundsCorner);

                if (IsBoundsExpandValid(retBounds, players) == false)
                    retBounds = lastBounds;

                break;
            }

            retBounds.Encapsulate(maxBoundsCorner);

            if (IsBoundsExpandValid(retBounds, players) == false)
            {
                retBounds = lastBounds;
                break;
            }

            lastBounds = retBounds;
        }

        // go the other way
        for (int i = indexDist - 2; i > 0; i -= 2)
        {
            // The backward pass continues from the forward result and uses each strip's bottom
            // edge. It stops before index 0 because its condition is i > 0.
            Bounds b = boundsList.ElementAt(i);

            Vector3 maxCornerVec = bounds.center + bounds.extents;
            Vector3 maxBoundsCorner = new Vector3(maxCornerVec.x, 0.0f, maxCornerVec.z + b.center.z - b.extents.z);

            if (areaBounds.Contains(maxBoundsCorner) == false)
            {
                maxBoundsCorner = new Vector3(maxCornerVec.x, 0.0f, maxCornerVec.z + areaBounds.center.z + areaBounds.extents.z);
                retBounds.Encapsulate(maxBoundsCorner);

                if (IsBoundsExpandValid(retBounds, players) == false)
                    retBounds = lastBounds;

                break;
            }

            retBounds.Encapsulate(maxBoundsCorner);

            if (IsBoundsExpandValid(retBounds, players) == false)
            {
                retBounds = lastBounds;
                break;
            }

            lastBounds = retBounds;
        }


        return retBounds;
    }

    /// <summary>
    /// Takes the first quad of every non-empty cell and returns the one with the largest
    /// nearest-opponent distance, or the default when all cells are empty. It only reads each
    /// cell's first entry, so running ScoreAreaBoundsGridSpace first makes that entry the cell's
    /// best.
    /// </summary>
    public static SpacialQuad ScoreGridSpace(TeamEntity opponentTeam, Dictionary<int, List<SpacialQuad>> gridBoundsDict)
    {
        var firstInGridBounds = from a in gridBoundsDict
                where a.Value.Count > 0
                select a.Value.FirstOrDefault();

        List<SpacialQuad> scoredBounds = firstInGridBounds.OrderByDescending(p => p.m_opponentMiniumDistance).ToList();
        return scoredBounds.FirstOrDefault();
    }

    /// <summary>
    /// Finds the nearest member of playersOfType on one side of entity, by formation position,
    /// measured on that side's axis only, and excludes entity itself. For a goal at positive z,
    /// right means lower x, front lower z and behind higher z; any other goal reverses each.
    /// Returns null when no candidate lies on that side or eSpace matches none of the four cases. A
    /// player missing from formationDictionary makes the indexer throw.
    /// </summary>
    static PlayerEntity GetAdajentPlayerOfType(PlayerEntity entity, List<PlayerEntity> playersOfType, Dictionary<PlayerEntity, Vector3> formationDictionary, PlayerQuadSpace eSpace)
    {
        Vector3 position = formationDictionary[entity];

        if (eSpace == PlayerQuadSpace.eRight)
        {
            if (entity.Team.GoalPosition.z > 0.0f)
                return playersOfType
                .Where(p => formationDictionary[p].x < position.x && entity != p)
                .OrderBy(e => Mathf.Abs(formationDictionary[e].x - position.x)).FirstOrDefault();
            
            return playersOfType
                .Where(p => formationDictionary[p].x > position.x && entity != p)
                .OrderBy(e => Mathf.Abs(formationDictionary[e].x - position.x)).FirstOrDefault();
        }
        else if (eSpace == PlayerQuadSpace.eLeft)
        {
            if (entity.Team.GoalPosition.z > 0.0f)
                return playersOfType
                .Where(p => formationDictionary[p].x > position.x && entity != p)
                .OrderBy(e => Mathf.Abs(formationDictionary[e].x - position.x)).FirstOrDefault();

            return playersOfType
                .Where(p => formationDictionary[p].x < position.x && entity != p)
                .OrderBy(e => Mathf.Abs(formationDictionary[e].x - position.x)).FirstOrDefault();

        }
        else
        {
            if (entity.Team.GoalPosition.z > 0.0f)
            {
                if (eSpace == PlayerQuadSpace.eFront)
                {
                    PlayerEntity front = playersOfType
                    .Where(p => formationDictionary[p].z < position.z && entity != p)
                    .OrderBy(e => Mathf.Abs(formationDictionary[e].z - position.z)).FirstOrDefault();

                    return front;
                }
                else if (eSpace == PlayerQuadSpace.eBehind)
                {
                    PlayerEntity behind = playersOfType
                    .Where(p => formationDictionary[p].z > position.z && entity != p)
                    .OrderBy(e => Mathf.Abs(formationDictionary[e].z - position.z)).FirstOrDefault();

                    return behind;
                }
            }
            else
            {
                if (eSpace == PlayerQuadSpace.eFront)
                {
                    PlayerEntity front = playersOfType
                    .Where(p => formationDictionary[p].z > position.z && entity != p)
                    .OrderBy(e => Mathf.Abs(formationDictionary[e].z - position.z)).FirstOrDefault();

                    return front;
                }
                else if (eSpace == PlayerQuadSpace.eBehind)
                {
                    PlayerEntity behind = playersOfType
                    .Where(p => formationDictionary[p].z < position.z && entity != p)
                    .OrderBy(e => Mathf.Abs(formationDictionary[e].z - position.z)).FirstOrDefault();

                    return behind;
                }
            }
        }
       
        return null;
    }
    
    /// <summary>
    /// Rebuilds the attacking team's strips, then the defending team's zones. Each step clears only
    /// its own static collection.
    /// </summary>
    public static void Update(TeamEntity attTeam, TeamEntity defTeam)
    {
        UpdateTeamSpaceBounds(attTeam);
        UpdateDefenseQuads(defTeam);
    }

    /// <summary>
    /// Rebuilds one zone per defender, midfielder and striker from block-shifted formation
    /// positions, and returns the shared dictionary. A zone's x edges are midpoints to the nearest
    /// same-line neighbours, or a pitch side for an outermost player. Its z edges are midpoints to
    /// the nearest player of the adjacent line, or the pitch edge behind defenders and ahead of
    /// strikers.
    /// </summary>
    public static Dictionary<PlayerEntity, SpacialDefenseQuad> UpdateDefenseQuads(TeamEntity team)
    {
        m_defenseBoundsList.Clear();
        Dictionary<PlayerEntity, Vector3> formationPositions = Simulation.Instance.GetPlayerFormationPositions(team, false);
        var maxTeamPosition = formationPositions
                .Where(p => p.Key.IsGKP.Equals(false))
                .OrderByDescending(p => Mathf.Abs(p.Value.z)).FirstOrDefault();

        // Spare depth between the pitch edge and the outfield player furthest in |z|. Key is null
        // when there is no outfield entry, and reading its Pitch then throws.
        float behindDEFArea = maxTeamPosition.Key.Pitch.Bounds.max.z - Mathf.Abs(maxTeamPosition.Value.z);
        Bounds bounds = GetBallToGoalZonalArea(maxTeamPosition.Key.Ball, team);
        // Half the ball-to-goal length, along the goal's forward axis.
        Vector3 defensiveLine = bounds.size.z * 0.5f * team.GoalTransform.forward;

        // Each formation position moves by the spare depth against the goal's forward axis and by
        // half the ball-to-goal length along it. Every neighbour lookup and zone below uses these
        // moved positions.
        formationPositions = formationPositions.ToDictionary(kvp => kvp.Key,
            kvp => kvp.Value + (-team.GoalTransform.forward *
            behindDEFArea) + defensiveLine);

        List<PlayerEntity> defenders = team.GetDefenders();
        List<PlayerEntity> midfielders = team.GetMidfielders();
        List<PlayerEntity> strikers = team.GetStrikers();

        foreach (PlayerEntity p in defenders)
        {
            SpacialDefenseQuad quad = new SpacialDefenseQuad();
            Vector3 formationPosition = formationPositions[p];

            PlayerEntity left = GetAdajentPlayerOfType(p, defenders, formationPositions, PlayerQuadSpace.eLeft);
            PlayerEntity right = GetAdajentPlayerOfType(p, defenders, formationPositions, PlayerQuadSpace.eRight);
            PlayerEntity front = GetAdajentPlayerOfType(p, midfielders, formationPositions, PlayerQuadSpace.eFront);

            float minX, maxX, maxZ, minZ;
            // Outermost defender on the left: its outer x edge is the pitch side chosen by the
            // goal's sign, and its inner edge is the midpoint to its right neighbour. right and
            // front are indexed directly, so this needs a right neighbour and a midfielder in
            // front; a null key makes the dictionary indexer throw.
            if (left == null)
            {
                maxX = p.Team.GoalPosition.z > 0.0f ? p.Pitch.Bounds.max.x : p.Pitch.Bounds.min.x;
                minX = Mathf.Lerp(formationPosition.x, formationPositions[right].x, 0.5f);

                // In all three x cases, defender zones run from the pitch's z edge at the goal's
                // end to halfway toward the front midfielder.
                if (p.Team.GoalPosition.z > 0.0f)
                {
                    maxZ = p.Pitch.Bounds.max.z;
                    minZ = Mathf.Lerp(formationPosition.z, formationPositions[front].z, 0.5f);
                }
                else
                {
                    maxZ = Mathf.Lerp(formationPosition.z, formationPositions[front].z, 0.5f);
                    minZ = p.Pitch.Bounds.min.z;
                }
            }
            else if (right == null)
            {
                maxX = p.Team.GoalPosition.z > 0.0f ? p.Pitch.Bounds.min.x : p.Pitch.Bounds.max.x;
                minX = Mathf.Lerp(formationPosition.x, formationPositions[left].x, 0.5f);

                if (p.Team.GoalPosition.z > 0.0f)
                {
                    maxZ = p.Pitch.Bounds.max.z;
                    minZ = Mathf.Lerp(formationPosition.z, formationPositions[front].z, 0.5f);
                }
                else
                {
                    maxZ = Mathf.Lerp(formationPosition.z, formationPositions[front].z, 0.5f);
                    minZ = p.Pitch.Bounds.min.z;
                }
            }
            else
            {
                maxX = Mathf.Lerp(formationPosition.x, formationPositions[right].x, 0.5f);
                minX = Mathf.Lerp(formationPosition.x, formationPositions[left].x, 0.5f);

                if (p.Team.GoalPosition.z > 0.0f)
                {
                    maxZ = p.Pitch.Bounds.max.z;
                    minZ = Mathf.Lerp(formationPosition.z, formationPositions[front].z, 0.5f);
                }
                else
                {
                    maxZ = Mathf.Lerp(formationPosition.z, formationPositions[front].z, 0.5f);
                    minZ = p.Pitch.Bounds.min.z;
                }
            }

            // maxX and minX are not ordered, so the centre is their mean and the size is their
            // absolute difference. Example for a goal at +z: a defender at x 20 with a right
            // neighbour at 10 and pitch max x 34 gives minX 15, maxX 34, centre 24.5 and size 19.
            Bounds b = new Bounds(new Vector3((maxX + minX) * 0.5f, 0.0f, (maxZ + minZ) * 0.5f), new Vector3(Mathf.Abs(maxX - minX),
                    0.0f, Mathf.Abs(maxZ - minZ)));

            quad.m_bounds = b;
            m_defenseBoundsList.Add(p, quad);
        }

        // Midfielder zones use the same x rule against other midfielders. In z they span from
        // halfway toward the nearest striker ahead to halfway toward the nearest defender behind;
        // both are indexed directly, so each midfielder needs a striker ahead and a defender
        // behind.
        foreach (PlayerEntity p in midfielders)
        {
            SpacialDefenseQuad quad = new SpacialDefenseQuad();
            Vector3 formationPosition = formationPositions[p];
            
            PlayerEntity left = GetAdajentPlayerOfType(p, midfielders, formationPositions, PlayerQuadSpace.eLeft);
            PlayerEntity right = GetAdajentPlayerOfType(p, midfielders, formationPositions, PlayerQuadSpace.eRight);
            PlayerEntity front = GetAdajentPlayerOfType(p, strikers, formationPositions, PlayerQuadSpace.eFront);
            PlayerEntity behind = GetAdajentPlayerOfType(p, defenders, formationPositions, PlayerQuadSpace.eBehind);

            float minX, maxX, maxZ, minZ;
            if (left == null)
            {
                maxX = p.Team.GoalPosition.z > 0.0f ? p.Pitch.Bounds.max.x : p.Pitch.Bounds.min.x;
                minX = Mathf.Lerp(formationPosition.x, formationPositions[right].x, 0.5f);

                maxZ = Mathf.Lerp(formationPosition.z, formationPositions[behind].z, 0.5f);
                minZ = Mathf.Lerp(formationPosition.z, formationPositions[front].z, 0.5f);
            }
            else if (right == null)
            {
                maxX = p.Team.GoalPosition.z > 0.0f ? p.Pitch.Bounds.min.x : p.Pitch.Bounds.max.x;
                minX = Mathf.Lerp(formationPosition.x, formationPositions[left].x, 0.5f);

                maxZ = Mathf.Lerp(formationPosition.z, formationPositions[behind].z, 0.5f);
                minZ = Mathf.Lerp(formationPosition.z, formationPositions[front].z, 0.5f);
            }
            else
            {
                maxX = Mathf.Lerp(formationPosition.x, formationPositions[right].x, 0.5f);
                minX = Mathf.Lerp(formationPosition.x, formationPositions[left].x, 0.5f);
                
                maxZ = Mathf.Lerp(formationPosition.z, formationPositions[behind].z, 0.5f);
                minZ = Mathf.Lerp(formationPosition.z, formationPositions[front].z, 0.5f);
            }

            Bounds b = new Bounds(new Vector3((maxX + minX) * 0.5f, 0.0f, (maxZ + minZ) * 0.5f), new Vector3(Mathf.Abs(maxX - minX),
                    0.0f, Mathf.Abs(maxZ - minZ)));

            quad.m_bounds = b;
            m_defenseBoundsList.Add(p, quad);
        }

        // Striker zones span in z from halfway toward the nearest midfielder behind to the pitch's
        // z edge opposite the goal. Unlike the other lines, a striker with no neighbour on either
        // side gets the full pitch width.
        foreach (PlayerEntity p in strikers)
        {
            SpacialDefenseQuad quad = new SpacialDefenseQuad();
            Vector3 formationPosition = formationPositions[p];

            PlayerEntity left = GetAdajentPlayerOfType(p, strikers, formationPositions, PlayerQuadSpace.eLeft);
            PlayerEntity right = GetAdajentPlayerOfType(p, strikers, formationPositions, PlayerQuadSpace.eRight);
            PlayerEntity behind = GetAdajentPlayerOfType(p, midfielders, formationPositions, PlayerQuadSpace.eBehind);

            float minX, maxX, maxZ, minZ;
            if (left == null)
            {
                if (p.Team.GoalPosition.z > 0.0f)
                {
                    maxX = p.Pitch.Bounds.max.x;
                    // With no right neighbour either, minX becomes the opposite pitch side.
                    minX = (right != null) ? Mathf.Lerp(formationPosition.x, formationPositions[right].x, 0.5f) : p.Pitch.Bounds.min.x;
                }
                else
                {
                    maxX = p.Pitch.Bounds.min.x;
                    minX = (right != null) ? Mathf.Lerp(formationPosition.x, formationPositions[right].x, 0.5f) : p.Pitch.Bounds.max.x;
                }
                
                if (p.Team.GoalPosition.z > 0.0f)
                {
                    maxZ = p.Pitch.Bounds.min.z;
                    minZ = Mathf.Lerp(formationPosition.z, formationPositions[behind].z, 0.5f);
                }
                else
                {
                    maxZ = Mathf.Lerp(formationPosition.z, formationPositions[behind].z, 0.5f);
                    minZ = p.Pitch.Bounds.max.z;
                }
            }
            else if (right == null)
            {
                if (p.Team.GoalPosition.z > 0.0f)
                {
                    maxX = p.Pitch.Bounds.min.x;
                    minX = (left != null) ? Mathf.Lerp(formationPosition.x, formationPositions[left].x, 0.5f) : p.Pitch.Bounds.max.x;
                }
                else
                {
                    maxX = p.Pitch.Bounds.max.x;
                    minX = (left != null) ? Mathf.Lerp(formationPosition.x, formationPositions[left].x, 0.5f) : p.Pitch.Bounds.min.x;
                }
                
                if (p.Team.GoalPosition.z > 0.0f)
                {
                    maxZ = p.Pitch.Bounds.min.z;
                    minZ = Mathf.Lerp(formationPosition.z, formationPositions[behind].z, 0.5f);
                }
                else
                {
                    maxZ = Mathf.Lerp(formationPosition.z, formationPositions[behind].z, 0.5f);
                    minZ = p.Pitch.Bounds.max.z;
                }
            }
            else
            {
                maxX = Mathf.Lerp(formationPosition.x, formationPositions[right].x, 0.5f);
                minX = Mathf.Lerp(formationPosition.x, formationPositions[left].x, 0.5f);
                
                if (p.Team.GoalPosition.z > 0.0f)
                {
                    maxZ = p.Pitch.Bounds.min.z;
                    minZ = Mathf.Lerp(formationPosition.z, formationPositions[behind].z, 0.5f);
                }
                else
                {
                    maxZ = Mathf.Lerp(formationPosition.z, formationPositions[behind].z, 0.5f);
                    minZ = p.Pitch.Bounds.max.z;
                }
            }

            Bounds b = new Bounds(new Vector3((maxX + minX) * 0.5f, 0.0f, (maxZ + minZ) * 0.5f), new Vector3(Mathf.Abs(maxX - minX),
                    0.0f, Mathf.Abs(maxZ - minZ)));

            quad.m_bounds = b;
            m_defenseBoundsList.Add(p, quad);
        }

        return m_defenseBoundsList;
    }

    /// <summary>
    /// Returns a new dictionary with the same keys, whose lists are copies sorted by
    /// nearest-opponent distance, largest first. The input lists keep their order.
    /// OrderByDescending is stable, so equal distances keep their original order.
    /// </summary>
    public static Dictionary<int, List<SpacialQuad>> ScoreAreaBoundsGridSpace(TeamEntity opponentTeam, Dictionary<int, List<SpacialQuad>> boundsList)
    {
        Dictionary<int, List<SpacialQuad>> list = new Dictionary<int, List<SpacialQuad>>();
        foreach (KeyValuePair<int, List<SpacialQuad>> dictEntry in boundsList)
        {
            List<SpacialQuad> scoredQuads = dictEntry.Value.OrderByDescending(q => q.m_opponentMiniumDistance).ToList();
            list.Add(dictEntry.Key, scoredQuads);
        }

        return list;
    }

    /// <summary>
    /// Returns the nearest player of team to position by straight-line distance, or null for a team
    /// without players.
    /// </summary>
    static PlayerEntity CalculateClosestPlayer(Vector3 position, TeamEntity team)
    {
        IOrderedEnumerable<PlayerEntity> hList = team.Players.OrderBy(p => Vector3.Distance(p.transform.position, position));
        return hList.FirstOrDefault();
    }

    /// <summary>
    /// Splits bounds into a 3x3 grid of equal cells. It maps each cell index to the scored, clipped
    /// strips that overlap that cell. Keys run 0 to 8 with x varying fastest, so key = row * 3 +
    /// column, counted from the minimum corner.
    /// </summary>
    public static Dictionary<int, List<SpacialQuad>> ComputeGridBoundsSpacials(PlayerEntity entity, List<Bounds> boundsList, Bounds bounds)
    {
        Dictionary<int, List<SpacialQuad>> dictionary = new Dictionary<int, List<SpacialQuad>>();

        Vector3 r = bounds.center - bounds.extents;
        Vector3 l = bounds.center + bounds.extents;
        Vector3 dimension = (bounds.size / 3.0f);
        Vector3 dOff = (dimension * 0.5f);
        // sPt is the centre of the minimum-corner cell, one cell size below the centre on each
        // axis. Example: centre (0, 0, 0) and size (30, 0, 60) give 10 by 20 cells centred at x
        // -10, 0, 10 and z -20, 0, 20, and key 5 is centred at (10, 0, 0).
        Vector3 sPt = new Vector3(bounds.center.x - dimension.x, 0.0f, bounds.center.z - dimension.z);

        int iPatch = 0;
        for (int z = 0; z < 3; z++)
        {
            float cz = sPt.z + (z * dimension.z);
            for (int x = 0; x < 3; x++)
            {
                float cx = sPt.x + (x * dimension.x);
                Bounds bBounds = new Bounds(new Vector3(cx, 0.0f, cz), new Vector3(dimension.x, 0.0f, dimension.z));
                List<SpacialQuad> patchList = ComputeAreaSpacialBounds(entity, bBounds, boundsList);
                dictionary.Add(iPatch++, patchList);
            }
        }

        return dictionary;
    }

    /// <summary>
    /// Same 3x3 split as ComputeGridBoundsSpacials, but each cell holds only the clipped boxes,
    /// without scores.
    /// </summary>
    public static Dictionary<int, List<Bounds>> ComputeAreaBoundsGridSpace(List<Bounds> boundsList, Bounds bounds)
    {
        Dictionary<int, List<Bounds>> dictionary = new Dictionary<int, List<Bounds>>();

        Vector3 r = bounds.center - bounds.extents;
        Vector3 l = bounds.center + bounds.extents;
        Vector3 dimension = (bounds.size / 3.0f);
        Vector3 dOff = (dimension * 0.5f);
        Vector3 sPt = new Vector3(bounds.center.x - dimension.x, 0.0f, bounds.center.z - dimension.z);

        int iPatch = 0;
        for (int z = 0; z < 3; z++)
        {
            float cz = sPt.z + (z * dimension.z);
            for (int x = 0; x < 3; x++)
            {
                float cx = sPt.x + (x * dimension.x);
                Bounds bBounds = new Bounds(new Vector3(cx, 0.0f, cz), new Vector3(dimension.x, 0.0f, dimension.z));
                List<Bounds> patchList = ComputeAreaBoundsSpace(bBounds, boundsList);
                dictionary.Add(iPatch++, patchList);
            }
        }

        return dictionary;
    }

    /// <summary>
    /// Clips every strip that overlaps bounds to their common rectangle and scores each piece from
    /// its centre. The scores are the distances to both goals and to the nearest teammate and
    /// opponent. Each angle is the dot product of the unit direction to a goal with that goal's
    /// forward axis.
    /// </summary>
    public static List<SpacialQuad> ComputeAreaSpacialBounds(PlayerEntity entity, Bounds bounds, List<Bounds> boundsList)
    {
        List<Bounds> queriedBoundsList = boundsList.Where(b => b.Intersects(bounds)).ToList();
        Vector3 r = bounds.center - bounds.extents;
        Vector3 l = bounds.center + bounds.extents;

        List<SpacialQuad> list = new List<SpacialQuad>(queriedBoundsList.Count);
        TeamEntity opponentTeam = Simulation.Instance.GetOpponentTeam(entity);
        foreach (Bounds b in queriedBoundsList)
        {
            Vector3 r1 = b.center - b.extents;
            Vector3 l1 = b.center + b.extents;

            // Overlap edges: on each axis, the larger of the two minimums and the smaller of the
            // two maximums.
            float minZ = Mathf.Max(r1.z, r.z);
            float maxZ = Mathf.Min(l1.z, l.z);

            float minX = Mathf.Max(r1.x, r.x);
            float maxX = Mathf.Min(l1.x, l.x);

            Vector3 middle = new Vector3((minX + maxX) * 0.5f, 0.0f, (minZ + maxZ) * 0.5f);

            SpacialQuad quad = new SpacialQuad();
            quad.m_bounds = new Bounds(middle, new Vector3(Mathf.Abs(minX - maxX), 0.0f, Mathf.Abs(minZ - maxZ)));
            quad.m_distanceToGoal = Vector3.Distance(entity.Team.GoalPosition, middle);
            quad.m_distanceToOpponentGoal = Vector3.Distance(opponentTeam.GoalPosition, middle);
            // CalculateClosestPlayer's result is dereferenced directly, so both teams need at
            // least one player.
            quad.m_teamPlayerMiniumDistance = Vector3.Distance(CalculateClosestPlayer(middle, entity.Team).transform.position, middle);
            quad.m_opponentMiniumDistance = Vector3.Distance(CalculateClosestPlayer(middle, opponentTeam).transform.position, middle);

            Vector3 goalDir = (entity.Team.GoalPosition - middle).normalized;
            Vector3 opponentGoalDir = (opponentTeam.GoalPosition - middle).normalized;
            quad.m_goalAngle = Vector3.Dot(goalDir, entity.Team.GoalTransform.forward);
            quad.m_opponentGoalAngle = Vector3.Dot(opponentGoalDir, opponentTeam.GoalTransform.forward);

            list.Add(quad);
        }

        return list;
    }

    /// <summary>
    /// Same clipping as ComputeAreaSpacialBounds without the scoring, so it needs no player or
    /// team.
    /// </summary>
    public static List<Bounds> ComputeAreaBoundsSpace(Bounds bounds, List<Bounds> boundsList)
    {
        List<Bounds> queriedBoundsList = boundsList.Where(b => b.Intersects(bounds)).ToList();
        Vector3 r = bounds.center - bounds.extents;
        Vector3 l = bounds.center + bounds.extents;

        List<Bounds> list = new List<Bounds>();
        foreach (Bounds b in queriedBoundsList)
        {
            Vector3 r1 = b.center - b.extents;
            Vector3 l1 = b.center + b.extents;

            float minZ = Mathf.Max(r1.z, r.z);
            float maxZ = Mathf.Min(l1.z, l.z);

            float minX = Mathf.Max(r1.x, r.x);
            float maxX = Mathf.Min(l1.x, l.x);

            Vector3 middle = new Vector3((minX + maxX) * 0.5f, 0.0f, (minZ + maxZ) * 0.5f);
            list.Add(new Bounds(middle, new Vector3(Mathf.Abs(minX - maxX), 0.0f, Mathf.Abs(minZ - maxZ))));
        }

        return list;
    }

    /// <summary>
    /// Sorts the team by z, then cuts the band from the previous player's z, or the pitch's -z
    /// extent, up to each player's z. Each band becomes a left box from the -x extent to the
    /// player's x and a right box from the player's x to the +x extent. The last player also adds a
    /// pair running to the +z extent. Example: players at z -30, 0, 20 with extent 50 give bands
    /// -50..-30, -30..0, 0..20 and 20..50.
    /// </summary>
    public static void UpdateTeamSpaceBounds(TeamEntity team)
    {
        m_teamBoundsList.Clear();
        // OrderBy is lazy, so hList re-sorts on each enumeration, including each Last() check. The
        // sort is stable, so ties come out in the same order every time.
        IOrderedEnumerable<PlayerEntity> hList = team.Players.OrderBy(p => p.transform.position.z);

        foreach (PlayerEntity p in hList)
        {
            float minZ = GetBoundsMinZ(p, m_teamBoundsList);
            // middle position of bounds
            float middleZ = (minZ + p.transform.position.z) * 0.5f;
            float distanceZ = Mathf.Abs(p.transform.position.z - minZ);

            float minX = -p.Pitch.Bounds.extents.x;
            float maxX = p.Pitch.Bounds.extents.x;

            Bounds b = new Bounds(new Vector3((minX + p.transform.position.x) * 0.5f, 0.0f, middleZ), new Vector3(Mathf.Abs((minX - p.transform.position.x)),
                    0.0f, distanceZ));

            Bounds bm = new Bounds(new Vector3((maxX + p.transform.position.x) * 0.5f, 0.0f, middleZ), new Vector3(Mathf.Abs((maxX - p.transform.position.x)),
                    0.0f, distanceZ));

            m_teamBoundsList.Add(b);
            m_teamBoundsList.Add(bm);

            // Closing pair for the player furthest along +z. GetBoundsMaxZ returns the +z extent
            // here.
            if (hList.Last() == p)
            {
                float maxZ = GetBoundsMaxZ(p, hList.ToList());
                middleZ = (maxZ + p.transform.position.z) * 0.5f;
                distanceZ = Mathf.Abs(p.transform.position.z - maxZ);

                minX = -p.Pitch.Bounds.extents.x;
                maxX = p.Pitch.Bounds.extents.x;

                Bounds bounds = new Bounds(new Vector3((minX + p.transform.position.x) * 0.5f, 0.0f, middleZ), new Vector3(Mathf.Abs((minX - p.transform.position.x)),
                        0.0f, distanceZ));

                m_teamBoundsList.Add(bounds);

                Bounds boundsM = new Bounds(new Vector3((maxX + p.transform.position.x) * 0.5f, 0.0f, middleZ), new Vector3(Mathf.Abs((maxX - p.transform.position.x)),
                        0.0f, distanceZ));

                m_teamBoundsList.Add(boundsM);
            }
        }
    }
}
