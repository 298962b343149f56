/*
 * Team state for a deep defensive shape. It decides by formation ID and pitch position which
 * players count as defensive, confines them to small move-into-space squares, and sizes the team's
 * tracking band from its own goal to the furthest such player's formation position. Event routing
 * matches the long-ball state, except that receiving the ball uses a shorter chain: goal event,
 * shot, chance-gated long ball, then SolvePlayerPass. Static helpers list the top and bottom
 * defensive lines per formation.
 */
using FullSerializer;
using Stateless;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class StateTeamParkTheBus : StateTeamCore
{
    /// <summary>
    /// Side length in yards of the square each defensive player may move within; it is converted
    /// with Pitch.YardsToUnits for both x and z.
    /// </summary>
    static int DEFYards = 4;
    public static int Width = 10;
    public static int DEFLine = 10;
    /// <summary>
    /// Gates the long-ball branch for non-strikers through Evaluate(0.1f).
    /// </summary>
    private PlayerEventChanceBuffer m_passLongBallChanceBuffer = new PlayerEventChanceBuffer(4, 5);
    private PlayerEventChanceBuffer m_passChanceBuffer = new PlayerEventChanceBuffer(3, 6);

    public StateTeamParkTheBus() : base()
    {
    }

    public override void Enter(TeamEntity entity, object param = null)
    {
        Dictionary<string, object> paramsDict = (Dictionary<string, object>)param;
    }

    /// <summary>
    /// For "442" and "532", positions 0, 10 and 11 are excluded; for "433" and "451", only position
    /// 11 is excluded. Any other formation ID marks no player as defensive. Example: position 10 in
    /// a 442 returns false, and in a 433 returns true.
    /// </summary>
    public static bool IsPlayerDEFParkTheBus(PlayerEntity e)
    {
        if (e.Team.Formation.ID == "442" || e.Team.Formation.ID == "532")
        {
            return !(e.PitchPosition == 0 || e.PitchPosition == 10 || e.PitchPosition == 11);
        }
        else if (e.Team.Formation.ID == "433" || e.Team.Formation.ID == "451")
        {
            return !(e.PitchPosition == 11);
        }
        return false;
    }

    public override void QueryTrackPlayerBounds(TeamEntity team, ref Bounds bounds)
    {
        Dictionary<PlayerEntity, Vector3> spaceDict = new Dictionary<PlayerEntity, Vector3>();
        SpacialQuadTree.GetEntityFormationPositionsRelative(team, ref spaceDict);

        // Picks the qualifying outfield player whose formation position is furthest in z from the
        // team's goal. If none qualifies, the default pair holds a zero Vector3, so the band runs
        // from the goal to z = 0.
        var pair = spaceDict.Where(p => !p.Key.IsGKP && IsPlayerDEFParkTheBus(p.Key)).OrderByDescending(p => Mathf.Abs(team.GoalPosition.z - p.Value.z)).FirstOrDefault();
        // Example: goal z=-50 and furthest position z=-20 give depth 30 and center -35. The box
        // spans the full pitch width with zero height.
        float depth = Mathf.Abs(team.GoalPosition.z - pair.Value.z);
        float center = Mathf.Lerp(team.GoalPosition.z, pair.Value.z, 0.5f);

        bounds.center = new Vector3(0, 0, center);
        bounds.size = new Vector3(team.Pitch.Bounds.size.x, 0, depth);
    }

    /// <summary>
    /// Known formations return the positions of their top defensive line; an unknown formation ID
    /// returns null, which callers must handle.
    /// </summary>
    public static List<PlayerEntity> GetTopLineDEFFPlayers(TeamEntity entity)
    {
        if (entity.Formation.ID == "442")
        { return entity.Players.Where(e => e.PitchPosition == 6 || e.PitchPosition == 7 || e.PitchPosition == 8 || e.PitchPosition == 9).ToList(); }
        else if (entity.Formation.ID == "532")
        { return entity.Players.Where(e => e.PitchPosition == 7 || e.PitchPosition == 8 || e.PitchPosition == 9).ToList(); }
        else if (entity.Formation.ID == "433")
        { return entity.Players.Where(e => e.PitchPosition == 6 || e.PitchPosition == 7 || e.PitchPosition == 8).ToList(); }
        else if (entity.Formation.ID == "451")
        { return entity.Players.Where(e => e.PitchPosition == 6 || e.PitchPosition == 7 || e.PitchPosition == 8 || e.PitchPosition == 9 || e.PitchPosition == 10).ToList(); }
        return null;
    }

    /// <summary>
    /// "532" adds position 6 to the back line; unknown formation IDs return null.
    /// </summary>
    public static List<PlayerEntity> GetBottomLineDEFFPlayers(TeamEntity entity)
    {
        if (entity.Formation.ID == "442" || entity.Formation.ID == "433" || entity.Formation.ID == "451")
        { return entity.Players.Where(e => e.PitchPosition == 2 || e.PitchPosition == 3 || e.PitchPosition == 4 || e.PitchPosition == 5).ToList(); }
        else if (entity.Formation.ID == "532")
        { return entity.Players.Where(e => e.PitchPosition == 2 || e.PitchPosition == 3 || e.PitchPosition == 4 || e.PitchPosition == 5 || e.PitchPosition == 6).ToList(); }
        return null;
    }

    public override void OnEvent(TeamEntity entity, object param)
    {
        base.OnEvent(entity, param);
    }

    /// <summary>
    /// Non-defensive players get false and their bounds are left untouched. Defensive players get a
    /// DEFYards square centred on the given position.
    /// </summary>
    public override bool QueryMoveIntoSpaceBounds(PlayerEntity e, Vector3 position, ref Bounds bounds)
    {
        if (!IsPlayerDEFParkTheBus(e))
            return false;

        bounds.center = position;
        bounds.size = new Vector3(e.Pitch.YardsToUnits(DEFYards), 0, e.Pitch.YardsToUnits(DEFYards));
        return true;
    }

    public override void Execute(TeamEntity entity)
    {
        base.Execute(entity);
    }

    protected override void OnProcessEvents(TeamEntity team, object param)
    {
        // Same contract as the long-ball state: the param must be a dictionary holding "tag1",
        // with "tag2" and "tag3" read as each event needs.
        Dictionary<string, object> paramsDict = (Dictionary<string, object>)param;
        object tag = paramsDict["tag1"];
        if (tag is ePlayerEvent)
        {
            ePlayerEvent playerEvent = (ePlayerEvent)tag;
            PlayerEntity playerEntity = (PlayerEntity)paramsDict["tag2"];
            if (playerEvent == ePlayerEvent.eTackleFinished ||
                playerEvent == ePlayerEvent.ePassFinished ||
                playerEvent == ePlayerEvent.eHeaderFinished ||
                playerEvent == ePlayerEvent.eStunFinish ||
                playerEvent == ePlayerEvent.eShootFinshed)
            {
                if (!playerEntity.IsGKP)
                {
                    playerEntity.FSM.ChangeState<StateOffTheBall>(null);
                }
            }
            else if (playerEvent == ePlayerEvent.eCatchBall)
            {
                if (!playerEntity.IsGKP)
                {
                    Dictionary<string, object> eventData = (Dictionary<string, object>)paramsDict["tag3"];
                    if (eventData.ContainsKey("catchMask"))
                    {
                        string catchMask = (string)eventData["catchMask"];
                        if (catchMask == "plyr_header")
                        {
                            if (eventData.ContainsKey("action") && (ePlayerAction)eventData["action"] == ePlayerAction.eHeaderShoot)
                            {
                                playerEntity.FSM.ChangeState<StateHeaderShoot>(paramsDict["tag3"]);
                            }
                            else
                            {
                                playerEntity.FSM.ChangeState<StateCatchPassHeader>(paramsDict["tag3"]);
                            }
                        }
                        else if (catchMask == "plyr_bicycle_kick")
                        {
                            playerEntity.FSM.ChangeState<StateBicycleKick>(paramsDict["tag3"]);
                        }
                        else if (catchMask == "plyr_strike_r")
                        {
                            playerEntity.FSM.ChangeState<StateShootInstant>(paramsDict["tag3"]);
                        }
                        else
                        {
                        }
                    }
                    else
                    {
                        playerEntity.FSM.ChangeState<StateCatchPass>(paramsDict["tag3"]);
                    }
                }
            }
            else if (playerEvent == ePlayerEvent.eHeaderBall || playerEvent == ePlayerEvent.eStunBall)
            {
                Debug.Log(string.Format("OnProcessEvents -> [{0}]-[{1}-[{2}] StateTeamParkTheBus", playerEvent, playerEntity.Team.Id, playerEntity.PitchPosition));
                ExecuteAction(playerEntity, playerEvent, QueryNextAction(playerEntity, playerEvent));
            }
            else if (playerEvent == ePlayerEvent.eReceiveBall || playerEvent == ePlayerEvent.eDribbleFinished)
            {
                Dictionary<string, object> nextActionParams = QueryGoalEvent(playerEntity);
                if (nextActionParams == null)
                {
                    // Inside the score zone a shot is taken 95% of the time, with "success" set to
                    // false; the remaining 5% fall through to the passing branches.
                    if (UnityEngine.Random.Range(0f, 1f) < 0.95f && playerEntity.IsInScoreZone)
                    {
                        nextActionParams = new Dictionary<string, object>();
                        nextActionParams.Add("action", ePlayerAction.eShoot);
                        nextActionParams.Add("success", false);
                        ExecuteAction(playerEntity, playerEvent, nextActionParams);
                    }
                    else if (playerEntity.PlayerPositionType != PlayerPosition.STK && m_passLongBallChanceBuffer.Evaluate(0.1f))
                    {
                        // Non-strikers passing the chance check try a medium-range long ball
                        // first, and SolvePlayerPass covers a null result. Unlike the long-ball
                        // state, no striker search or special kicks are tried.
                        nextActionParams = PlayerPassSys.QueryLongBallPassEvent(null, playerEntity, true, playerEntity.Pitch.MediumPassYards, false, 0.75f, PlayerQuadSpace.eAll);
                        if (nextActionParams == null)
                        {
                            nextActionParams = SolvePlayerPass(playerEntity);
                        }
                        ExecuteAction(playerEntity, playerEvent, nextActionParams);
                    }
                    else
                    {
                        // Strikers and failed chance checks go straight to SolvePlayerPass, not to
                        // QueryNextAction as in the long-ball state.
                        nextActionParams = SolvePlayerPass(playerEntity);
                        ExecuteAction(playerEntity, playerEvent, nextActionParams);
                    }
                }

                else
                {
                    ExecuteAction(playerEntity, playerEvent, nextActionParams);
                }
            }
        }
    }

    public override void Exit(TeamEntity entity)
    {
    }
}
