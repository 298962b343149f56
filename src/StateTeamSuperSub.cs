/*
 * Routes player events for a team whose play favours teammates flagged HalftimeSub. Each message
 * is a dictionary with the event in tag1, the player in tag2 and, for catches, the catch
 * parameters in tag3. When an action finishes, outfield players go off the ball; a caught ball
 * picks a player state from the catch mask; headers and stuns defer to QueryNextAction. On
 * receiving the ball or finishing a dribble, a goal event is tried first, then a likely shot in
 * the score zone, then a gated pass to a flagged player, and finally the regular player query.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Linq;
using DG.Tweening;

using FSMC.Runtime;

public class StateTeamSuperSub : StateTeamCore
{
    #region Team State Override
    public override void Enter(TeamEntity entity, object param = null)
    {
    }

    public override void OnEvent(TeamEntity entity, object param)
    {
        base.OnEvent(entity, param);
    }

    protected override void OnProcessEvents(TeamEntity team, object param)
    {
        // The cast throws unless param is a string-keyed dictionary, and a message whose tag1 is
        // not an ePlayerEvent falls through every branch and does nothing.
        Dictionary<string, object> msg = (Dictionary<string, object>)param;

        object tag1 = msg["tag1"];

        if (tag1 is ePlayerEvent)
        {
            ePlayerEvent ev = (ePlayerEvent)tag1;
            PlayerEntity entity = (PlayerEntity)msg["tag2"];
            if (ev == ePlayerEvent.eTackleFinished ||
                ev == ePlayerEvent.ePassFinished ||
                ev == ePlayerEvent.eHeaderFinished ||
                ev == ePlayerEvent.eStunFinish ||
                ev == ePlayerEvent.eShootFinshed)
            {
                // Goalkeepers keep their current state when an action finishes, so only outfield
                // players are sent off the ball.
                if (!entity.IsGKP) entity.FSM.ChangeState<StateOffTheBall>();
            }
            else if (ev == ePlayerEvent.eCatchBall)
            {
                if (entity.IsGKP) return;

                // tag3 must hold the catch parameters here. Without a catchMask key the player
                // takes a plain StateCatchPass, and a mask that matches none of the three names
                // leaves the state unchanged.
                Dictionary<string, object> param_catch_ball = (Dictionary<string, object>)msg["tag3"];
                if (param_catch_ball.ContainsKey("catchMask"))
                {
                    String mask = (string)param_catch_ball["catchMask"];
                    if (mask == "plyr_header")
                    {
                        // A header catch becomes a header shot only when the parameters carry an
                        // action equal to eHeaderShoot; otherwise it is a header pass catch.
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
                UnityEngine.Debug.Log(String.Format("OnProcessEvents -> [{0}]-[{1}-[{2}] StateTeamLongBall",ev, entity.Team.Id, entity.PitchPosition));

                ExecuteAction(entity, ev, QueryNextAction(entity, ev));
             }
            else if (ev == ePlayerEvent.eReceiveBall || ev == ePlayerEvent.eDribbleFinished)
            {
                // A non-null goal event wins outright and is executed as it is, skipping the shot
                // and pass choices below.
                Dictionary<string, object> action = QueryGoalEvent(entity);
                if (action == null)
                {
                    // The substitute pass may only go to teammates with HalftimeSub set, and an
                    // empty list rules that branch out.
                    List<PlayerEntity> players = team.Players.Where(p => p.HalftimeSub).ToList();
                    // Inside the score zone a roll below 0.95 forces a shot with its success flag
                    // false, so about 19 of 20 such receptions shoot; outside the zone this branch
                    // is never taken.
                    if (UnityEngine.Random.Range(0f, 1f) < 0.95 && entity.IsInScoreZone)
                    {
                        action = new Dictionary<string, object>();
                        action.Add("action", ePlayerAction.eShoot);
                        action.Add("success", false);
                        ExecuteAction(entity, ev, action);
                    }
                    else if (m_passBuffer.Evaluate(0.5f) && players.Count > 0)
                    {
                        // The result of this pass query is executed; the regular player query is
                        // used only when it yields no action.
                        action = PlayerPassSys.QueryPassEvent(null, entity, players,
                                                              true, entity.Pitch.MediumPassYards, false, 0.75f,
                                                              PlayerQuadSpace.eAll, 0.707f);


                        // perform the pass to a substitute, else a regular action
                        ExecuteAction(entity, ev, action ?? QueryPlayerAction(entity));
                    }
                    else
                    {
                        // solve regular events
                        ExecuteAction(entity, ev, QueryPlayerAction(entity));
                    }

                }
                else ExecuteAction(entity, ev, action);
            }

        }

    }

    public override void Execute(TeamEntity entity)
    {
        base.Execute(entity);
    }

    public override void Exit(TeamEntity entity)
    {

    }
    #endregion

    #region Team State Support
    #endregion

    #region members
    /// <summary>
    /// Built once per state object with arguments 2 and 6, and consulted through Evaluate(0.5f)
    /// before each substitute pass.
    /// </summary>
    PlayerEventChanceBuffer m_passBuffer = new PlayerEventChanceBuffer(2, 6);
    #endregion
}
