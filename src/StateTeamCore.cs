/*
 * Decides and applies what a team's players do next when player events reach the team's state
 * machine. OnEvent lets events through only while the simulation is playing and hands them to
 * OnProcessEvents, which unpacks an event, its player and its data from a dictionary. Finished
 * actions send outfield players back to StateOffTheBall, caught balls pick a catch or shoot state
 * by catch mask, and header, stun, receive and dribble events go through QueryNextAction and then
 * ExecuteAction. QueryNextAction tries a scheduled goal through QueryGoalEvent first, then a
 * per-role choice among shooting, dribbling, special kicks and passes, each with a chain of
 * fallbacks. Results travel as string-keyed dictionaries, and the four pass chance buffers are
 * instance fields read across calls.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;

/// <summary>
/// The virtual members are the points a derived team state can override; the base versions either
/// return neutral values or run the default decision logic below.
/// </summary>
public class StateTeamCore : FSMState<TeamEntity>
{
    protected PlayerPassSys.CallbackDestinationEventHandler m_destinationEventHandler;
    
    /// <summary>
    /// Used only by QueryPlayerDEFPass to pick between passing back to another defender and passing
    /// forward. The same buffer object is reused for every such decision.
    /// </summary>
    protected PlayerEventChanceBuffer m_passDEFBuffer =  new PlayerEventChanceBuffer( 2, 4);
    /// <summary>
    /// Read by QueryPlayerMIDPass once the forward branch is taken, to choose strikers first or
    /// midfielders first.
    /// </summary>
    protected PlayerEventChanceBuffer m_passMIDtoSTKBuffer = new PlayerEventChanceBuffer(2,4);
    /// <summary>
    /// First choice in QueryPlayerMIDPass: a true Evaluate leads to the forward (striker or
    /// midfielder) branch, a false one to the defender-or-striker branch.
    /// </summary>
    protected PlayerEventChanceBuffer m_passMIDtoMIDBuffer = new PlayerEventChanceBuffer( 2, 4);
    /// <summary>
    /// The only buffer built with different arguments. Both QueryPlayerSTKAction and
    /// QueryPlayerSTKPass read this same object, so a striker decision that falls through to
    /// QueryPlayerSTKPass evaluates it twice in one call.
    /// </summary>
    protected PlayerEventChanceBuffer m_passSTKtoMIDBuffer = new PlayerEventChanceBuffer( 1, 3);

    /// <summary>
    /// Entering this state sets nothing up; decisions are made when OnEvent delivers player events.
    /// </summary>
    public override void Enter (TeamEntity entity, object param = null)
	{
        
	}
	
	//this will execute when the state is updated
	public override void Execute(TeamEntity entity)
	{
       
    }

    /// <summary>
    /// Base version never supplies bounds: it returns false and leaves the ref bounds as the caller
    /// passed them.
    /// </summary>
    public virtual bool QueryMoveIntoSpaceBounds( PlayerEntity e, Vector3 position, ref Bounds bounds )
    {
        // Derived states that want a player to move into space override this to fill bounds and
        // return true.
        return false;
    }

    /// <summary>
    /// Default tracking area is the whole pitch, copied over whatever bounds the caller passed in.
    /// </summary>
    public virtual void QueryTrackPlayerBounds( TeamEntity team, ref Bounds bounds )
    {
        bounds = team.Pitch.Bounds;
    }

    #region DestinationEvent
        
        /// <summary>
        /// Returns the origin for any param; nothing in this state reads param here.
        /// </summary>
        public Vector3 StateTeamCore_DestinationEventHandler( object param )
        {
            return Vector3.zero;
        }

        /// <summary>
        /// Private twin of the handler above, also returning the origin whatever it is given.
        /// </summary>
        Vector3 StateTeamCore_CallbackPassDestinationEvent( object param )
        {
            return Vector3.zero;
        }
    
    #endregion

    #region MoveInSpace
            
            /// <summary>
            /// Finds one target quad for a player to run into, inside the given bounds. Steps: clip
            /// the team bounds list to the area, split the areas into quads grouped by an int key,
            /// score those groups against the opponents, then pick a single best quad. Returns null
            /// when no quads come out, when scoring leaves no groups, or when quadSpace is anything
            /// other than eAll.
            /// </summary>
            public virtual SpacialQuad QueryMoveIntoSpace( PlayerEntity entity, Vector3 position, Bounds bounds, PlayerQuadSpace quadSpace = PlayerQuadSpace.eAll )
            {
                   
                // The team bounds list comes from SpacialQuadTree and is passed on, not changed,
                // here.
                List<Bounds> teamBoundsSpace = SpacialQuadTree.TeamBoundsList;

                // Opponents are looked up from the player, and scoring below rates quads by how
                // near they are to this team.
                TeamEntity opponentTeam = Simulation.Instance.GetOpponentTeam( entity );
             
                //compute area space
                List<Bounds> areaBoundsSpace = SpacialQuadTree.ComputeAreaBoundsSpace(bounds, teamBoundsSpace);
                
                //compute quads for areas
                Dictionary<int, List<SpacialQuad>> quadSpaceDict = SpacialQuadTree.ComputeGridBoundsSpacials( entity, areaBoundsSpace, bounds );
               
                
                // Only eAll goes on to scoring; every other PlayerQuadSpace value falls through to
                // the null return even when quads exist.
                if( quadSpaceDict.Count > 0 && quadSpace == PlayerQuadSpace.eAll )
                {
                    //filter down each each of the quads to an optimal prospect to trim the field down further

                    //score all quad spacials for each zone
                    Dictionary<int, List<SpacialQuad>> scoredSpaceDictionary = SpacialQuadTree.ScoreAreaBoundsGridSpace( opponentTeam, quadSpaceDict );
                    
                    // An empty scored dictionary means no quad survived scoring, so the caller
                    // gets null rather than a default quad.
                    if( scoredSpaceDictionary.Count > 0 )
                    {
                        //get optimal space, i.e. not near an opponent or near one of your entity's team mate pitch positions
                        SpacialQuad optimalSelectedSpacialQuad = SpacialQuadTree.ScoreGridSpace( opponentTeam, scoredSpaceDictionary );
                        
                    	return optimalSelectedSpacialQuad;
                    }
                }

                return null;
            }

    #endregion

    #region ProcessEvent
        
        /// <summary>
        /// param must be a Dictionary&lt;string,object&gt; holding "tag1"; any other object makes
        /// the cast throw InvalidCastException, and a missing "tag1" throws KeyNotFoundException.
        /// "tag2" holds the acting player and "tag3" holds the event data.
        /// </summary>
        protected virtual void OnProcessEvents( TeamEntity team, object param )
        {
            Dictionary<string,object> paramsDict = (Dictionary<string, object>) param;

            object tag1 = paramsDict["tag1"];
            
            // A tag1 that is not an ePlayerEvent is ignored and the call does nothing.
            if(tag1 is ePlayerEvent)
            {
                ePlayerEvent ev = (ePlayerEvent) tag1;
                 
                // Read for every player event, so "tag2" must be present and be a PlayerEntity for
                // all of them.
                PlayerEntity sourcePlayerEntity = (PlayerEntity) paramsDict["tag2"];

                // Any finished action returns the player to off-the-ball play. Goalkeepers are
                // skipped here and left in whatever state they are in.
                if(ev == ePlayerEvent.eTackleFinished || ev == ePlayerEvent.ePassFinished || ev == ePlayerEvent.eHeaderFinished || ev == ePlayerEvent.eStunFinish || ev == ePlayerEvent.eShootFinshed)
                {
                    if(sourcePlayerEntity.IsGKP)
                        return;

                    sourcePlayerEntity.FSM.ChangeState<StateOffTheBall>();
                }
                else if(ev == ePlayerEvent.eCatchBall)
                {
                    // Goalkeeper catches are not handled by this state either, so no catch state
                    // is set for them.
                    if(sourcePlayerEntity.IsGKP)
                        return;
                
                    // For a catch, "tag3" must itself be a Dictionary<string,object>; that same
                    // object is passed as the parameter of the chosen state.
                    Dictionary<string,object> eventData = (Dictionary<string,object>) paramsDict["tag3"];

                    // With no "catchMask" key the catch is a plain pass reception and goes to
                    // StateCatchPass.
                    if(eventData.ContainsKey("catchMask"))
                    {
                        // A mask that matches none of the three strings below changes no state, so
                        // the player keeps its current state.
                        string catchMask = (string)eventData["catchMask"];

                        if(catchMask == "plyr_header")
                        {
                            // The && stops the cast of "action" from running when the key is
                            // absent, so a header catch without an action goes to
                            // StateCatchPassHeader.
                            if(eventData.ContainsKey("action") && (ePlayerAction)eventData["action"] == ePlayerAction.eHeaderShoot)
                            {
                                sourcePlayerEntity.FSM.ChangeState<StateHeaderShoot>(paramsDict["tag3"]);
                            }
                            else
                            {
                                sourcePlayerEntity.FSM.ChangeState<StateCatchPassHeader>(paramsDict["tag3"]);
                            }
                        }
                        else if(catchMask == "plyr_bicycle_kick")
                        {
                            sourcePlayerEntity.FSM.ChangeState<StateBicycleKick>(paramsDict["tag3"]);
                        }
                        else if(catchMask == "plyr_strike_r")
                        {
                            sourcePlayerEntity.FSM.ChangeState<StateShootInstant>(paramsDict["tag3"]);
                        }
                    }
                    else
                    {
                        sourcePlayerEntity.FSM.ChangeState<StateCatchPass>(paramsDict["tag3"]);
                    }
                }
                else if( ev == ePlayerEvent.eHeaderBall || ev == ePlayerEvent.eStunBall || ev == ePlayerEvent.eReceiveBall || ev == ePlayerEvent.eDribbleFinished)
                {
                    // Logs the event, the player's team id and pitch position before the next
                    // action is chosen.
                    Debug.Log( string.Format("OnProcessEvents -> [{0}]-[{1}-[{2}] StateTeamCore", ev, sourcePlayerEntity.Team.Id, sourcePlayerEntity.PitchPosition) );
                    
                    // The next action is chosen first and then applied in the same call.
                    // ExecuteAction reads nextActionParams["action"] for receive and dribble
                    // events, and a null result leaves the player in StateOffTheBall there.
                    ExecuteAction( sourcePlayerEntity, ev, QueryNextAction( sourcePlayerEntity, ev ));
                }
            }
        }

        /// <summary>
        /// Picks the next action for the four events OnProcessEvents routes here. eStunBall returns
        /// null; eHeaderBall returns a role-based pass; eReceiveBall and eDribbleFinished try a
        /// scheduled goal first and fall back to the role-based action. Any other event throws.
        /// </summary>
        public virtual Dictionary<string,object> QueryNextAction( PlayerEntity entity, ePlayerEvent ev )
        {
            Dictionary<string,object> nextActionParams = null;
           
            
            switch( ev )
            {
                case ePlayerEvent.eStunBall:
                    //nothing to do
                    break;
                case ePlayerEvent.eHeaderBall:
                    
                    // A header is always redirected as a pass, chosen by the player's role.
                    if( entity.PlayerPositionType == PlayerPosition.DEF)
                    {
                        nextActionParams = QueryPlayerDEFPass(entity, false);
                    }
                    else if( entity.PlayerPositionType == PlayerPosition.MID)
                    {
                        nextActionParams = QueryPlayerMIDPass(entity);
                    }
                    else if( entity.PlayerPositionType == PlayerPosition.STK)
                    {
                        nextActionParams = QueryPlayerSTKPass(entity);
                    }
                    else
                    {
                        // Positions other than DEF, MID and STK have no header pass, so the event
                        // fails loudly rather than returning null.
                        throw new System.Exception(string.Format("No action defined for position {0} from event {1}", entity.PlayerPositionType,ev));
                    }

                    break;
                case ePlayerEvent.eReceiveBall:
                case ePlayerEvent.eDribbleFinished:
                    

                    //score scenario
                    nextActionParams = QueryGoalEvent(entity);

                    //check for pass, shoot etc.. 
                    if (nextActionParams == null)
                    {
                        nextActionParams = QueryPlayerAction(entity);
                    }

                    break;
                default:
                    // Any event outside the four above reaching here is a caller error and throws.
                    throw new System.Exception(string.Format("Event {0} not implemented ", ev));  
            }

            return nextActionParams;
        }


        /// <summary>
        /// Steers play toward the next scheduled score event. Only the scoring team acts; with two
        /// or fewer units of time remaining it shoots, feeds the scorer, or creates chances in the
        /// score zone. The other team, five or fewer units before the event, turns on
        /// PlayerPassSys.Intercept. Null means nothing applies.
        /// </summary>
        protected Dictionary<string,object> QueryGoalEvent( PlayerEntity entity )
        {
            Dictionary<string,object> dict = null;
            
            //score scenario
            GoalScoreEvent  scoreEvent = Simulation.Instance.NextScoreEvent;
            
            // With no scheduled score event the method returns null and normal role play follows.
            if(scoreEvent != null)
            {
                // Only players on the team named by the score event get goal actions; the else
                // branch below covers the opposing team.
                if( scoreEvent.m_team == entity.Team.Id )
                {
                    // The scorer is chosen by pitch position within this player's own team.
                    PlayerEntity scorePlayer = entity.Team.GetPlayer(scoreEvent.m_pitchPosition);

                    // The shoot window ends earlier than the pass window by MinimumPassTime. If
                    // MinimumPassTime were 0.5, a remaining 1.2 would shoot here while 1.8 would
                    // fall to the pass branch below. The scorer must also be the current player
                    // and stand in the score zone.
                    if(Simulation.Instance.GetNextEventTimeRemaining <= 2.0f - PlayerPassSys.MinimumPassTime && entity == scorePlayer &&  scorePlayer.IsInScoreZone )
                    {
                        Debug.Log(string.Format("StateTeamCore:QueryGoalEvent -> [GameMinutes:{0}]",Simulation.Instance.GameMinutes));
                        Debug.Log(string.Format("               scoreEvent    -> [minutes:{0}, team:{1}]",scoreEvent.m_minutes, scoreEvent.m_team));
                        
                        dict = new Dictionary<string,object>();
                        dict.Add("action", ePlayerAction.eShoot);
                        // success true marks this as the scheduled goal, unlike the role-based
                        // shots that set success false.
                        dict.Add("success", true);
                    }
                    else if(Simulation.Instance.GetNextEventTimeRemaining <= 2.0f)
                    {
                        // Another player on the team feeds the scorer, but only once the scorer is
                        // in the opponent half, using a pass limited to the eBehind quad space.
                        if(entity != scorePlayer && scorePlayer.IsInOpponentHalf())
                        {
                            dict = PlayerPassSys.QueryPassEvent( null, entity, scorePlayer, true, entity.Pitch.MinimumPassDistanceYards, false,  PlayerPassSys.MinimumPassTime, PlayerQuadSpace.eBehind);
                            
                            // If the pass to the scorer can't be made, the player falls back to
                            // its normal role action.
                            if( dict == null )
                            {
                                dict = QueryPlayerAction(entity);
                            }
                        }
                        else
                        {
                          
                            //attempt to score a goal, do "hit and run" if in score zone 
                            //list score zone players
                            List<PlayerEntity> playersInScoreZone = PlayerNavigationSys.GetPlayersInScoreZone(entity.Team);

                            // Reached when the player is the scorer but not yet able to shoot, or
                            // when the scorer is not in the opponent half.
                            if( playersInScoreZone.Count > 0 )
                            {
                                //25% to do a header shoot or bicycle kick
                                if( !entity.IsInScoreZone && UnityEngine.Random.Range( 0.0f, 1.0f) < 0.25f )
                                {
                                    //bicycle kick or header shoot
                                    if( UnityEngine.Random.Range( 0.0f, 1.0f) < 0.5f )
                                    {
                                        dict = PlayerPassSys.QueryBicycleKickPassEvent( entity, entity.Pitch.ShortPassYards, true );
                                    }
                                    else
                                    {
                                        dict = PlayerPassSys.QueryHeaderShootPassEvent( entity, entity.Pitch.ShortPassYards, true );
                                    }
                                }
                                
                                // Null here means no special kick was tried or the special kick
                                // query found nothing.
                                if( dict == null )
                                {
                                    // 25% of the time the ball goes to a random score-zone player;
                                    // the other 75% tries an instant shot.
                                    if( UnityEngine.Random.Range( 0.0f, 1.0f ) < 0.25f )
                                    {
                                        //25% cance of passing to other score zone player
                                        scorePlayer = playersInScoreZone[UnityEngine.Random.Range(0,playersInScoreZone.Count)];
                                        dict = PlayerPassSys.QueryPassEvent( null, entity, scorePlayer, true, entity.Pitch.MinimumPassDistanceYards, false,  PlayerPassSys.MinimumPassTime, PlayerQuadSpace.eAll);

                                        if( dict == null )
                                        {
                                            dict = QueryPlayerAction(entity);
                                        }
                                    }
                                    else
                                    {
                                        //do instant shoot
                                        dict = PlayerPassSys.QueryShootInstantPassEvent( entity, entity.Pitch.MinimumPassDistanceYards, true );
                                    }
                                }

                              
                            }
                            else
                            {
                                // With nobody in the score zone, the ball goes to the team's other
                                // strikers, excluding this player.
                                List<PlayerEntity> strikerPlayers = entity.Team.GetStrikers().Where( p => p != entity).ToList();

                            //go to closest striker
                                if( !QueryPassToPlayerGroup( ref dict, entity, strikerPlayers, PlayerPassSys.MinimumPassTime, false, PlayerQuadSpace.eBehind ))
                                {
                                    dict = QueryPlayerAction(entity);
                                }
                            }
                        }
                    }
                }
                else if(Simulation.Instance.GetNextEventTimeRemaining <= 5.0f)
                {
                    // Opposing team only, at five or fewer units before the event; the flag lives
                    // on PlayerPassSys and dict stays null.
                    PlayerPassSys.Intercept = true;
                }
            }

            return dict;
        }

        /// <summary>
        /// Applies the chosen action. For receive and dribble events non-null parameters must
        /// hold "action". An eShoot action must also hold a bool "success".
        /// </summary>
        public void ExecuteAction( PlayerEntity entity, ePlayerEvent ev, Dictionary<string,object> nextActionParams )
        {
            // Must receive the same event that QueryNextAction was given, since both switch on the
            // same cases.
            switch( ev )
            {
                case ePlayerEvent.eStunBall:
                    //nothing to do
                    break;
                case ePlayerEvent.eHeaderBall:

                    // Header results are passed on at once with no check for null here.
                    PlayerPassSys.PassInstant( nextActionParams, entity, true, false );
                    break;
                case ePlayerEvent.eReceiveBall:
                case ePlayerEvent.eDribbleFinished:
                    //switch kicker ball to current player
                    entity.Ball.SetGraphicHeight();
                    entity.Ball.LastKicker = entity;
                    Simulation.Instance.PlayerBall = entity;
                    entity.Ball.Owner = entity;

                    //set all other players off ball
                    foreach( PlayerEntity e in entity.Team.Players)
                    {
                        if(e.IsGKP)
                            continue;

                        e.FSM.ChangeState<StateOffTheBall>();  
                    }
                    
                    //set ball rotation forward to player, in case ball comes back and dribble is executed quickly
                    entity.Ball.transform.rotation = Quaternion.LookRotation( entity.transform.forward);

                    // A null result or an action value with no case here changes no state, and the
                    // player stays in StateOffTheBall, which the loop above has just set.
                    if( nextActionParams == null )
                        break;

                    // The "action" value must be an ePlayerAction or the unbox throws
                    // InvalidCastException; a missing key throws KeyNotFoundException.
                    switch( (ePlayerAction) nextActionParams["action"] )
                    {
                        case ePlayerAction.ePass:
                        case ePlayerAction.eStunPass:
                        case ePlayerAction.eShootInstant:
                        case ePlayerAction.eBicycleKick:
                        case ePlayerAction.eHeaderShoot:
                            // All five pass-like actions share StatePass, which receives the whole
                            // dictionary.
                            entity.FSM.ChangeState<StatePass>( nextActionParams );
                            break;
                        case ePlayerAction.eShoot:
                            // StateShoot gets only the bool, so "success" must be present and
                            // boxed as a bool.
                            entity.FSM.ChangeState<StateShoot>( (bool) nextActionParams["success"] );
                            break;
                        case ePlayerAction.eDribble:
                            //move ball to player and set rotation forward
                            entity.FSM.ChangeState<StateDribble>( nextActionParams );
                            break;
                    }

                    break;
                default:
                    // Events other than the four handled above are a caller error, as in
                    // QueryNextAction.
                    throw new System.Exception(string.Format("Event {0} not implemented", ev));   
            }
        }
    
    #endregion

    #region NextActions

        /// <summary>
        /// Role dispatcher for a full action (shoot, dribble, special kick or pass). Players of any
        /// other role get a general pass query with a 0.75 time value and the same 0.707 argument
        /// used throughout this region.
        /// </summary>
        protected Dictionary<string,object> QueryPlayerAction(PlayerEntity entity)
        {
            if(entity.PlayerPositionType == PlayerPosition.DEF )
            {
                return QueryPlayerDEFAction(entity);
            }
            else if(entity.PlayerPositionType == PlayerPosition.MID )
            {
                return QueryPlayerMIDAction(entity);
            }
            else if(entity.PlayerPositionType == PlayerPosition.STK )
            {
                return QueryPlayerSTKAction(entity);
            }
            
            Dictionary<string, object>  forwardPassDictionary = PlayerPassSys.QueryPassEvent(null, entity, true, entity.Pitch.MinimumPassDistanceYards, -1, false, 0.75f, PlayerQuadSpace.eAll, 0.707f);
             
            return forwardPassDictionary;
        }

        /// <summary>
        /// Same dispatch as QueryPlayerAction but limited to passes: the role pass methods, with
        /// the same general pass query for other roles. DEF passes are asked for with direct set to
        /// false.
        /// </summary>
        protected Dictionary<string,object> SolvePlayerPass(PlayerEntity entity)
        {
            if(entity.PlayerPositionType == PlayerPosition.DEF )
            {
                return QueryPlayerDEFPass(entity, false);
            }
            else if(entity.PlayerPositionType == PlayerPosition.MID )
            {
                return QueryPlayerMIDPass(entity);
            }
            else if(entity.PlayerPositionType == PlayerPosition.STK )
            {
                return QueryPlayerSTKPass(entity);
            }
            
            Dictionary<string, object>  forwardPassDictionary = PlayerPassSys.QueryPassEvent(null, entity, true, entity.Pitch.MinimumPassDistanceYards, -1, false, 0.75f,PlayerQuadSpace.eAll, 0.707f);
             
            return forwardPassDictionary;
        }

        

        /// <summary>
        /// Defender pass chooser. A true buffer roll passes back to another defender; otherwise 70%
        /// try midfielders and then strikers, and 30% try strikers only. Every chain ends in the
        /// general pass query, which may still return null.
        /// </summary>
        protected Dictionary<string,object> QueryPlayerDEFPass(PlayerEntity e, bool direct)
        {
            Dictionary<string, object> passDict = null;
            
            //chance to go back to defender
            if( m_passDEFBuffer.Evaluate(0.5f))
            {
                //go to defender
                List<PlayerEntity> players = e.Team.GetDefenders().Where( p => p != e).ToList();
 
                // Back passes use a fixed 0.75 time value and are never direct; the direct
                // argument only reaches forward passes.
                if(!QueryPassToPlayerGroup( ref passDict, e, players, 0.75f, false, PlayerQuadSpace.eAll ))
                {
                    passDict = PlayerPassSys.QueryPassEvent(null, e, true, e.Pitch.MinimumPassDistanceYards, -1, false, 0.75f, PlayerQuadSpace.eAll, 0.707f);
                }
            }
            else
            {
                //chance to go forward
                //70% go to midfielder
                if(UnityEngine.Random.Range(0.0f, 1.0f) < 0.7f)
                {
                    List<PlayerEntity> players = e.Team.GetMidfielders().Where( p => p != e).ToList();

                    // The time value for a midfielder pass is MinimumPassTime plus 0 to 0.25, so
                    // it varies from call to call.
                    if(!QueryPassToPlayerGroup( ref passDict, e, players, PlayerPassSys.MinimumPassTime + UnityEngine.Random.Range(0.0f, 0.25f), direct, PlayerQuadSpace.eAll ))
                    {
                        //go to striker
                        players = e.Team.GetStrikers().Where( p => p != e).ToList();

                        // Strikers get a longer time value, 1.0 to 1.25, than midfielders.
                        if(!QueryPassToPlayerGroup( ref passDict, e, players, 1.0f + UnityEngine.Random.Range(0.0f, 0.25f), direct, PlayerQuadSpace.eAll ))
                        {
                            passDict = PlayerPassSys.QueryPassEvent(null, e, true, e.Pitch.MinimumPassDistanceYards, -1, false, 0.75f, PlayerQuadSpace.eAll, 0.707f);
                        }
                    }
                }
                else
                {
                    //30% go to striker
                    List<PlayerEntity> players = e.Team.GetStrikers().Where( p => p != e).ToList();

                    if(!QueryPassToPlayerGroup( ref passDict, e, players, 1.0f + UnityEngine.Random.Range(0.0f, 0.25f), direct, PlayerQuadSpace.eAll ))
                    {
                        passDict = PlayerPassSys.QueryPassEvent(null, e, true, e.Pitch.MinimumPassDistanceYards, -1, false, 0.75f, PlayerQuadSpace.eAll, 0.707f);
                    }
                }
            }

            return passDict;
        }

        /// <summary>
        /// Defender action chooser driven by one roll, prob. In the score zone, prob below 0.25 or
        /// being nearest the opponent goal gives a hit and run shot. prob below 0.5 otherwise
        /// dribbles, and anything else tries a special kick or a pass. Example: prob 0.1 outside
        /// the score zone skips the shot and dribbles.
        /// </summary>
        protected Dictionary<string,object> QueryPlayerDEFAction(PlayerEntity e)
        {
            Dictionary<string, object> dict = null;
            
            float prob = UnityEngine.Random.Range(0.0f, 1.0f);;

            //find any player near goal and opponent, include self within 1 yard
            float minDistance = 1f;
            // minDistance is passed by ref as 1 yard, the slack that lets this player count as
            // nearest the goal; the call may change it.
            bool playerNearestGoal = PlayerEventBehaviourSys.IsPlayerNearestOpponentGoal(e, ref minDistance );

            // Being nearest the goal alone never shoots outside the score zone; e.IsInScoreZone is
            // required in both cases.
            if((prob < 0.25f || playerNearestGoal) && e.IsInScoreZone )
            {
                //hit and run
               	dict = new Dictionary<string,object>();
                dict.Add("action", ePlayerAction.eShoot );
                // success false marks an attempt that is not a scheduled goal, unlike the true set
                // in QueryGoalEvent.
                dict.Add("success", false );
            }
            else if( prob < 0.5f )
            {
                //dribble, otherwise pass
                dict = PlayerDribbleSys.ComputeDribbleParams( e, e.Pitch.Bounds, 0.75f + UnityEngine.Random.Range(0.0f, 0.5f));
              
                if(dict == null)
                {
                    dict = PlayerPassSys.QueryPassEvent(null, e, true, e.Pitch.MinimumPassDistanceYards, -1, false, 0.75f, PlayerQuadSpace.eAll, 0.707f);
                }
                else
                {
                    // ComputeDribbleParams returns the parameters without an action, so "action"
                    // is added here for ExecuteAction to read.
                    dict.Add("action", ePlayerAction.eDribble );
                }
            }
            else
            {
                //special case
                if(!e.IsInScoreZone && UnityEngine.Random.Range(0.0f, 1.0f) < 0.5f )
                {
                    //bicycle kick or header shoot
                    if( UnityEngine.Random.Range( 0.0f, 1.0f) < 0.5f )
                    {
                        dict = PlayerPassSys.QueryBicycleKickPassEvent( e, e.Pitch.ShortPassYards, false );
                    }
                    else
                    {
                        dict = PlayerPassSys.QueryHeaderShootPassEvent( e, e.Pitch.ShortPassYards, false);
                    }
                }
                
                if(dict == null)
                {
                     // The pass fallback both after a failed special kick and when none was tried.
                     dict = QueryPlayerDEFPass( e, (UnityEngine.Random.Range(0.0f, 0.5f) < 0.5f) ? true : false );
                }
            }

            return dict;
        }

        /// <summary>
        /// Midfielder pass chooser with two buffer levels. A true MIDtoMID roll picks the forward
        /// branch, where MIDtoSTK then chooses strikers first (with a 25% instant shot try) or
        /// midfielders first. A false roll chooses between defenders first and strikers first (also
        /// with a 25% instant shot try). Each chain falls back to the other group and then to the
        /// general pass query.
        /// </summary>
        protected Dictionary<string,object> QueryPlayerMIDPass(PlayerEntity e)
        {
            Dictionary<string, object> passDict = null;
            
            if( m_passMIDtoMIDBuffer.Evaluate(0.5f))
            {
                if( m_passMIDtoSTKBuffer.Evaluate(0.7f))
                {
                    //>= 70%  go to striker
                    List<PlayerEntity> players = e.Team.GetStrikers().Where( p => p != e).ToList();

                    // Striker passes start limited to the eFront quad space and may be widened to
                    // eAll.
                    PlayerQuadSpace quadSpace = PlayerQuadSpace.eFront;
                    
                    if( UnityEngine.Random.Range(0.0f, 0.5f) < 0.5f)
                    {
                        quadSpace = PlayerQuadSpace.eAll; 
                    }

                    if(UnityEngine.Random.Range(0.0f,1.0f) < 0.25f)
                    {
                        // An instant shot counts as a pass result here; if the query finds
                        // nothing, passDict stays null and the striker pass below runs.
                        passDict = PlayerPassSys.QueryShootInstantPassEvent( e, e.Pitch.MinimumPassDistanceYards, false );

                    }

                    if(passDict == null)
                    {
                        // QueryPassToPlayerGroup overwrites passDict through ref, so a failed call
                        // here leaves it null.
                        if(!QueryPassToPlayerGroup( ref passDict, e, players, PlayerPassSys.MinimumPassTime + UnityEngine.Random.Range(0.0f, 0.25f), (UnityEngine.Random.Range(0.0f, 0.5f) < 0.5f) ? true : false, quadSpace ))
                        {
                            //to midfielder
                            players = e.Team.GetMidfielders().Where( p => p != e).ToList();

                            if(!QueryPassToPlayerGroup( ref passDict, e, players, 1.0f + UnityEngine.Random.Range(0.0f, 0.25f), (UnityEngine.Random.Range(0.0f, 0.5f) < 0.5f) ? true : false, PlayerQuadSpace.eAll ))
                            {
                                passDict = PlayerPassSys.QueryPassEvent(null, e, true, e.Pitch.MinimumPassDistanceYards, -1, false, 0.75f, PlayerQuadSpace.eAll, 0.707f);
                            }
                        }
                    }
                }
                else
                {
                    //30%, go to mid
                    List<PlayerEntity> players = e.Team.GetMidfielders().Where( p => p != e).ToList();

                    // Midfielder-first path: a failed midfielder pass goes on to strikers with the
                    // same front-or-all quad choice.
                    if(!QueryPassToPlayerGroup( ref passDict, e, players, 1.0f + UnityEngine.Random.Range(0.0f, 0.25f), (UnityEngine.Random.Range(0.0f, 0.5f) < 0.5f) ? true : false, PlayerQuadSpace.eAll ))
                    {
                        //go to striker
                        players = e.Team.GetStrikers().Where( p => p != e).ToList();

                        PlayerQuadSpace quadSpace = PlayerQuadSpace.eFront;
                    
                        if( UnityEngine.Random.Range(0.0f, 0.5f) < 0.5f)
                        {
                            quadSpace = PlayerQuadSpace.eAll; 
                        }

                        if(!QueryPassToPlayerGroup( ref passDict, e, players, PlayerPassSys.MinimumPassTime + UnityEngine.Random.Range(0.0f, 0.25f), (UnityEngine.Random.Range(0.0f, 0.5f) < 0.5f) ? true : false, quadSpace ))
                        {
                            passDict = PlayerPassSys.QueryPassEvent(null, e, true, e.Pitch.MinimumPassDistanceYards, -1, false, 0.75f, PlayerQuadSpace.eAll, 0.707f);
                        }
                    }
                }
            }
            else
            {
                if( UnityEngine.Random.Range(0.0f, 1.0f) < 0.5f )
                {
                    //50% to defenders
                    List<PlayerEntity> players = e.Team.GetDefenders().Where( p => p != e).ToList();
                    
                    // Back passes to defenders start limited to eBehind; the draw from 0 to 0.5 is
                    // below 0.25 about half the time, widening them to eAll.
                    PlayerQuadSpace quadSpace = PlayerQuadSpace.eBehind;

                    if( UnityEngine.Random.Range(0.0f, 0.5f) < 0.25f )
                    {
                        quadSpace = PlayerQuadSpace.eAll; 
                    }

                    // Defender passes use a fixed 1.0 time value.
                    if(!QueryPassToPlayerGroup( ref passDict, e, players, 1.0f, (UnityEngine.Random.Range(0.0f, 0.5f) < 0.5f) ? true : false, quadSpace ))
                    {
                        //pass to striker
                        players = e.Team.GetStrikers().Where( p => p != e).ToList();
                        
                        quadSpace = PlayerQuadSpace.eFront;
                    
                        if( UnityEngine.Random.Range(0.0f, 0.5f) < 0.5f)
                        {
                            quadSpace = PlayerQuadSpace.eAll; 
                        }

                        // This striker pass is asked for with eAll.
                        if(!QueryPassToPlayerGroup( ref passDict, e, players, PlayerPassSys.MinimumPassTime + UnityEngine.Random.Range(0.0f, 0.25f), (UnityEngine.Random.Range(0.0f, 0.5f) < 0.5f) ? true : false, PlayerQuadSpace.eAll ))
                        {
                            passDict = PlayerPassSys.QueryPassEvent(null, e, true, e.Pitch.MinimumPassDistanceYards, -1, false, 0.75f, PlayerQuadSpace.eAll, 0.707f);
                        }
                    }
                }
                else
                {
                    //otherwise to strikers
                    List<PlayerEntity> players = e.Team.GetStrikers().Where( p => p != e).ToList();

                    PlayerQuadSpace quadSpace = PlayerQuadSpace.eFront;
                    
                    if( UnityEngine.Random.Range(0.0f, 0.5f) < 0.5f)
                    {
                        quadSpace = PlayerQuadSpace.eAll; 
                    }

                    // Strikers-first path: a 25% instant shot try comes before any striker pass.
                    if(UnityEngine.Random.Range(0.0f,1.0f) < 0.25f)
                    {
                        passDict = PlayerPassSys.QueryShootInstantPassEvent( e, e.Pitch.MinimumPassDistanceYards, false );
                    }

                    if( passDict == null )
                    {
                        if(!QueryPassToPlayerGroup( ref passDict, e, players, PlayerPassSys.MinimumPassTime + UnityEngine.Random.Range(0.0f, 0.25f), (UnityEngine.Random.Range(0.0f, 0.5f) < 0.5f) ? true : false, quadSpace ))
                        {
                            //to defender
                            players = e.Team.GetDefenders().Where( p => p != e).ToList();

                            quadSpace = PlayerQuadSpace.eBehind;

                            if( UnityEngine.Random.Range(0.0f, 0.5f) < 0.25f )
                            {
                                quadSpace = PlayerQuadSpace.eAll; 
                            }

                            // Last group in this chain is defenders, with eBehind that may widen
                            // to eAll, before the general pass query.
                            if(!QueryPassToPlayerGroup( ref passDict, e, players, 1.0f, (UnityEngine.Random.Range(0.0f, 0.5f) < 0.5f) ? true : false, quadSpace ))
                            {
                                passDict = PlayerPassSys.QueryPassEvent(null, e, true, e.Pitch.MinimumPassDistanceYards, -1, false, 0.75f, PlayerQuadSpace.eAll, 0.707f );
                            }
                        }
                    }
                }
            }

            return passDict;
        }

        /// <summary>
        /// Midfielder action chooser with the same single-roll layout as QueryPlayerDEFAction: hit
        /// and run shot in the score zone, dribble below 0.5, else a special kick or a pass. The
        /// differences are a 25% rather than 50% special kick chance and the midfielder pass as
        /// fallback.
        /// </summary>
        protected Dictionary<string,object> QueryPlayerMIDAction(PlayerEntity e)
        {
            Dictionary<string, object> dict = null;
            
            float prob = UnityEngine.Random.Range(0.0f, 1.0f);;
            
            //find any player near goal and opponent, include self within 1 yard
            float minDistance = 1f;
            // Same 1 yard slack as for defenders.
            bool playerNearestGoal = PlayerEventBehaviourSys.IsPlayerNearestOpponentGoal(e, ref minDistance );

            if((prob < 0.25f || playerNearestGoal) && e.IsInScoreZone )
            {
                //hit and run
               	dict = new Dictionary<string,object>();
                dict.Add("action", ePlayerAction.eShoot );
                dict.Add("success", false );
            }
            else if( prob < 0.5f )
            {
                //dribble, otherwise pass
                dict = PlayerDribbleSys.ComputeDribbleParams( e, e.Pitch.Bounds, 0.75f + UnityEngine.Random.Range(0.0f, 0.5f));
              
                if(dict == null)
                {
                    dict = PlayerPassSys.QueryPassEvent(null, e, true, e.Pitch.MinimumPassDistanceYards, -1, false, 0.75f, PlayerQuadSpace.eAll, 0.707f );
                }
                else
                {
                    // As with defenders, "action" is added to the dribble parameters here.
                    dict.Add("action", ePlayerAction.eDribble );
                }
            }
            else
            {
                //special case
                if(!e.IsInScoreZone && UnityEngine.Random.Range(0.0f, 1.0f) < 0.25f )
                {
                    //bicycle kick or header shoot
                    if( UnityEngine.Random.Range( 0.0f, 1.0f) < 0.5f )
                    {
                        dict = PlayerPassSys.QueryBicycleKickPassEvent( e, e.Pitch.ShortPassYards, false );
                    }
                    else
                    {
                        dict = PlayerPassSys.QueryHeaderShootPassEvent( e, e.Pitch.ShortPassYards, false);
                    }
                }

                if(dict == null)
                {
                     // Reached after a failed special kick or when none was tried.
                     dict = QueryPlayerMIDPass( e );
                }
            }

            return dict;
        }


        /// <summary>
        /// Striker pass chooser. A true STKtoMID roll tries midfielders and then other strikers; a
        /// false one tries other strikers and then midfielders. Both end in the general pass query,
        /// and quadSpace is left at its eAll default throughout.
        /// </summary>
        protected Dictionary<string,object> QueryPlayerSTKPass(PlayerEntity e)
        {
            Dictionary<string, object> passDict = null;
            
            //chance to go back
            if( m_passSTKtoMIDBuffer.Evaluate(0.5f))
            {
                //go to midfielder
                List<PlayerEntity> players = e.Team.GetMidfielders().Where( p => p != e).ToList();

                // Both groups use MinimumPassTime plus 0 to 0.25 as their time value.
                if(!QueryPassToPlayerGroup( ref passDict, e, players, PlayerPassSys.MinimumPassTime + UnityEngine.Random.Range(0.0f, 0.25f), (UnityEngine.Random.Range(0.0f, 0.5f) < 0.5f) ? true : false ))
                {
                    //go to striker
                    players = e.Team.GetStrikers().Where( p => p != e).ToList();

                    if(!QueryPassToPlayerGroup( ref passDict, e, players, PlayerPassSys.MinimumPassTime + UnityEngine.Random.Range(0.0f, 0.25f), (UnityEngine.Random.Range(0.0f, 0.5f) < 0.5f) ? true : false ))
                    {
                        passDict = PlayerPassSys.QueryPassEvent(null, e, true, e.Pitch.MinimumPassDistanceYards, -1, false, 0.75f, PlayerQuadSpace.eAll, 0.707f);
                    }
                }
            }
            else
            {
                //go to striker
                List<PlayerEntity> players = e.Team.GetStrikers().Where( p => p != e).ToList();

                if(!QueryPassToPlayerGroup( ref passDict, e, players, PlayerPassSys.MinimumPassTime + UnityEngine.Random.Range(0.0f, 0.25f), (UnityEngine.Random.Range(0.0f, 0.5f) < 0.5f) ? true : false ))
                {
                    //go to midfielder
                    players = e.Team.GetMidfielders().Where( p => p != e).ToList();

                    if(!QueryPassToPlayerGroup( ref passDict, e, players, PlayerPassSys.MinimumPassTime + UnityEngine.Random.Range(0.0f, 0.25f), (UnityEngine.Random.Range(0.0f, 0.5f) < 0.5f) ? true : false ))
                    {
                        passDict = PlayerPassSys.QueryPassEvent(null, e, true, e.Pitch.MinimumPassDistanceYards, -1, false, 0.75f, PlayerQuadSpace.eAll, 0.707f);
                    }
                }
            }

            return passDict;
        }


        /// <summary>
        /// Striker action chooser. In the score zone a striker shoots on 70% of rolls or whenever
        /// nearest the goal. Otherwise the STKtoMID buffer may send it to midfielders, then 25% of
        /// the remaining calls dribble, and the rest use QueryPlayerSTKPass.
        /// </summary>
        protected Dictionary<string,object> QueryPlayerSTKAction(PlayerEntity e)
        {
            Dictionary<string, object> dict = null;
            
            float prob = UnityEngine.Random.Range(0.0f, 1.0f);

            float minDistance = 1f;
            
            // Same 1 yard slack as the other roles.
            bool playerNearestGoal = PlayerEventBehaviourSys.IsPlayerNearestOpponentGoal(e, ref minDistance );

            // Example: prob 0.6 in the score zone shoots here, where the same roll would not shoot
            // for a defender or midfielder.
            if((prob < 0.7f || playerNearestGoal) && e.IsInScoreZone )
            {
               	dict = new Dictionary<string,object>();
                dict.Add("action", ePlayerAction.eShoot );
                dict.Add("success", false );
            }
            else if(m_passSTKtoMIDBuffer.Evaluate(0.5f))
            {
                //go to midfielder
                List<PlayerEntity> players = e.Team.GetMidfielders().Where( p => p != e).ToList();

                // Passes build straight into dict through ref, so each failed group leaves dict
                // null for the next try.
                if(!QueryPassToPlayerGroup( ref dict, e, players, PlayerPassSys.MinimumPassTime + UnityEngine.Random.Range(0.0f, 0.25f), (UnityEngine.Random.Range(0.0f, 0.5f) < 0.5f) ? true : false ))
                {
                    //pass to a striker
                    players = e.Team.GetStrikers().Where( p => p != e).ToList();

                    if(!QueryPassToPlayerGroup( ref dict, e, players, PlayerPassSys.MinimumPassTime + UnityEngine.Random.Range(0.0f, 0.25f), (UnityEngine.Random.Range(0.0f, 0.5f) < 0.5f) ? true : false ))
                    {
                        dict = PlayerPassSys.QueryPassEvent(null, e, true, e.Pitch.MinimumPassDistanceYards, -1, false, 0.75f, PlayerQuadSpace.eAll, 0.707f);
                    }
                }
            }
            else if(UnityEngine.Random.Range(0.0f, 1.0f) < 0.25f)
            {
                //25% dribble, otherwise pass
                dict = PlayerDribbleSys.ComputeDribbleParams( e, e.Pitch.Bounds, 0.75f + UnityEngine.Random.Range(0.0f, 0.5f));
                
                if(dict == null)
                {
                     dict = PlayerPassSys.QueryPassEvent(null, e, true, e.Pitch.MinimumPassDistanceYards, -1, false, 0.75f, PlayerQuadSpace.eAll, 0.707f);
                }
                else
                {
                    // "action" is added to the dribble parameters, as in the other role choosers.
                    dict.Add("action", ePlayerAction.eDribble );
                }
            }
            else
            {
                // A striker pass decided by the striker pass chooser, with its own buffer roll.
                dict = QueryPlayerSTKPass( e );
            }

            return dict;
        }

        
        /// <summary>
        /// Asks for a pass from e to one of the players list and writes the result into passDict,
        /// overwriting any earlier value even when no pass is found. Returns true exactly when the
        /// result is non-null, so callers can chain groups with !.
        /// </summary>
        protected bool QueryPassToPlayerGroup( ref Dictionary<string,object> passDict, PlayerEntity e, List<PlayerEntity> players, float t = 0.75f, bool direct = false, PlayerQuadSpace quadSpace = PlayerQuadSpace.eAll )
        {
            // The two fixed arguments, true and 0.707, are the same as in every pass query in this
            // state.
            passDict = PlayerPassSys.QueryPassEvent(null, e, players, true, e.Pitch.MinimumPassDistanceYards, direct, t, quadSpace, 0.707f);
            
            if(passDict != null)
            {
                return true;
            }
            
            return false;
        }

        /// <summary>
        /// Runs the same query as QueryPassToPlayerGroup but acts on it at once: a found pass puts
        /// e into StatePass with the pass dictionary. Returns false and leaves the state alone when
        /// none is found.
        /// </summary>
        protected bool PassToPlayerGroup( PlayerEntity e, List<PlayerEntity> players, float t = 0.75f, bool direct = false, PlayerQuadSpace quadSpace = PlayerQuadSpace.eAll )
        {
            Dictionary<string,object> passDict = PlayerPassSys.QueryPassEvent(null, e, players, true, e.Pitch.MinimumPassDistanceYards, direct, t, quadSpace, 0.707f );
            
            if(passDict != null)
            {
                e.FSM.ChangeState<StatePass>(passDict);
                
                return true;
            }
            
            return false;
        }

    #endregion

    #region OnEvent

        /// <summary>
        /// Entry point for events sent to the team's state machine; the event dictionary is passed
        /// on unchanged.
        /// </summary>
        public override void OnEvent(TeamEntity team, object param)
        {
            // Events that arrive while the simulation is not in ePlaying are dropped, not queued.
            if( Simulation.Instance.SimulationState != Simulation.eSimulationState.ePlaying )
                return;

            // OnProcessEvents is virtual, so derived team states can change event handling while
            // keeping this playing-state check.
            OnProcessEvents(team, param);
        }
	#endregion

    //this will execute when the state exits
    public override void Exit(TeamEntity entity)
	{
          
	}
}
