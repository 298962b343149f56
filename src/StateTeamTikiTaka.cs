/*
 * Drives a short-passing team state in which passes go only to outfield teammates whose pitch
 * positions TCTikiTaka.m_passTable lists for the carrier's position. Messages arrive as
 * dictionaries with the event in tag1, the player in tag2 and catch parameters in tag3.
 * QueryNextAction also drops recent receivers, kept in a small queue, so the ball is not passed
 * straight back. The event handler queries the same pass group directly and falls back to
 * SolvePlayerPass when no pass is found. Move-into-space areas are held to a small square around
 * the requested position.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using DG.Tweening;

using FSMC.Runtime;

public class StateTeamTikiTaka : StateTeamCore
{
    #region Team State Override
    public override void Enter(TeamEntity entity, object param = null)
    {
    }

    public override void OnEvent(TeamEntity entity, object param)
    {
        base.OnEvent(entity, param);
    }

    public override void Execute(TeamEntity entity)
    {
        base.Execute(entity);
    }

    /// <summary>
    /// Builds the candidate list, removes recent receivers and asks PlayerPassSys for a pass of at
    /// least the minimum pass distance. On success it records the receiver; if no pass is found it
    /// returns SolvePlayerPass and leaves the history unchanged.
    /// </summary>
    public override Dictionary<string, object> QueryNextAction(PlayerEntity entity, ePlayerEvent ev)
    {
        Dictionary<string, object> action = null;

        // The table entry for the carrier's position holds the positions allowed to receive, and
        // goalkeepers are excluded even if their position is listed.
        List<PlayerEntity> players = entity.Team.Players.Where(p => {
                                                                        return !(p.IsGKP) && 
                                                                               TCTikiTaka.m_passTable[entity.PitchPosition].Contains(p.PitchPosition);
                                                                    }).ToList();
        // prevent return passes
        players = players.Where(p => { return !m_passPlayerHistory.Contains(p); }).ToList();

        action = PlayerPassSys.QueryPassEvent(null, entity, players,
                                                              true, entity.Pitch.MinimumPassDistanceYards, true, 0.75f,
                                                              PlayerQuadSpace.eAll, 0.707f);

        if (action == null)
        {  
            action = SolvePlayerPass(entity);
        }   
        else 
        {
            // Dequeuing only when more than two are stored keeps at most three receivers: with
            // three queued, a fourth pass drops the oldest before adding the new one, so the queue
            // stays at three.
            if (m_passPlayerHistory.Count > 2) m_passPlayerHistory.Dequeue();
            // The action must carry the receiver under playerEntity, because a missing key makes
            // the indexer throw.
            m_passPlayerHistory.Enqueue((PlayerEntity)action["playerEntity"]);

        }

        return action;        
    }

    protected override void OnProcessEvents(TeamEntity team, object param)
    {
        // Non-event tag1 values are ignored. Finished actions send outfield players off the ball,
        // and catches choose a player state from the catch mask.
        Dictionary<string, object> msg = (Dictionary<string, object>)param;

        object tag1 = msg["tag1"];

        if (tag1 is ePlayerEvent)
        {
            ePlayerEvent ev = (ePlayerEvent)tag1;
            PlayerEntity entity = (PlayerEntity)msg["tag2"];
            Debug.LogFormat("StateTeamTikiTaka -> OnProcessEvents ev:{0}", ev);
            if (ev == ePlayerEvent.eTackleFinished ||
                ev == ePlayerEvent.ePassFinished ||
                ev == ePlayerEvent.eHeaderFinished ||
                ev == ePlayerEvent.eStunFinish ||
                ev == ePlayerEvent.eShootFinshed)
            {
                if (!entity.IsGKP) entity.FSM.ChangeState<StateOffTheBall>();
            }
            else if (ev == ePlayerEvent.eCatchBall)
            {
                if (entity.IsGKP) return;

                Dictionary<string, object> param_catch_ball = (Dictionary<string, object>)msg["tag3"];
                if (param_catch_ball.ContainsKey("catchMask"))
                {
                    String mask = (string)param_catch_ball["catchMask"];
                    if (mask == "plyr_header")
                    {
                        if (param_catch_ball.ContainsKey("action") && ((ePlayerAction)param_catch_ball["action"] == ePlayerAction.eHeaderShoot))
                        {
                            entity.FSM.ChangeState<StateHeaderShoot>(msg["tag3"]);
                        }
                        else
                        {
                            entity.FSM.ChangeState<StateCatchPassHeader>(msg["tag3"]);
                        }
                    }
                    else if (mask == "plyr_bicycle_kick")
                    {
                        entity.FSM.ChangeState<StateBicycleKick>(msg["tag3"]);
                    }
                    else if (mask == "plyr_strike_r")
                    {
                        entity.FSM.ChangeState<StateShootInstant>(msg["tag3"]);
                    }
                    else
                    {
                    }
                }
                else
                {
                    entity.FSM.ChangeState<StateCatchPass>(msg["tag3"]);
                }
            }
            else if (ev == ePlayerEvent.eHeaderBall || ev == ePlayerEvent.eStunBall)
            {
                Dictionary<string, object> action = null;
                // Unlike QueryNextAction, this candidate list keeps recent receivers, and no
                // receiver is added to the history.
                List<PlayerEntity> players = entity.Team.Players.Where(p => {
                                                                                return !(p.IsGKP) && 
                                                                                       TCTikiTaka.m_passTable[entity.PitchPosition].Contains(p.PitchPosition);
                                                                            }).ToList();

                // QueryPassToPlayerGroup fills action through ref and reports success; on failure
                // SolvePlayerPass supplies the pass instead.
                if (!QueryPassToPlayerGroup(ref action, entity, players, PlayerPassSys.MinimumPassTime, true, PlayerQuadSpace.eAll))
                {  
                    action = SolvePlayerPass(entity);
                }   



                // A header or stun is played at once as an instant pass rather than through
                // ExecuteAction.
                PlayerPassSys.PassInstant(action, entity, true, false);
            }
            else if (ev == ePlayerEvent.eReceiveBall || ev == ePlayerEvent.eDribbleFinished)
            {
                // A goal event, when found, is executed directly; otherwise the ball goes to a
                // pass-table teammate, with SolvePlayerPass as the fallback.
                Dictionary<string, object> action = QueryGoalEvent(entity);
                if (action == null)
                {
                    List<PlayerEntity> players = entity.Team.Players.Where(p => {
                                                                                    return !(p.IsGKP) && 
                                                                                           TCTikiTaka.m_passTable[entity.PitchPosition].Contains(p.PitchPosition);
                                                                                }).ToList();

                    if (!QueryPassToPlayerGroup(ref action, entity, players, PlayerPassSys.MinimumPassTime, true, PlayerQuadSpace.eAll))
                    {  
                        action = SolvePlayerPass(entity);
                    }   
                    
                    ExecuteAction(entity, ev, action);
                }
                else
                {
                    ExecuteAction(entity, ev, action);
                }

            }

        }

    }

    public override bool QueryMoveIntoSpaceBounds(PlayerEntity e, Vector3 position, ref Bounds bounds)
    {
        // Always succeeds, giving a square DEFYards wide on each side, converted to pitch units,
        // centred on position and flat in height; with DEFYards at 4 the box spans 4 by 4 yards.
        bounds.center = position;
        bounds.size = new Vector3(e.Pitch.YardsToUnits(DEFYards), 0.0f, e.Pitch.YardsToUnits(DEFYards));

        return true;
    }

    Dictionary<string, object> SolveTikiTakaPass(PlayerEntity entity)
    {
        // Queries a pass within ShortPassYards, and a null result is returned unchanged.
        Dictionary<string, object> action = PlayerPassSys.QueryPassEvent(null, entity, true,
                                                                         entity.Pitch.ShortPassYards,
                                                                         -1, true, 0.75f,
                                                                         PlayerQuadSpace.eAll, 0.707f);
        if (action != null && !action.ContainsKey("catchMask"))
        {
            // The int overload of Random.Range excludes its maximum, so rnd is 0 or 1 and each
            // stun-pass side is picked about half the time; easing is set to linear only when a
            // mask is added.
            float rnd = (float)UnityEngine.Random.Range(0, 2);
            if (rnd == 0) action.Add("catchMask", "plyr_stun_pass_l");
            else action.Add("catchMask", "plyr_stun_pass_r");
            action["easeType"] = Ease.Linear;
        }
        return action;
    }

    public override void Exit(TeamEntity entity)
    {

    }
    #endregion

    #region Team State Support
    #endregion

    #region members
    private static int DEFYards = 4;

    /// <summary>
    /// Holds the receivers of the most recent passes chosen by QueryNextAction, oldest first,
    /// capped at three.
    /// </summary>
    Queue<PlayerEntity> m_passPlayerHistory = new Queue<PlayerEntity>();
    protected PlayerEventChanceBuffer m_passTIKIBuffer = new PlayerEventChanceBuffer(4, 5);
    int m_passCountHistory = 0;
    int m_passPlayerHistorCount = 0;
    #endregion
}
