/*
 * Routes player events from a team's params dictionary into player state changes and picks the
 * next on-ball action for a long-ball style of play. "tag1" holds the event, "tag2" the player and
 * "tag3" the event data. Finish events return outfield players to StateOffTheBall, and catch
 * events choose a catch or shot state from the event's "catchMask". Receiving or finishing a
 * dribble runs a priority chain: goal event, shot in the score zone, a long-ball search for
 * defenders and chance-gated non-strikers, and otherwise QueryNextAction. QueryMoveIntoSpace picks
 * a target quad from a grid built over the given bounds.
 */
using FullSerializer;
using Stateless;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class StateTeamLongBall : StateTeamCore
{
    /// <summary>
    /// Gates the long-ball branch for non-defender, non-striker players through Evaluate(0.1f); the
    /// constructor arguments are used as they stand.
    /// </summary>
    private PlayerEventChanceBuffer m_passLongBallChanceBuffer = new PlayerEventChanceBuffer(4, 5);
    private PlayerEventChanceBuffer m_passChanceBuffer = new PlayerEventChanceBuffer(3, 6);

    public StateTeamLongBall() : base()
    {
    }

    public override void Enter(TeamEntity entity, object param = null)
    {
    }

    public override void OnEvent(TeamEntity entity, object param)
    {
        base.OnEvent(entity, param);
    }

    protected override void OnProcessEvents(TeamEntity team, object param)
    {
        // The cast requires a Dictionary<string, object>: any other type throws
        // InvalidCastException, and a missing "tag1" key throws KeyNotFoundException.
        Dictionary<string, object> paramsDict = (Dictionary<string, object>)param;
        object tag = paramsDict["tag1"];
        // Tags that are not ePlayerEvent values are ignored, so no player state changes.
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
                // Goalkeepers are left in their current state after any finishing event.
                if (!playerEntity.IsGKP)
                {
                    playerEntity.FSM.ChangeState<StateOffTheBall>(null);
                }
            }
            else if (playerEvent == ePlayerEvent.eCatchBall)
            {
                if (!playerEntity.IsGKP)
                {
                    // For a catch, "tag3" must be a dictionary; the same object is passed on as
                    // the parameter of the new player state.
                    Dictionary<string, object> eventData = (Dictionary<string, object>)paramsDict["tag3"];
                    if (eventData.ContainsKey("catchMask"))
                    {
                        // A recognised mask selects the state; any other mask value leaves the
                        // player's state unchanged.
                        string catchMask = (string)eventData["catchMask"];
                        if (catchMask == "plyr_header")
                        {
                            // A header catch becomes a header shot only when the data carries an
                            // "action" of eHeaderShoot; otherwise it is a header pass catch.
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
                        // Without a "catchMask" key the catch is handled as an ordinary pass
                        // catch.
                        playerEntity.FSM.ChangeState<StateCatchPass>(paramsDict["tag3"]);
                    }
                }
            }
            else if (playerEvent == ePlayerEvent.eHeaderBall || playerEvent == ePlayerEvent.eStunBall)
            {
                Debug.Log(string.Format("OnProcessEvents -> [{0}]-[{1}-[{2}] StateTeamLongBall", playerEvent, playerEntity.Team.Id, playerEntity.PitchPosition));
                // Header and stun balls skip the long-ball logic and use the base class's choice
                // of next action.
                ExecuteAction(playerEntity, playerEvent, QueryNextAction(playerEntity, playerEvent));
            }
            else if (playerEvent == ePlayerEvent.eReceiveBall || playerEvent == ePlayerEvent.eDribbleFinished)
            {
                // A non-null goal event wins outright and is executed in the final else; every
                // other path below builds its own action.
                Dictionary<string, object> nextActionParams = QueryGoalEvent(playerEntity);
                if (nextActionParams == null)
                {
                    // Even inside the score zone there is a 5% chance of not shooting, in which
                    // case the long-ball or default branches are tried. The shot is issued with
                    // "success" set to false.
                    if (UnityEngine.Random.Range(0f, 1f) < 0.95f && playerEntity.IsInScoreZone)
                    {
                        nextActionParams = new Dictionary<string, object>();
                        nextActionParams.Add("action", ePlayerAction.eShoot);
                        nextActionParams.Add("success", false);
                        ExecuteAction(playerEntity, playerEvent, nextActionParams);
                    }
                    else if (playerEntity.PlayerPositionType == PlayerPosition.DEF ||
                            (playerEntity.PlayerPositionType != PlayerPosition.STK && m_passLongBallChanceBuffer.Evaluate(0.1f)))
                    {
                        // Defenders always reach this branch, other non-strikers only when the
                        // chance buffer passes, and strikers never. Only midfielders run the
                        // striker search; defenders go straight to the fallbacks below.
                        if (playerEntity.PlayerPositionType == PlayerPosition.MID)
                        {
                            // The sign of the team's goal z picks the direction the two filters
                            // use, and the else branch mirrors them.
                            if (playerEntity.Team.GoalPosition.z > 0)
                            {
                                // Both lists are sorted by z distance from the passer, so their
                                // first entries are the nearest defender and striker on their
                                // filtered sides. Example: passer z=10, defenders at 14 and 20,
                                // striker at 3 gives dDen=4 and dStr=7.
                                var denFront = playerEntity.Team.GetDefenders().Where(p => p.transform.position.z > playerEntity.transform.position.z).OrderBy(p => Mathf.Abs(p.transform.position.z - playerEntity.transform.position.z)).ToList();
                                var strikerFront = playerEntity.Team.GetStrikers().Where(p => p.transform.position.z < playerEntity.transform.position.z).OrderBy(p => Mathf.Abs(p.transform.position.z - playerEntity.transform.position.z)).ToList();

                                // A pass is only queried when there is at least one defender and
                                // at least one striker on the matching sides. Otherwise
                                // nextActionParams stays null and the random special kicks below are
                                // tried.
                                if (denFront.Count > 0 && strikerFront.Count > 0)
                                {
                                    var dDen = Mathf.Abs((denFront.FirstOrDefault().transform.position.z - playerEntity.transform.position.z));
                                    var dStr = Mathf.Abs((strikerFront.FirstOrDefault().transform.position.z - playerEntity.transform.position.z));
                                    // Only when the nearest defender is closer than the nearest
                                    // striker is a pass to the striker group queried; in the
                                    // example above 4 < 7 qualifies.
                                    if (dDen < dStr)
                                    {
                                        // The query goes to the whole striker group, not only the
                                        // nearest striker. The final true argument and eAll are
                                        // passed unchanged to QueryPassToPlayerGroup.
                                        QueryPassToPlayerGroup(ref nextActionParams, playerEntity, playerEntity.Team.GetStrikers(), PlayerPassSys.MinimumPassTime, true, PlayerQuadSpace.eAll);
                                    }
                                }
                            }
                            else
                            {
                                // Mirror of the branch above: defenders with smaller z and
                                // strikers with larger z than the passer.
                                var denFront = playerEntity.Team.GetDefenders().Where(p => p.transform.position.z < playerEntity.transform.position.z).OrderBy(p => Mathf.Abs(p.transform.position.z - playerEntity.transform.position.z)).ToList();
                                var strikerFront = playerEntity.Team.GetStrikers().Where(p => p.transform.position.z > playerEntity.transform.position.z).OrderBy(p => Mathf.Abs(p.transform.position.z - playerEntity.transform.position.z)).ToList();

                                if (denFront.Count > 0 && strikerFront.Count > 0)
                                {
                                    // Both lists are non-empty here, so FirstOrDefault returns the
                                    // nearest entry rather than null.
                                    var dDen = Mathf.Abs((denFront.FirstOrDefault().transform.position.z - playerEntity.transform.position.z));
                                    var dStr = Mathf.Abs((strikerFront.FirstOrDefault().transform.position.z - playerEntity.transform.position.z));
                                    //pass to striker
                                    if (dDen < dStr)
                                    {
                                        QueryPassToPlayerGroup(ref nextActionParams, playerEntity, playerEntity.Team.GetStrikers(), PlayerPassSys.MinimumPassTime, true, PlayerQuadSpace.eAll);
                                    }

                                }

                            }
                        }
                        // Reached when no striker pass was set up. A single roll p picks at most
                        // one special kick: p < 0.1 instant shot, p < 0.2 header shot, p < 0.3
                        // bicycle kick. For example, p = 0.25 tries a bicycle kick, and p = 0.5
                        // tries none.
                        if (nextActionParams == null)
                        {
                            float p = UnityEngine.Random.Range(0f, 1f);
                            if (p < 0.1f)
                            {
                                nextActionParams = PlayerPassSys.QueryShootInstantPassEvent(playerEntity, playerEntity.Pitch.MinimumPassDistanceYards, false, 0f);
                            }
                            else if (p < 0.2f)
                            {
                                nextActionParams = PlayerPassSys.QueryHeaderShootPassEvent(playerEntity, playerEntity.Pitch.ShortPassYards, false, 0f);
                            }
                            else if (p < 0.3f)

                            {   nextActionParams = PlayerPassSys.QueryBicycleKickPassEvent(playerEntity, playerEntity.Pitch.ShortPassYards, false, 0f);

                            }
                            // Any of the special queries can return null, so a medium-range long
                            // ball is tried next, with the 0.75f and eAll arguments passed
                            // unchanged.
                            if (nextActionParams == null)
                            {
                                nextActionParams = PlayerPassSys.QueryLongBallPassEvent(null, playerEntity, true, playerEntity.Pitch.MediumPassYards, false, 0.75f, PlayerQuadSpace.eAll);
                            }
                        }

                        if (nextActionParams == null)
                        {
                            // SolvePlayerPass is the last resort, so ExecuteAction receives
                            // whatever it returns.
                            nextActionParams = SolvePlayerPass(playerEntity);
                        }
                        ExecuteAction(playerEntity, playerEvent, nextActionParams);
                    }
                    else
                    {
                        // Strikers, and non-defenders whose chance check failed, fall back to the
                        // base class's next-action query.
                        ExecuteAction(playerEntity, playerEvent, QueryNextAction(playerEntity, playerEvent));
                    }
                }

                else
                {
                    ExecuteAction(playerEntity, playerEvent, nextActionParams);
                }
            }
        }
    }

    /// <summary>
    /// Builds a grid of quads over the given bounds, keyed by integer, from the team bounds list.
    /// Defending teams, and non-strikers asking for eAll, get a quad scored against the opponent.
    /// Other players get a random quad from keys 0–2 or 6–8, depending on goal direction. Returns
    /// null when the grid, the scored grid or the chosen list is empty.
    /// </summary>
    public override SpacialQuad QueryMoveIntoSpace(PlayerEntity entity, Vector3 position, Bounds bounds, PlayerQuadSpace quadSpace = PlayerQuadSpace.eAll)
    {
        List<Bounds> teamBoundsList = SpacialQuadTree.TeamBoundsList;
        TeamEntity opponentTeam = Simulation.Instance.GetOpponentTeam(entity);
        List<Bounds> polygonSpaceBounds = SpacialQuadTree.ComputeAreaBoundsSpace(bounds, teamBoundsList);
        Dictionary<int, List<SpacialQuad>> gridDict = SpacialQuadTree.ComputeGridBoundsSpacials(entity, polygonSpaceBounds, bounds);
        if (gridDict.Count > 0)
        {
            // If the scoring branch yields an empty grid, the method returns null; it does not
            // fall through to the random-pick branches.
            if (entity.Team.Side == TeamSide.DEF || (entity.PlayerPositionType != PlayerPosition.STK && quadSpace == PlayerQuadSpace.eAll))
            {
                Dictionary<int, List<SpacialQuad>> newGridDict = SpacialQuadTree.ScoreAreaBoundsGridSpace(opponentTeam, gridDict);
                if (newGridDict.Count > 0)
                {
                    return SpacialQuadTree.ScoreGridSpace(opponentTeam, newGridDict);
                }
            }
            else if (entity.Team.GoalPosition.z > 0)
            {
                // The integer Random.Range excludes its maximum, so keys 0, 1 or 2 are chosen. The
                // indexer then throws if that key is absent from gridDict.
                int index = UnityEngine.Random.Range(0, 3);

                List<SpacialQuad> quadList = gridDict[index];
                if (quadList.Count > 0)
                {
                    return quadList.ElementAt(UnityEngine.Random.Range(0, quadList.Count));
                }
            }
            else
            {
                // Likewise keys 6, 7 or 8; Random.Range(6, 9) never returns 9.
                int index = UnityEngine.Random.Range(6, 9);

                List<SpacialQuad> quadList = gridDict[index];
                if (quadList.Count > 0)
                {
                    return quadList.ElementAt(UnityEngine.Random.Range(0, quadList.Count));
                }
            }
        }
        return null;
    }


    public override void Execute(TeamEntity entity)
    {
        base.Execute(entity);
    }

    public override void Exit(TeamEntity entity)
    {
    }
}
