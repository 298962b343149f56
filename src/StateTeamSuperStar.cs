/*
 * Decides what each player does when a player event reaches a team using this style, with passes
 * steered toward the one player returned by GetHighestStrikerOrMidPlayer. OnProcessEvents reads
 * the event, the player and the payload out of a dictionary. Finished actions send outfield
 * players back to StateOffTheBall, and catches switch state according to the payload's catchMask.
 * Header and stun events use QueryNextAction, while receptions and finished dribbles go through a
 * chain of choices that ends in fallbacks. The pass buffer is the only state kept between calls,
 * and Enter and Exit do nothing.
 */
using FullSerializer;
using Stateless;
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// All attacking play runs through one player, the team's highest striker or midfielder.
/// </summary>
public class StateTeamSuperStar : StateTeamCore
{
    /// <summary>
    /// This buffer is built with 4 and 5 and is checked once for each reception that reaches the
    /// star branch, so its state carries over from one reception to the next.
    /// </summary>
    private PlayerEventChanceBuffer m_passBuffer = new PlayerEventChanceBuffer(4, 5);

    public StateTeamSuperStar() : base()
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
        Dictionary<string, object> paramsDict = (Dictionary<string, object>)param;
        // "tag1" holds the event, "tag2" the player and "tag3" the catch payload. Events that are
        // not player events are ignored.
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
                // Goalkeepers are left alone here, so their own state machine decides what they do
                // next.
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
                    // If there is no catchMask, the player makes an ordinary catch pass. A
                    // catchMask that matches none of the branches leaves the state unchanged.
                    if (eventData.ContainsKey("catchMask"))
                    {
                        string catchMask = (string)eventData["catchMask"];
                        if (catchMask == "plyr_header")
                        {
                            // A header catch becomes a header shot only when the payload's action
                            // is eHeaderShoot. Any other header catch becomes a header pass.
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
                Debug.Log(string.Format("OnProcessEvents -> [{0}]-[{1}-[{2}] StateTeamSuperStar", playerEvent, playerEntity.Team.Id, playerEntity.PitchPosition));
                ExecuteAction(playerEntity, playerEvent, QueryNextAction(playerEntity, playerEvent));
            }
            else if (playerEvent == ePlayerEvent.eReceiveBall || playerEvent == ePlayerEvent.eDribbleFinished)
            {
                // When QueryGoalEvent returns a goal event, it is used directly and none of the
                // choices below run.
                Dictionary<string, object> nextActionParams = QueryGoalEvent(playerEntity);
                if (nextActionParams == null)
                {

                    // The star is looked up once for each reception, before any choice is made.
                    // The comparison below then keeps the star from passing to itself.
                    PlayerEntity striker = team.GetHighestStrikerOrMidPlayer();

                    // The 5% miss lets a player in the score zone fall through to the passing
                    // branches. The "success" flag is set to false and left for ExecuteAction to
                    // read.
                    if (UnityEngine.Random.Range(0f, 1f) < 0.95 && playerEntity.IsInScoreZone)
                    {
                        nextActionParams = new Dictionary<string, object>();
                        nextActionParams.Add("action", ePlayerAction.eShoot);
                        nextActionParams.Add("success", false);
                        ExecuteAction(playerEntity, playerEvent, nextActionParams);
                    }
                    else if (striker != playerEntity && Vector3.Distance(playerEntity.transform.position, striker.transform.position) > playerEntity.Pitch.YardsToUnits(playerEntity.Pitch.MinimumPassDistanceYards))
                    {
                        // With 0.5 passed to the buffer, about half of these receptions try a
                        // direct pass to the star. The rest roll for a special kick.
                        if (m_passBuffer.Evaluate(0.5f))
                        {
                            // This is reached only when the carrier is not the star and the star
                            // is farther away than MinimumPassDistanceYards, converted to units.
                            // If this query returns null, no special kick is tried, and the later
                            // ?? falls back to QueryPlayerAction.
                            nextActionParams = PlayerPassSys.QueryPassEvent(null, playerEntity, striker, true, playerEntity.Pitch.MinimumPassDistanceYards, false, 0.75f, PlayerQuadSpace.eAll);
                        }
                        else
                        {
                            // Special kicks are tried only outside the score zone, and then half
                            // of the time. The roll splits into 25% bicycle kick, 25% header shot
                            // and 50% instant shot.
                            if (!playerEntity.IsInScoreZone && UnityEngine.Random.Range(0f, 1f) < 0.5f)
                            {
                                // For example, a roll of 0.3 is not below 0.25 but is below 0.5,
                                // so a header shot is queried.
                                float rand = UnityEngine.Random.Range(0f, 1f);
                                if (rand < 0.25f)
                                {
                                    nextActionParams = PlayerPassSys.QueryBicycleKickPassEvent(playerEntity, playerEntity.Pitch.ShortPassYards, false, 0f);
                                }
                                else if (rand < 0.5f)
                                {
                                    nextActionParams = PlayerPassSys.QueryHeaderShootPassEvent(playerEntity, playerEntity.Pitch.ShortPassYards, false, 0f);
                                }
                                else
                                {
                                    nextActionParams = PlayerPassSys.QueryShootInstantPassEvent(playerEntity, playerEntity.Pitch.MinimumPassDistanceYards, false, 0f);
                                }
                            }

                            // This covers the cases where no special kick was rolled, or where the
                            // chosen kick's query found no target.
                            if (nextActionParams == null)
                            {
                                nextActionParams = SolvePlayerPass(playerEntity);
                            }


                        }
                        // The ?? fallback catches a null from either the pass to the star or
                        // SolvePlayerPass.
                        ExecuteAction(playerEntity, playerEvent, nextActionParams ?? QueryPlayerAction(playerEntity));
                    }
                    else
                    {
                        // The carrier is the star, or the star is within the minimum pass
                        // distance, so the ordinary player action is used.
                        ExecuteAction(playerEntity, playerEvent, QueryPlayerAction(playerEntity));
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
    /// This style adds no per-frame team logic beyond the base class.
    /// </summary>
    public override void Execute(TeamEntity entity)
    {
        base.Execute(entity);

    }

    public override void Exit(TeamEntity entity)
    {
    }
}
