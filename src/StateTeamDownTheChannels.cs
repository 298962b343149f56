/*
 * Team tactic that turns player events into next states and actions. Finishing events send
 * outfield players to StateOffTheBall. Caught balls pick a receive state from the catch trigger
 * name, and header or stun events run the queried next action. On receiving the ball or ending a
 * dribble, a goal event takes priority. Otherwise chance buffers choose between a channel pass, a
 * score-zone play (pass, bicycle kick or first-time shot) and the default player action.
 */
using System.Collections.Generic;
using UnityEngine;

public class StateTeamDownTheChannels : StateTeamCore
{
	private PlayerEventChanceBuffer m_passBuffer = new PlayerEventChanceBuffer (3,5);
	private PlayerEventChanceBuffer m_crossPassBuffer = new PlayerEventChanceBuffer (2,4);

	public StateTeamDownTheChannels()
	{
	}

	public override void Enter(TeamEntity entity, object param = null)
	{
	}
		
	public override void OnEvent(TeamEntity entity, object param){
		base.OnEvent (entity, param);
	}

	protected override void OnProcessEvents( TeamEntity team, object param)
	{
		Dictionary<string,object> dict = param as Dictionary<string,object>;

		// The "tag1" key must be present. Events that are not player events are ignored here.
		object obj = dict["tag1"];
		if (obj is ePlayerEvent) {
			PlayerEntity entity = (PlayerEntity)dict ["tag2"];
			ePlayerEvent pEvent = (ePlayerEvent)obj;

			if (pEvent == ePlayerEvent.eTackleFinished ||
				pEvent == ePlayerEvent.ePassFinished ||
				pEvent == ePlayerEvent.eHeaderFinished ||
				pEvent == ePlayerEvent.eStunFinish ||
				pEvent == ePlayerEvent.eShootFinshed
			) {
				// Goalkeepers are left in their current state for these events.
				if (entity.IsGKP == false) {
					entity.FSM.ChangeState<StateOffTheBall>(null);
				}
			}
			else if (pEvent == ePlayerEvent.eCatchBall) {
				if (entity.IsGKP == false) {
					Dictionary<string,object> catchDict = (Dictionary<string,object>)dict["tag3"];

					// A catchMask other than the three handled names changes no state; without the
					// key, a plain pass catch is used.
					if (catchDict.ContainsKey ("catchMask")) {
						string catchMask = (string)catchDict["catchMask"];
						if(catchMask=="plyr_header"){
							// A header becomes a header shot only when the action key says
							// eHeaderShoot.
							if(catchDict.ContainsKey("action") && (ePlayerAction)catchDict["action"]==ePlayerAction.eHeaderShoot)
								entity.FSM.ChangeState<StateHeaderShoot>(dict["tag3"]);
							else 
								entity.FSM.ChangeState<StateCatchPassHeader>(dict["tag3"]);
						}else if(catchMask=="plyr_bicycle_kick")
							entity.FSM.ChangeState<StateBicycleKick>(dict["tag3"]);
						else if(catchMask=="plyr_strike_r")
							entity.FSM.ChangeState<StateShootInstant>(dict["tag3"]);
					} else
						entity.FSM.ChangeState<StateCatchPass>(dict["tag3"]);
				}
			}
			else if(pEvent == ePlayerEvent.eHeaderBall || pEvent == ePlayerEvent.eStunBall){
				
				Debug.Log(string.Format("OnProcessEvents -> [{0}]-[{1}-[{2}] StateTeamDownTheChannels", pEvent, entity.Team.Id, entity.PitchPosition));
				ExecuteAction( entity, pEvent, QueryNextAction(entity, pEvent));

			} else if (pEvent == ePlayerEvent.eReceiveBall || pEvent == ePlayerEvent.eDribbleFinished) {
				// A non-null goal event is executed directly and skips all pass logic.
				Dictionary<string,object> act = QueryGoalEvent (entity);

				if (act == null) {
					// Both buffers are fields, so their state is kept across events.
					if (m_passBuffer.Evaluate (0.75f)) {
						if (m_crossPassBuffer.Evaluate (0.25f)) {
							PlayerNavigationSys.eChannelSpace channelSpace = PlayerNavigationSys.IsPlayerInChannelBounds (entity);
							// When the player is outside a channel, the default action is run for this
							// event.
							if(channelSpace != PlayerNavigationSys.eChannelSpace.eChannelNone){
								List<PlayerEntity> players = PlayerNavigationSys.GetPlayersInScoreZone (entity.Team);
								if (players.Count > 0) {
									// Only a player outside the score zone tries these plays, and
									// only half the time. A roll below 0.5 queries a bicycle-kick
									// pass; otherwise it queries a first-time-shot pass.
									if (entity.IsInScoreZone == false && Random.Range (0.0f, 1.0f) < 0.50f) {
										float bplustype = Random.Range (0.0f, 1.0f);
										if(bplustype<0.25f)
											act = PlayerPassSys.QueryBicycleKickPassEvent (entity, entity.Pitch.ShortPassYards, false);
										else
										if(bplustype<0.5f)
											act = PlayerPassSys.QueryBicycleKickPassEvent (entity, entity.Pitch.ShortPassYards, false);
										else
											act = PlayerPassSys.QueryShootInstantPassEvent (entity, entity.Pitch.MinimumPassDistanceYards, false);
									}

									if (act == null) {
										// Passes to a random score-zone player, with
										// SolvePlayerPass as the last resort.
										PlayerEntity target = players [Random.Range (0, players.Count)];
										act = PlayerPassSys.QueryPassEvent (null, entity, target, true, entity.Pitch.MinimumPassDistanceYards);
										if (act == null)
											act = SolvePlayerPass (entity);
									}
									ExecuteAction (entity, pEvent, act);
								} else {
									// With nobody in the score zone, the player passes along the
									// channel instead.
									act = PlayerPassSys.QueryChannelPassEvent (null, entity, true, entity.Pitch.MinimumPassDistanceYards);
									if (act == null)
										act = SolvePlayerPass (entity);
									ExecuteAction (entity, pEvent, act);
								}

							} else
								ExecuteAction (entity, pEvent, QueryPlayerAction (entity));
						} else {
							act = PlayerPassSys.QueryChannelPassEvent (null, entity, true, entity.Pitch.MinimumPassDistanceYards);
							if (act == null)
								act = SolvePlayerPass (entity);
							ExecuteAction (entity, pEvent, act);
						}

					} else
						ExecuteAction (entity, pEvent, QueryPlayerAction (entity));
				} else {
					ExecuteAction (entity, pEvent, act); 
				}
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
}
