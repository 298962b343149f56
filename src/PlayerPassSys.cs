/*
 * Chooses pass receivers and target points for a football simulation and turns each choice into a
 * string-keyed dictionary describing the pass. Query methods filter teammates by role, distance,
 * view or score-zone state, pick one at random and either build the dictionary directly (the
 * shot-style passes) or hand off to PassEvent. PassEvent checks for an opposing interceptor, can
 * move the target into a cell of a spatial grid around the receiver, and picks an ease curve from
 * the pass length. Each query that builds a dictionary also writes the static PassTarget and
 * destination, which callers read afterwards. Pass or PassInstant then launches the ball with that
 * dictionary.
 */
using System.Collections.Generic;
using System.Linq;
using DG.Tweening;
using UnityEngine;

public class PlayerPassSys
{
    /// <summary>
    /// Last computed pass target point; every query that builds a dictionary overwrites it, and
    /// Destination exposes it to other code.
    /// </summary>
    private static Vector3 m_destination = Vector3.zero;
    /// <summary>
    /// When set, the shot-style queries refuse to pass and PassEvent searches for an interceptor;
    /// PassEvent clears it once an interceptor is found, so one setting affects at most one
    /// intercepted pass.
    /// </summary>
    private static bool m_intercept = false;
    /// <summary>
    /// Vertical lift added to the target point for header catches, in the same units as transform
    /// positions.
    /// </summary>
    private const float m_headerHeightOffset = 1.4f;
    /// <summary>
    /// Must stay const because it is the default value of the time parameter in several query
    /// methods; PassEvent also uses it as a 0.75 probability when choosing the short-pass ease.
    /// </summary>
    private const float m_minimumPassTime = 0.75f;
    /// <summary>
    /// Vertical lift for bicycle-kick targets; unlike the header offset it is public and writable,
    /// so other code can change it between queries.
    /// </summary>
    public static float m_bicycleKickOffset = 1.2f;
    private PlayerPassSys.CallbackDestinationEventHandler m_destinationEventHandler;

    /// <summary>
    /// Lets a caller choose the target point itself: PassEvent passes either the whole grid's cell
    /// lists or a list of three cell lists for one side, and uses the returned vector as the
    /// destination.
    /// </summary>
    public delegate Vector3 CallbackDestinationEventHandler(object param);

    public static bool Intercept
    {
        get { return PlayerPassSys.m_intercept; }
        set { PlayerPassSys.m_intercept = value; }
    }

    public static float MinimumPassTime
    {
        get { return PlayerPassSys.m_minimumPassTime; }
    }

    public static PlayerEntity PassTarget { get; set; }

    public static Vector3 Destination {
        get { return PlayerPassSys.m_destination; }
        set { PlayerPassSys.m_destination = value; }
    }

    /// <summary>
    /// Picks the left or right animation trigger hash for a pass toward destination. The cross
    /// product's y sign tells the side: with forward along +z, a target at +x gives y = +1 and
    /// selects the left trigger, while a target at -x gives y = -1 and selects the right trigger. A
    /// dot product below zero means the target is behind the player, and then the side is chosen at
    /// random.
    /// </summary>
    public static void QueryLRPassTrigger(ref int trigger, PlayerEntity e, Vector3 destination, string plrLeftTrigger, string plrRightTrigger)
    {
        Vector3 dir = (destination - e.transform.position).normalized;
        float dot = Vector3.Dot(e.transform.forward, dir);
        // Zero counts as in front, so a target exactly at 90 degrees still uses the cross-product
        // test.
        if (dot >= 0.0f)
        {
            if (Vector3.Cross(e.transform.forward, dir).y < 0.0f)
            {
                trigger = Assets.Scripts.Simulation.AnimationHashController.GetHashID(plrRightTrigger);
            }
            else
            {
                trigger = Assets.Scripts.Simulation.AnimationHashController.GetHashID(plrLeftTrigger);
            }
        }
        else
        {
            // The integer overload of Random.Range excludes its upper bound, so this yields 0 or 1
            // with equal odds.
            float side = UnityEngine.Random.Range(0, 2);
            if (side == 0)
            {
                trigger = Assets.Scripts.Simulation.AnimationHashController.GetHashID(plrLeftTrigger);
            }
            else
            {
                trigger = Assets.Scripts.Simulation.AnimationHashController.GetHashID(plrRightTrigger);
            }
        }
    }     

    /// <summary>
    /// Long ball: picks a random striker other than the passer who is farther away than
    /// minimumYards, then lets PassEvent build the pass. Returns null when no striker qualifies.
    /// </summary>
    public static Dictionary<string, object> QueryLongBallPassEvent(PlayerPassSys.CallbackDestinationEventHandler callbackDestinationEventHandler, PlayerEntity entity, bool success, int minimumYards, bool direct = false, float time = PlayerPassSys.m_minimumPassTime, PlayerQuadSpace quadSpace = PlayerQuadSpace.eAll)
    {
        TeamEntity opponentTeam = Simulation.Instance.GetOpponentTeam(entity);

        // Distance is compared in world units, so minimumYards is converted through the pitch
        // before the test.
        List<PlayerEntity> strikersInView = entity.Team.GetStrikers().Where(p => p != entity && (Vector3.Distance(p.transform.position, entity.transform.position) > entity.Pitch.YardsToUnits(minimumYards))).ToList<PlayerEntity>();

        if (strikersInView.Count > 0)
        {
            PlayerEntity passToPlayer = strikersInView.ElementAt(UnityEngine.Random.Range(0, strikersInView.Count));

            // The striker list is passed on as playersInView, and PassEvent only uses its count
            // when choosing a short-pass ease.
            return PlayerPassSys.PassEvent(callbackDestinationEventHandler, strikersInView, entity, passToPlayer, success, direct, time, quadSpace);
        }

        return null;
    }

    /// <summary>
    /// Builds a one-touch shot pass to a teammate standing in the score zone and within forward
    /// range. There is no interceptor search or grid step, and the target is the receiver's current
    /// position. Returns null when Intercept is set or no teammate qualifies.
    /// </summary>
    public static Dictionary<string, object> QueryShootInstantPassEvent(PlayerEntity entity, int minimumYards, bool success, float fov = 0.0f)
    {
        List<PlayerEntity> strikersInView = entity.Team.Players.Where(p => p != entity && p.IsInScoreZone).ToList<PlayerEntity>();

        if (strikersInView.Count > 0 && Intercept == false)
        {
            // fov and the converted minimum distance are passed straight to the shared
            // forward-range filter; with the default fov of 0.0 the view test is whatever that
            // helper does with zero.
            List<PlayerEntity> strikers = PlayerEventBehaviourSys.GetPlayersWithinForwardRange(entity, strikersInView, fov, entity.Pitch.YardsToUnits(minimumYards));
            if (strikers.Count > 0)
            {
                PlayerEntity passToPlayer = strikers[UnityEngine.Random.Range(0, strikers.Count)];

                Dictionary<string, object> dict = new Dictionary<string, object>();

                dict.Add("playerEntity", passToPlayer);

                // PassTarget and the static destination are set before the dictionary is returned,
                // so they change even if the caller never performs the pass.
                PassTarget = passToPlayer;
                m_destination = passToPlayer.transform.position;

                dict.Add("destination", m_destination);
                dict.Add("action", ePlayerAction.eShootInstant);
                // catchMask names the receiving animation; PassEvent only adds this key for the
                // raised long pass.
                dict.Add("catchMask", "plyr_strike_r");
                dict.Add("success", success);
                dict.Add("time", -1.0f);
                dict.Add("easeType", Ease.Linear);

                return dict;
            }
        }

        return null;
    }

    /// <summary>
    /// Same selection as the instant-shot pass, but the target is lifted by the header offset and
    /// the action and catch mask are the header ones.
    /// </summary>
    public static Dictionary<string, object> QueryHeaderShootPassEvent(PlayerEntity entity, int minimumYards, bool success, float fov = 0.0f)
    {
        List<PlayerEntity> strikersInView = entity.Team.Players.Where(p => p != entity && p.IsInScoreZone).ToList<PlayerEntity>();

        if (strikersInView.Count > 0 && Intercept == false)
        {
            List<PlayerEntity> strikers = PlayerEventBehaviourSys.GetPlayersWithinForwardRange(entity, strikersInView, fov, entity.Pitch.YardsToUnits(minimumYards));
            if (strikers.Count > 0)
            {
                PlayerEntity passToPlayer = strikers[UnityEngine.Random.Range(0, strikers.Count)];

                Dictionary<string, object> dict = new Dictionary<string, object>();

                dict.Add("playerEntity", passToPlayer);

                PassTarget = passToPlayer;
                m_destination = passToPlayer.transform.position;
                // Example: a receiver at y = 0 gives a target at y = 1.4.
                m_destination.y += m_headerHeightOffset;

                dict.Add("destination", m_destination);
                dict.Add("action", ePlayerAction.eHeaderShoot);
                dict.Add("catchMask", "plyr_header");
                dict.Add("success", success);
                dict.Add("time", -1.0f);
                dict.Add("easeType", Ease.Linear);

                return dict;
            }
        }

        return null;
    }

    /// <summary>
    /// Same selection as the header shot, but the lift comes from the writable bicycle-kick offset
    /// and the action and catch mask are the bicycle-kick ones.
    /// </summary>
    public static Dictionary<string, object> QueryBicycleKickPassEvent(PlayerEntity entity, int minimumYards, bool success, float fov = 0.0f)
    {
        List<PlayerEntity> strikersInView = entity.Team.Players.Where(p => p != entity && p.IsInScoreZone).ToList<PlayerEntity>();

        if (strikersInView.Count > 0 && Intercept == false)
        {
            List<PlayerEntity> strikers = PlayerEventBehaviourSys.GetPlayersWithinForwardRange(entity, strikersInView, fov, entity.Pitch.YardsToUnits(minimumYards));
            if (strikers.Count > 0)
            {
                PlayerEntity passToPlayer = strikers[UnityEngine.Random.Range(0, strikers.Count)];

                Dictionary<string, object> dict = new Dictionary<string, object>();

                dict.Add("playerEntity", passToPlayer);

                PassTarget = passToPlayer;
                m_destination = passToPlayer.transform.position;
                m_destination.y += PlayerPassSys.m_bicycleKickOffset;

                dict.Add("destination", m_destination);
                dict.Add("action", ePlayerAction.eBicycleKick);
                dict.Add("catchMask", "plyr_bicycle_kick");
                dict.Add("success", success);
                dict.Add("time", -1.0f);
                dict.Add("easeType", Ease.Linear);

                return dict;
            }
        }

        return null;
    }

    /// <summary>
    /// Channel pass: picks a random winger other than the passer beyond minimumYards and forwards
    /// it to PassEvent with the same options as the long ball. Returns null when no winger
    /// qualifies.
    /// </summary>
    public static Dictionary<string, object> QueryChannelPassEvent(PlayerPassSys.CallbackDestinationEventHandler callbackDestinationEventHandler, PlayerEntity entity, bool success, int minimumYards, bool direct = false, float time = PlayerPassSys.m_minimumPassTime, PlayerQuadSpace quadSpace = PlayerQuadSpace.eAll)
    {
        List<PlayerEntity> wingersInView = entity.Team.GetWingers().Where(p => p != entity && (Vector3.Distance(p.transform.position, entity.transform.position) > entity.Pitch.YardsToUnits(minimumYards))).ToList<PlayerEntity>();
        if (!wingersInView.Contains(entity))
        {
            if (wingersInView.Count > 0)
            {
                PlayerEntity passToPlayer = wingersInView.ElementAt(UnityEngine.Random.Range(0, wingersInView.Count));

                return PlayerPassSys.PassEvent(callbackDestinationEventHandler, wingersInView, entity, passToPlayer, success, direct, time, quadSpace);
            }
        }

        return null;
    }

    /// <summary>
    /// Launches the ball using a dictionary built by one of the queries, then raises a catch-ball
    /// event on the passer's team state machine. The event carries the receiver from "playerEntity"
    /// and the whole dictionary. The dictionary must contain a PlayerEntity under "playerEntity",
    /// or the lookup or the cast throws.
    /// </summary>
    public static void PassInstant(Dictionary<string, object> dict, PlayerEntity e, bool playSound, bool showTrail)
    {
        e.Ball.PassToPlayer(dict, e, playSound, showTrail);
        e.Team.FSM.OnEvent(new Dictionary<string, object>() { { "tag1", ePlayerEvent.eCatchBall }, { "tag2", (PlayerEntity)dict["playerEntity"] }, { "tag3", dict } });
        // The ball's owner and the simulation's player ball are cleared only after the launch and
        // the event, so those two calls run before the handoff.
        e.Ball.Owner = null;

        Simulation.Instance.PlayerBall = null;
    }

    /// <summary>
    /// Runs the same steps in the same order as PassInstant: launch, catch-ball event, then clear
    /// the owner and the simulation's player ball.
    /// </summary>
    public static void Pass(Dictionary<string, object> dict, PlayerEntity e, bool playSound, bool showTrail)
    {
        e.Ball.PassToPlayer(dict, e, playSound, showTrail);
        e.Team.FSM.OnEvent(new Dictionary<string, object>() { { "tag1", ePlayerEvent.eCatchBall }, { "tag2", (PlayerEntity)dict["playerEntity"] }, { "tag3", dict } });
        e.Ball.Owner = null;

        Simulation.Instance.PlayerBall = null;
    }

    /// <summary>
    /// Core pass builder. It first checks for an interceptor. With no interceptor, it can move the
    /// target into a grid cell near the receiver, then picks an ease from the distance to the final
    /// target and fills the shared dictionary keys. The result always has playerEntity, success,
    /// time, easeType, destination and action, and may also have intercept or catchMask.
    /// </summary>
    private static Dictionary<string, object> PassEvent(PlayerPassSys.CallbackDestinationEventHandler callbackDestinationEventHandler, List<PlayerEntity> playersInView, PlayerEntity entity, PlayerEntity passTo, bool success, bool direct, float time, PlayerQuadSpace quadSpace)
    {
        Dictionary<string, object> dict = new Dictionary<string, object>();

        // The receiver's position is the default target; the interceptor search and the grid step
        // below may replace it.
        m_destination = passTo.transform.position;

        if (m_intercept == true)
        {
            float transTime = 0.0f;
            Vector3 dest = Vector3.zero;
            PlayerEntity playerEntity = null;
            TeamEntity opponentTeam = Simulation.Instance.GetOpponentTeam(entity);
            // The opponents are scanned in list order, skipping goalkeepers, and the first player
            // whose intercept query returns true wins; transTime and dest come back from that
            // query through the ref arguments.
            foreach (PlayerEntity e in opponentTeam.Players)
            {
                if (e.IsGKP == true)
                {
                    continue;
                }
                if (PlayerTackleSys.QueryPlayerInterceptBall(entity, e, passTo.transform.position, time, ref transTime, ref dest, entity.Pitch.YardsToUnits(2.0f)) == true)
                {
                    dict.Add("intercept", true);
                    // Clearing the flag here means the next pass will not look for an interceptor
                    // unless something sets Intercept again.
                    m_intercept = false;
                    playerEntity = e;
                    break;
                }
            }
            if (dict.ContainsKey("intercept") == true)
            {
                dict.Add("playerEntity", playerEntity);
                // On an interception "playerEntity" is the interceptor, but PassTarget still names
                // the intended receiver. The pass is forced to fail and takes the intercept
                // query's travel time instead of the caller's time.
                PassTarget = passTo;

                m_destination = dest;
                dict.Add("success", false);
                dict.Add("time", transTime);
            }
            else
            {
                dict.Add("playerEntity", passTo);
                PassTarget = passTo;
                dict.Add("success", success);
                dict.Add("time", time);
            }
        }
        else
        {
            dict.Add("playerEntity", passTo);
            PassTarget = passTo;
            dict.Add("success", success);
            dict.Add("time", time);
        }

        // The grid step is skipped for intercepted passes, for direct passes and when there are no
        // team bounds, so in those cases the target stays on the receiver or the interception
        // point.
        if (dict.ContainsKey("intercept") == false && direct == false && SpacialQuadTree.TeamBoundsList.Count > 0)
        {
            TeamEntity opponentTeam = Simulation.Instance.GetOpponentTeam(passTo);
            float passRange = passTo.Pitch.YardsToUnits(entity.Pitch.SpacialPassQuadYards);
            // A flat box centred on the receiver, passRange wide on x and z with zero height; its
            // size comes from the pitch's SpacialPassQuadYards setting.
            Bounds boundingBox = new Bounds(passTo.transform.position, new Vector3(passRange, 0.0f, passRange));

            List<Bounds> areaBoundsList = SpacialQuadTree.ComputeAreaBoundsSpace(boundingBox, SpacialQuadTree.TeamBoundsList);
            Dictionary<int, List<SpacialQuad>> gridSpaceList = SpacialQuadTree.ComputeGridBoundsSpacials(entity, areaBoundsList, boundingBox);
            // The directional branches below index keys 0 to 8, which these branches read as a
            // three-by-three grid: rows 0–2 and 6–8 at the two z ends, columns 0,3,6 and 2,5,8 at
            // the two sides. A missing key throws KeyNotFoundException.
            if (gridSpaceList.Count > 0)
            {
                if (quadSpace == PlayerQuadSpace.eAll)
                {
                    Dictionary<int, List<SpacialQuad>> spacialQuanList = SpacialQuadTree.ScoreAreaBoundsGridSpace(opponentTeam, gridSpaceList);
                    // A callback overrides the scoring path; with no callback and no scored cells
                    // the destination stays on the receiver.
                    if (callbackDestinationEventHandler == null && spacialQuanList.Count > 0)
                    {
                        SpacialQuad spacialQuan = SpacialQuadTree.ScoreGridSpace(opponentTeam, spacialQuanList);
                        if (spacialQuan != null)
                        {
                            m_destination = spacialQuan.m_bounds.center;
                        }
                    }
                    else if (callbackDestinationEventHandler != null)
                    {
                        // The callback receives every cell list in the grid, not just the scored
                        // ones.
                        m_destination = callbackDestinationEventHandler(gridSpaceList.Values);
                    }
                }
                else if (quadSpace == PlayerQuadSpace.eFront)
                {
                    // Which end row counts as the front depends on the sign of the team's goal z.
                    // Example: with goal z > 0, Random.Range(6, 9) picks row key 6, 7 or 8.
                    // Otherwise the front is row 0 to 2.
                    if (entity.Team.GoalPosition.z > 0.0f)
                    {
                        if (callbackDestinationEventHandler == null)
                        {
                            int targetQuadNumber = UnityEngine.Random.Range(6, 9);
                            List<SpacialQuad> spacialQuanList = gridSpaceList[targetQuadNumber];
                            // An empty cell list leaves the target on the receiver rather than
                            // failing.
                            if (spacialQuanList.Count > 0)
                            {
                                m_destination = spacialQuanList.ElementAt(UnityEngine.Random.Range(0, spacialQuanList.Count)).m_bounds.center;
                            }
                        }
                        else
                        {
                            // With a callback, the three cell lists of that end are passed and the
                            // random pick is skipped.
                            m_destination = callbackDestinationEventHandler(new List<List<SpacialQuad>> { gridSpaceList[6], gridSpaceList[7], gridSpaceList[8] });
                        }
                    }
                    else
                    {
                        if (callbackDestinationEventHandler == null)
                        {
                            int targetQuadNumber = UnityEngine.Random.Range(0, 3);
                            List<SpacialQuad> spacialQuanList = gridSpaceList[targetQuadNumber];
                            if (spacialQuanList.Count > 0)
                            {
                                m_destination = spacialQuanList.ElementAt(UnityEngine.Random.Range(0, spacialQuanList.Count)).m_bounds.center;
                            }
                        }
                        else
                        {
                            m_destination = callbackDestinationEventHandler(new List<List<SpacialQuad>> { gridSpaceList[0], gridSpaceList[1], gridSpaceList[2] });
                        }
                    }
                }
                else if (quadSpace == PlayerQuadSpace.eBehind)
                {
                    // Behind mirrors front: the row used for front when goal z > 0 is used for
                    // behind when goal z ≤ 0, and the other way round.
                    if (entity.Team.GoalPosition.z > 0.0f)
                    {
                        if (callbackDestinationEventHandler == null)
                        {
                            int targetQuadNumber = UnityEngine.Random.Range(0, 3);
                            List<SpacialQuad> spacialQuanList = gridSpaceList[targetQuadNumber];
                            if (spacialQuanList.Count > 0)
                            {
                                m_destination = spacialQuanList.ElementAt(UnityEngine.Random.Range(0, spacialQuanList.Count)).m_bounds.center;
                            }
                        }
                        else
                        {
                            m_destination = callbackDestinationEventHandler(new List<List<SpacialQuad>> { gridSpaceList[0], gridSpaceList[1], gridSpaceList[2] });
                        }
                    }
                    else
                    {
                        if (callbackDestinationEventHandler == null)
                        {
                            int targetQuadNumber = UnityEngine.Random.Range(6, 9);
                            List<SpacialQuad> spacialQuanList = gridSpaceList[targetQuadNumber];
                            if (spacialQuanList.Count > 0)
                            {
                                m_destination = spacialQuanList.ElementAt(UnityEngine.Random.Range(0, spacialQuanList.Count)).m_bounds.center;
                            }
                        }
                        else
                        {
                            m_destination = callbackDestinationEventHandler(new List<List<SpacialQuad>> { gridSpaceList[6], gridSpaceList[7], gridSpaceList[8] });
                        }
                    }
                }
                else if (quadSpace == PlayerQuadSpace.eLeft) // left
                {
                    if (entity.Team.GoalPosition.z > 0.0f)
                    {
                        if (callbackDestinationEventHandler == null)
                        {
                            // Column pick: Random.Range(0, 3) gives 0, 1 or 2, and times 3 plus 2
                            // gives key 2, 5 or 8. For a team attacking +z, those keys form its
                            // left column.
                            int targetQuadNumber = UnityEngine.Random.Range(0, 3) * 3 + 2;
                            List<SpacialQuad> spacialQuanList = gridSpaceList[targetQuadNumber];
                            if (spacialQuanList.Count > 0)
                            {
                                m_destination = spacialQuanList.ElementAt(UnityEngine.Random.Range(0, spacialQuanList.Count)).m_bounds.center;
                            }
                        }
                        else
                        {
                            m_destination = callbackDestinationEventHandler(new List<List<SpacialQuad>> { gridSpaceList[2], gridSpaceList[5], gridSpaceList[8] });
                        }
                    }
                    else
                    {
                        if (callbackDestinationEventHandler == null)
                        {
                            // Without the +2 the keys are 0, 3 or 6, the opposite column, used for
                            // left when the team's goal lies toward -z.
                            int targetQuadNumber = UnityEngine.Random.Range(0, 3) * 3;
                            List<SpacialQuad> spacialQuanList = gridSpaceList[targetQuadNumber];
                            if (spacialQuanList.Count > 0)
                            {
                                m_destination = spacialQuanList.ElementAt(UnityEngine.Random.Range(0, spacialQuanList.Count)).m_bounds.center;
                            }
                        }
                        else
                        {
                            m_destination = callbackDestinationEventHandler(new List<List<SpacialQuad>> { gridSpaceList[0], gridSpaceList[3], gridSpaceList[6] });
                        }
                    }
                }
                else if (quadSpace == PlayerQuadSpace.eRight)
                {
                    // Right mirrors left, so the column used for left with goal z > 0 is used for
                    // right with goal z ≤ 0.
                    if (entity.Team.GoalPosition.z > 0.0f)
                    {
                        if (callbackDestinationEventHandler == null)
                        {
                            int targetQuadNumber = UnityEngine.Random.Range(0, 3) * 3;
                            List<SpacialQuad> spacialQuanList = gridSpaceList[targetQuadNumber];
                            if (spacialQuanList.Count > 0)
                            {
                                m_destination = spacialQuanList.ElementAt(UnityEngine.Random.Range(0, spacialQuanList.Count)).m_bounds.center;
                            }
                        }
                        else
                        {
                            m_destination = callbackDestinationEventHandler(new List<List<SpacialQuad>> { gridSpaceList[0], gridSpaceList[3], gridSpaceList[6] });
                        }
                    }
                    else
                    {
                        if (callbackDestinationEventHandler == null)
                        {
                            int targetQuadNumber = UnityEngine.Random.Range(0, 3) * 3 + 2;
                            List<SpacialQuad> spacialQuanList = gridSpaceList[targetQuadNumber];
                            if (spacialQuanList.Count > 0)
                            {
                                m_destination = spacialQuanList.ElementAt(UnityEngine.Random.Range(0, spacialQuanList.Count)).m_bounds.center;
                            }
                        }
                        else
                        {
                            m_destination = callbackDestinationEventHandler(new List<List<SpacialQuad>> { gridSpaceList[2], gridSpaceList[5], gridSpaceList[8] });
                        }
                    }
                }
            }
        }

        // Distance is measured to the final target, after any grid or callback move, so moving the
        // target can change the ease band.
        float distance = Vector3.Distance(entity.transform.position, m_destination);
        if (distance <= entity.Pitch.YardsToUnits(entity.Pitch.ShortPassYards))
        {
            // In the short band the ease is Linear with 0.75 chance when playersInView has
            // entries, and always OutCubic when that list is empty.
            if (playersInView.Count > 0 && UnityEngine.Random.Range(0.0f, 1.0f) < m_minimumPassTime)
            {
                dict.Add("easeType", Ease.Linear);
            }
            else
            {
                dict.Add("easeType", Ease.OutCubic);
            }
        }
        else if (distance <= entity.Pitch.YardsToUnits(entity.Pitch.MediumPassYards))
        {
            dict.Add("easeType", Ease.Linear);
        }
        else
        {
            // Only a direct pass beyond the medium range can become a header catch, with 0.25
            // chance; that lifts the target by the header offset and adds the header catch mask.
            if (direct == true && UnityEngine.Random.Range(0.0f, 1.0f) < 0.25f)
            {
                m_destination.y += PlayerPassSys.m_headerHeightOffset;
                dict.Add("catchMask", "plyr_header");
            }
            dict.Add("easeType", Ease.Linear);
        }

        // destination and action are added last, so they carry any height lift applied above.
        dict.Add("destination", m_destination);
        dict.Add("action", ePlayerAction.ePass);

        return dict;
    }

    /// <summary>
    /// Builds a pass to one chosen receiver only if it is farther than minimumYards, otherwise
    /// returns null. The whole team is passed as playersInView, so that count is never zero for a
    /// non-empty team.
    /// </summary>
    public static Dictionary<string, object> QueryPassEvent(PlayerPassSys.CallbackDestinationEventHandler callbackDestinationEventHandler, PlayerEntity entity, PlayerEntity passTo, bool success, int minimumYards, bool direct = false, float time = PlayerPassSys.m_minimumPassTime, PlayerQuadSpace quadSpace = PlayerQuadSpace.eAll)
    {
        if (Vector3.Distance(entity.transform.position, passTo.transform.position) > entity.Pitch.YardsToUnits(minimumYards))
        {
            return PlayerPassSys.PassEvent(callbackDestinationEventHandler, entity.Team.Players, entity, passTo, success, direct, time, quadSpace);
        }

        return null;
    }

    /// <summary>
    /// Picks a random receiver from passToList, preferring those inside the forward view. If none
    /// are in view, it falls back to anyone in the list except the passer beyond minimumYards.
    /// Returns null when even the fallback is empty.
    /// </summary>
    public static Dictionary<string, object> QueryPassEvent(PlayerPassSys.CallbackDestinationEventHandler callbackDestinationEventHandler, PlayerEntity entity, List<PlayerEntity> passToList, bool success, int minimumYards, bool direct = false, float time = PlayerPassSys.m_minimumPassTime, PlayerQuadSpace quadSpace = PlayerQuadSpace.eAll, float fov = 0.707f)
    {
        List<PlayerEntity> playersInView = PlayerEventBehaviourSys.GetPlayersWithinForwardRange(entity, passToList, fov, entity.Pitch.YardsToUnits(minimumYards));
        if (playersInView.Count == 0)
        {
            playersInView = passToList.Where(p => p != entity && (Vector3.Distance(p.transform.position, entity.transform.position) > entity.Pitch.YardsToUnits(minimumYards))).ToList<PlayerEntity>();
        }
        if (playersInView.Count > 0)
        {
            PlayerEntity passToPlayer = playersInView.ElementAt(UnityEngine.Random.Range(0, playersInView.Count));

            // The full candidate list, not the filtered one, is passed on for the short-pass ease
            // check.
            return PlayerPassSys.PassEvent(callbackDestinationEventHandler, passToList, entity, passToPlayer, success, direct, time, quadSpace);
        }
        return null;
    }

    /// <summary>
    /// Only picks a receiver and returns it, or null; it builds no dictionary and leaves PassTarget
    /// and the destination unchanged. A maximumYards of -1 means no upper distance limit.
    /// </summary>
    public static PlayerEntity QueryPassEventEntity(PlayerEntity entity, int minimumYards, int maximumYards = -1, float fov = 0.707f)
    {
        List<PlayerEntity> playersInView;
        if (maximumYards == -1)
        {
            playersInView = PlayerEventBehaviourSys.GetPlayersWithinForwardRangeOmit(entity, null, fov, entity.Pitch.YardsToUnits(minimumYards));
        }
        else
        {
            playersInView = PlayerEventBehaviourSys.GetPlayersWithinForwardRangeOmit(entity, null, fov, entity.Pitch.YardsToUnits(minimumYards), entity.Pitch.YardsToUnits(maximumYards));
        }

        if (playersInView.Count > 0)
        {
            return playersInView[UnityEngine.Random.Range(0, playersInView.Count)];
        }

        return null;
    }

    /// <summary>
    /// Like the selector above, but with an omit list, and it always builds a pass. When no player
    /// is in range, DecisionData.PickPlayerToPass supplies a team index and overwrites the caller's
    /// success value through its out parameter.
    /// </summary>
    public static Dictionary<string, object> QueryPassEventOmit(PlayerPassSys.CallbackDestinationEventHandler callbackDestinationEventHandler, PlayerEntity entity, List<PlayerEntity> omitList, bool success, int minimumYards, int maximumYards = -1, bool direct = false, float time = PlayerPassSys.m_minimumPassTime, PlayerQuadSpace quadSpace = PlayerQuadSpace.eAll, float fov = 0.707f)
    {
        List<PlayerEntity> playersInView;
        if (maximumYards == -1)
        {
            playersInView = PlayerEventBehaviourSys.GetPlayersWithinForwardRangeOmit(entity, omitList, fov, entity.Pitch.YardsToUnits(minimumYards));
        }
        else
        {
            playersInView = PlayerEventBehaviourSys.GetPlayersWithinForwardRangeOmit(entity, omitList, fov, entity.Pitch.YardsToUnits(minimumYards), entity.Pitch.YardsToUnits(maximumYards));
        }

        PlayerEntity passToPlayer = null;

        if (playersInView.Count == 0)
        {
            int passToIndex = entity.DecisionData.PickPlayerToPass(out success);
            if (passToPlayer == null)
            {
                passToPlayer = entity.Team.GetPlayer(passToIndex);
            }
        }
        else
        {
            passToPlayer = playersInView[UnityEngine.Random.Range(0, playersInView.Count)];
        }

        // On the fallback path playersInView is empty, so a short pass here always gets the
        // OutCubic ease.
        return PlayerPassSys.PassEvent(callbackDestinationEventHandler, playersInView, entity, passToPlayer, success, direct, time, quadSpace);
    }

    /// <summary>
    /// Same flow as QueryPassEventOmit but with no omit list: a random in-range player, or else
    /// DecisionData picks the receiver and the success value.
    /// </summary>
    public static Dictionary<string, object> QueryPassEvent(PlayerPassSys.CallbackDestinationEventHandler callbackDestinationEventHandler, PlayerEntity entity, bool success, int minimumYards, int maximumYards = -1, bool direct = false, float time = PlayerPassSys.m_minimumPassTime, PlayerQuadSpace quadSpace = PlayerQuadSpace.eAll, float fov = 0.707f)
    {
        List<PlayerEntity> playersInView;
        if (maximumYards == -1)
        {
            playersInView = PlayerEventBehaviourSys.GetPlayersWithinForwardRangeOmit(entity, null, fov, entity.Pitch.YardsToUnits(minimumYards));
        }
        else
        {
            playersInView = PlayerEventBehaviourSys.GetPlayersWithinForwardRangeOmit(entity, null, fov, entity.Pitch.YardsToUnits(minimumYards), entity.Pitch.YardsToUnits(maximumYards));
        }

        PlayerEntity passToPlayer = null;

        if (playersInView.Count == 0)
        {
            int passToIndex = entity.DecisionData.PickPlayerToPass(out success);
            if (passToPlayer == null)
            {
                passToPlayer = entity.Team.GetPlayer(passToIndex);
            }
        }
        else
        {
            passToPlayer = playersInView[UnityEngine.Random.Range(0, playersInView.Count)];
        }

        return PlayerPassSys.PassEvent(callbackDestinationEventHandler, playersInView, entity, passToPlayer, success, direct, time, quadSpace);
    }
}
