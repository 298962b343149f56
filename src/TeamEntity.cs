/*
 * Models one side in a football match simulation and keeps its players tied to the ball, pitch,
 * formation and a team-level state machine. The constructor stores the caller's player list and
 * links each player back to the team, ball, pitch, formation decision data and formation
 * neighbours. It also records the goalkeeper and registers seven team tactic states. Update maps
 * the ball to a formation grid cell, mirroring the cell when the team attacks toward negative z.
 * It then refreshes the formation positions for that cell and the deepest and most advanced
 * players, and steps the state machine only while the simulation is playing. Set-piece methods
 * place players from shared simulation data, taking the attacking list for the top team and the
 * defending list otherwise. The remaining methods pick players at random or by rating, sort them
 * by role or chemistry, and schedule minutes for the AI's tactical cards.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

[System.Serializable]
public class TeamEntity
{
	/// <summary>
	/// Team-level state machine; every tactic state it can switch to is registered at the end of
	/// the constructor.
	/// </summary>
	private FiniteStateMachine<TeamEntity> m_fsm = new FiniteStateMachine<TeamEntity>();
	private List<PlayerEntity> m_players;
	private Transform m_opponentGoalTransform;
	private Transform m_goalTransform;
	private Ball m_ball;
	private TeamSide m_side;
	/// <summary>
	/// Set to the last player in the list whose IsGKP is true, and left null if there is none.
	/// </summary>
	private PlayerEntity m_gkp;
	private Pitch m_pitch;
	private int m_id;
	private FormationOverrideType m_formationOverrideType;
	private Formation m_formation;
	/// <summary>
	/// Filled by GenerateAICardPlayData, which only appends and never clears it, so calling that
	/// method twice doubles the schedule.
	/// </summary>
	private System.Collections.Generic.List<TeamEntity.CardAIData> m_aiCardPlayData = new System.Collections.Generic.List<TeamEntity.CardAIData>();
	private TeamFormationData m_overrideFormationData;
	/// <summary>
	/// Holds the last non-null lookup from Update, so a ball cell with no formation entry keeps the
	/// previous positions instead of clearing them.
	/// </summary>
	private TeamFormationData.PlayerPositions m_currentBallPlayerPositions;
	/// <summary>
	/// Read by GetPlayerPositionFromBall in place of the normal set when its parkTheBus argument is
	/// true.
	/// </summary>
	private TeamFormationData.PlayerPositions m_currentBallParkTheBusPlayerPositions;
	private string m_formationPrimaryIDOverride;
	private string m_formationSecondayIDOverride;

	/// <summary>
	/// The player list is stored as given, not copied, so later changes to it by the caller show up
	/// here. Neighbour links are resolved against the whole list, so every player must already be
	/// in it.
	/// </summary>
	public TeamEntity(int id, string name, List<PlayerEntity> players, List<TacticalCard> cards, Transform goalTransform, Transform opponentGoalTransform, Ball ball, Pitch pitch, TeamSide side, Formation formation)
	{
		this.m_id = id;
		this.m_players = players;
		this.m_opponentGoalTransform = opponentGoalTransform;
		this.m_goalTransform = goalTransform;
		this.m_ball = ball;
		this.m_side = side;
		this.m_pitch = pitch;
		this.m_formation = formation;
		this.Name = name;
		this.Cards = cards;
		this.m_formationOverrideType = FormationOverrideType.eNone;
		using (List<PlayerEntity>.Enumerator enumerator = this.m_players.GetEnumerator())
		{
			while (enumerator.MoveNext())
			{
				PlayerEntity current = enumerator.Current;
				current.Team = this;
				current.Ball = this.m_ball;
				current.Pitch = pitch;
				// Decision data comes from the base formation, not from any override set later
				// through OverrideFormationData.
				current.DecisionData = this.m_formation.Data.GetDecisionData(current.PitchPosition);
				List<int> list = this.m_formation.GetLinks(current.PitchPosition);
				using (List<int>.Enumerator enumerator2 = list.GetEnumerator())
				{
					while (enumerator2.MoveNext())
					{
						// Copied to a local so that each Find lambda compares against this link's
						// position.
						int pitchPosiion = enumerator2.Current;
						// Find yields null when no player holds the linked pitch position, and
						// that null is passed to AddNeighboor as is.
						current.AddNeighboor(this.m_players.Find((PlayerEntity x) => x.PitchPosition == pitchPosiion));
					}
				}
				if (current.IsGKP)
				{
					this.m_gkp = current;
				}
			}
		}
		this.m_fsm.RegisterState(new StateTeamCore());
		this.m_fsm.RegisterState(new StateTeamDownTheChannels());
		this.m_fsm.RegisterState(new StateTeamLongBall());
		this.m_fsm.RegisterState(new StateTeamParkTheBus());
		this.m_fsm.RegisterState(new StateTeamTikiTaka());
		this.m_fsm.RegisterState(new StateTeamSuperStar());
		this.m_fsm.RegisterState(new StateTeamSuperSub());
	}

	public FiniteStateMachine<TeamEntity> FSM
	{
		get
		{
			return this.m_fsm;
		}
	}

	/// <summary>
	/// The as-cast gives null when the active state is not a StateTeamCore or one of its
	/// subclasses.
	/// </summary>
	public StateTeamCore CurrentState
	{
		get
		{
			return this.FSM.CurrentState as StateTeamCore;
		}
	}

	public Formation Formation
	{
		get
		{
			return this.m_formation;
		}
	}

	public List<TeamEntity.CardAIData> AICards
	{
		get
		{
			return this.m_aiCardPlayData;
		}
	}

	public Vector3 OpponentGoalPosition
	{
		get
		{
			return this.m_opponentGoalTransform.position;
		}
	}

	public Vector3 GoalPosition
	{
		get
		{
			return this.m_goalTransform.position;
		}
	}

	public Transform GoalTransform
	{
		get
		{
			return this.m_goalTransform;
		}
	}

	/// <summary>
	/// The negated forward of the opponent goal transform. The sign of its z chooses the grid
	/// mirroring in Update and every set-piece method, and it changes when HalfTime swaps the
	/// goals.
	/// </summary>
	public Vector3 OpponentGoalDirection
	{
		get
		{
			return -this.m_opponentGoalTransform.forward;
		}
	}

	public Pitch Pitch
	{
		get
		{
			return this.m_pitch;
		}
	}

	public TeamSide Side
	{
		get
		{
			return this.m_side;
		}
		set
		{
			this.m_side = value;
		}
	}

	public List<PlayerEntity> Players
	{
		get
		{
			return this.m_players;
		}
	}

	public PlayerEntity GKP
	{
		get
		{
			return this.m_gkp;
		}
	}

	public int Id
	{
		get
		{
			return this.m_id;
		}
	}

	public string Name { get; private set; }

	public int Score { get; set; }

	public List<TacticalCard> Cards { get; private set; }

	public float BallPossessionTime { get; set; }

	public PlayerEntity LastDefender { get; private set; }

	public PlayerEntity LastStriker { get; private set; }

	/// <summary>
	/// Scans midfield and striker number ranges for the highest Attack value. Starting from -1 lets
	/// an Attack of 0 qualify, a tie keeps the earlier player, and the result is null when no
	/// player is in either range.
	/// </summary>
	public PlayerEntity HighestScoreStrikerOrMid
	{
		get
		{
			int minStk;
			int maxStk;
			this.GetPlayerNumberRange(PlayerPosition.STK, out minStk, out maxStk);
			int minMid;
			int maxMid;
			this.GetPlayerNumberRange(PlayerPosition.MID, out minMid, out maxMid);
			float bestAttack = -1f;
			PlayerEntity result = null;
			using (List<PlayerEntity>.Enumerator enumerator = this.m_players.GetEnumerator())
			{
				while (enumerator.MoveNext())
				{
					PlayerEntity current = enumerator.Current;
					if ((current.IsPos(minMid, maxMid) || current.IsPos(minStk, maxStk)) && current.PlayerInstance.Attack > bestAttack)
					{
						result = current;
						bestAttack = current.PlayerInstance.Attack;
					}
				}
			}
			return result;
		}
	}

	/// <summary>
	/// Uses the primary override whenever it is non-null and the secondary one otherwise, so the
	/// result can still be null.
	/// </summary>
	public string FormationIDOverride
	{
		get
		{
			if (!(this.FormationPrimaryIDOverride != null))
			{
				return this.FormationSecondaryIDOverride;
			}
			return this.FormationPrimaryIDOverride;
		}
	}

	public string FormationPrimaryIDOverride
	{
		get;
		set;
	}

	public string FormationSecondaryIDOverride
	{
		get;
		set;
	}

	public FormationOverrideType FormationOverrideType
	{
		get
		{
			return this.m_formationOverrideType;
		}
		set
		{
			this.m_formationOverrideType = value;
		}
	}

	public TeamFormationData.PlayerPositions CurrentBallPlayerPositions
	{
		get
		{
			return this.m_currentBallPlayerPositions;
		}
	}

	public TeamFormationData.PlayerPositions CurrentBallParkTheBusPlayerPositions
	{
		get
		{
			return this.m_currentBallParkTheBusPlayerPositions;
		}
	}

	/// <summary>
	/// An assigned override replaces the formation's own data for ball-based positioning; setting
	/// OverrideFormationData to null restores the base data.
	/// </summary>
	public TeamFormationData FormationData
	{
		get
		{
			if (this.m_overrideFormationData == null)
			{
				return this.m_formation.Data;
			}
			return this.m_overrideFormationData;
		}
	}

	public TeamFormationData OverrideFormationData
	{
		get
		{
			return this.m_overrideFormationData;
		}
		set
		{
			this.m_overrideFormationData = value;
		}
	}

	/// <summary>
	/// Only players whose state is exactly StateOffTheBall are recomputed, since the exact type
	/// test skips subclasses. The goalkeeper is always skipped.
	/// </summary>
	public void ComputeStateOffTheBallPositions()
	{
		using (List<PlayerEntity>.Enumerator enumerator = this.m_players.GetEnumerator())
		{
			while (enumerator.MoveNext())
			{
				PlayerEntity current = enumerator.Current;
				if (!current.IsGKP)
				{
					if (current.FSM.CurrentState.GetType() == typeof(StateOffTheBall))
					{
						StateOffTheBall stateOffTheBall = (StateOffTheBall)current.FSM.CurrentState;
						stateOffTheBall.ComputeTargetPosition(current);
					}
				}
			}
		}
	}

	public void Update(int currentMinutes)
	{
		Vector2 ballCell = this.m_pitch.WorldToCellUnitPosition(this.m_ball.transform.position);
		// Formation data is laid out for one attacking direction, so a team attacking toward
		// negative z mirrors the cell, e.g. cell (2, 3) becomes (9, 12).
		if (this.OpponentGoalDirection.z < 0f)
		{
			ballCell = new Vector2(11f - ballCell.x, 15f - ballCell.y);
		}
		TeamFormationData.PlayerPositions playerPositionsFromBall = this.FormationData.GetPlayerPositionsFromBall(ballCell);
		if (playerPositionsFromBall != null)
		{
			this.m_currentBallPlayerPositions = playerPositionsFromBall;
		}
		// The last defender is the outfield player nearest its own goal line in z. Players more
		// than 1000 units away are never chosen, and with no match LastDefender keeps its value
		// from the previous call.
		float closestDistance = 1000f;
		for (int i = 0; i < this.m_players.Count; i++)
		{
			PlayerEntity playerEntity = this.m_players[i];
			if (!playerEntity.IsGKP)
			{
				float distance = Mathf.Abs(this.GoalPosition.z - playerEntity.transform.position.z);
				if (distance < closestDistance)
				{
					this.LastDefender = playerEntity;
					closestDistance = distance;
				}
			}
		}
		// Unlike the defender scan this includes the goalkeeper. OrderBy is stable, so ties go to
		// the earlier player, and an empty list gives null.
		this.LastStriker = (from e in this.m_players
		orderby Mathf.Abs(this.OpponentGoalPosition.z - e.transform.position.z)
		select e).FirstOrDefault<PlayerEntity>();
		// Positions and tracked players are refreshed even while not playing; only the tactic
		// state machine is held back.
		if (!Simulation.Instance.IsPlaying)
		{
			return;
		}
		this.m_fsm.Update();
	}

	private void GetPlayerNumberRange(PlayerPosition pos, out int min, out int max)
	{
		this.m_formation.Data.GetPlayerNumberRange(pos, out min, out max);
	}

	/// <summary>
	/// Index 0 gives the formation's kick-off player with an offset of one player radius along +x.
	/// Any other index gives the side kick-off player at two radii along -x. The offsets are plain
	/// vectors for the caller to place relative to the spot.
	/// </summary>
	public void GetPositionAndStrikerForKickOff(int i, ref Vector3 vpos, ref PlayerEntity e)
	{
		if (i == 0)
		{
			PlayerEntity player = this.GetPlayer(this.m_formation.Data.KickOffPlayer);
			vpos = Vector3.right * player.Radius;
			e = player;
		}
		else
		{
			PlayerEntity sidePlayer = this.GetPlayer(this.m_formation.Data.SideKickOffPlayer);
			vpos = -Vector3.right * 2f * sidePlayer.Radius;
			e = sidePlayer;
		}
	}

	/// <summary>
	/// The kicker sits on the ball at its ball-node distance along -x. The receiver goes to twice
	/// its ball-node distance along +x, nudged 0.1 along its own goal's forward. Both rotations use
	/// the final positions, so they must come after both moves.
	/// </summary>
	public void PositionStrikersOnBall()
	{
		PlayerEntity kicker = this.GetPlayer(this.m_formation.Data.KickOffPlayer);
		kicker.SetPlayerOnBall(-Vector3.right * kicker.BallNode.localPosition.magnitude);
		PlayerEntity receiver = this.GetPlayer(this.m_formation.Data.SideKickOffPlayer);
		receiver.transform.position = Vector3.right * (receiver.BallNode.localPosition.magnitude * 2f) + receiver.Team.GoalTransform.forward * 0.1f;
		kicker.transform.rotation = Quaternion.LookRotation(receiver.transform.position - kicker.transform.position);
		receiver.transform.rotation = Quaternion.LookRotation(kicker.transform.position - receiver.transform.position);
		// Published on a static Ball member, so it affects whichever ball reads it, not only this
		// team's.
		Ball.KickOffReceiver = receiver;
	}

	/// <summary>
	/// Random.Range with ints excludes the upper bound, so every candidate is equally likely. At
	/// least one candidate must exist, because an empty list makes the index access throw.
	/// </summary>
	public PlayerEntity GetRandomPlayer(PlayerEntity exclude)
	{
		List<PlayerEntity> candidates = this.m_players.FindAll((PlayerEntity x) => x != exclude);
		return candidates[UnityEngine.Random.Range(0, candidates.Count)];
	}

	/// <summary>
	/// With the default null exclude, every player in the role's number range is a candidate. The
	/// same non-empty requirement applies.
	/// </summary>
	public PlayerEntity GetRandomPlayer(PlayerPosition pos, PlayerEntity exclude = null)
	{
		int minNumber;
		int maxNumber;
		this.GetPlayerNumberRange(pos, out minNumber, out maxNumber);
		List<PlayerEntity> candidates = this.m_players.FindAll((PlayerEntity x) => x.IsPos(minNumber, maxNumber) && x != exclude);
		return candidates[UnityEngine.Random.Range(0, candidates.Count)];
	}

	/// <summary>
	/// A positive dot product with the attack direction means the player is ahead of from. E.g.
	/// with direction (0, 0, 1), from at z = 5 and a teammate at z = 7, the product is 2 and the
	/// teammate qualifies. If no one is ahead, any other player is picked.
	/// </summary>
	public PlayerEntity GetRandomForwardPlayer(PlayerEntity from)
	{
		List<PlayerEntity> list = new List<PlayerEntity>();
		for (int i = 0; i < this.m_players.Count; i++)
		{
			PlayerEntity playerEntity = this.m_players[i];
			if (!(playerEntity == from))
			{
				if (Vector3.Dot(this.OpponentGoalDirection, playerEntity.transform.position - from.transform.position) > 0f)
				{
					list.Add(playerEntity);
				}
			}
		}
		if (list.Count > 0)
		{
			return list[UnityEngine.Random.Range(0, list.Count)];
		}
		return this.GetRandomPlayer(from);
	}

	/// <summary>
	/// Candidates are players in either the midfield or striker number range, apart from exclude.
	/// The list must not be empty.
	/// </summary>
	public PlayerEntity GetRandomStrikerOrMidPlayer(PlayerEntity exclude)
	{
		int minMid;
		int maxMid;
		int minStk;
		int maxStk;
		this.GetPlayerNumberRange(PlayerPosition.STK, out minStk, out maxStk);
		this.GetPlayerNumberRange(PlayerPosition.MID, out minMid, out maxMid);
		List<PlayerEntity> candidates = this.m_players.FindAll((PlayerEntity x) => (x.IsPos(minMid, maxMid) || x.IsPos(minStk, maxStk)) && x != exclude);
		return candidates[UnityEngine.Random.Range(0, candidates.Count)];
	}

	/// <summary>
	/// Ranks by TeamRating rather than Attack. Starting from 0 means only positive ratings count,
	/// so the result is null if none of the midfielders or strikers has one.
	/// </summary>
	public PlayerEntity GetHighestStrikerOrMidPlayer()
	{
		int minStk;
		int maxStk;
		this.GetPlayerNumberRange(PlayerPosition.STK, out minStk, out maxStk);
		int minMid;
		int maxMid;
		this.GetPlayerNumberRange(PlayerPosition.MID, out minMid, out maxMid);
		PlayerEntity result = null;
		float bestRating = 0f;
		for (int i = 0; i < this.m_players.Count; i++)
		{
			int pitchPosition = this.m_players[i].PitchPosition;
			if (this.m_players[i].PlayerInstance.TeamRating > bestRating)
			{
				if ((pitchPosition >= minStk && pitchPosition <= maxStk) || (pitchPosition >= minMid && pitchPosition <= maxMid))
				{
					result = this.m_players[i];
					bestRating = this.m_players[i].PlayerInstance.TeamRating;
				}
			}
		}
		return result;
	}

	/// <summary>
	/// Matches on pitch position, not on any player id, and returns null when no player holds that
	/// position.
	/// </summary>
	public PlayerEntity GetPlayer(int playerId)
	{
		return this.m_players.Find((PlayerEntity x) => x.PitchPosition == playerId);
	}

	/// <summary>
	/// Compares squared distances to avoid square roots, e.g. radius 2 accepts squared distances up
	/// to 4. Players outside the pitch bounds are skipped, and on equal distances the first player
	/// found wins.
	/// </summary>
	public PlayerEntity FindPlayerCloseTo(Vector3 position, float radius, PlayerEntity ignore = null)
	{
		float closestSqrDistance = float.PositiveInfinity;
		PlayerEntity result = null;
		for (int i = 0; i < this.m_players.Count; i++)
		{
			if (!(this.m_players[i] == ignore))
			{
				float sqrDistance = Vector3.SqrMagnitude(position - this.m_players[i].transform.position);
				if (this.m_pitch.Bounds.Contains(this.m_players[i].transform.position) && sqrDistance <= radius * radius && sqrDistance < closestSqrDistance)
				{
					result = this.m_players[i];
					closestSqrDistance = sqrDistance;
				}
			}
		}
		return result;
	}

	public void PositionPlayersForCorner(Vector2 cornerPosition)
	{
		// Corner data is authored for one direction, so the cell is mirrored first, using the same
		// 11 and 15 as Update.
		if (this.OpponentGoalDirection.z < 0f)
		{
			cornerPosition = new Vector2(11f - cornerPosition.x, 15f - cornerPosition.y);
		}
		// Takes the first corner entry whose ball grid cells include the cell. An entry must
		// exist, since a null result is dereferenced on the next line.
		TeamFormationData.PlayerPositions playerPositions = Simulation.Instance.Data.CornerPositions.Find((TeamFormationData.PlayerPositions x) => x.m_ballGridPositions.Contains(cornerPosition));
		List<PlayerPitchPosition> list = (this.Side == TeamSide.TopTeam) ? playerPositions.m_attPositions : playerPositions.m_defPositions;
		using (List<PlayerPitchPosition>.Enumerator enumerator = list.GetEnumerator())
		{
			while (enumerator.MoveNext())
			{
				PlayerPitchPosition current = enumerator.Current;
				PlayerEntity player = this.GetPlayer(current.m_playerId);
				switch (current.m_useSpecialArea)
				{
				case SpecialArea.None:
				{
					// The random point is drawn in the authored orientation and then mirrored back
					// into this team's direction before conversion to world space.
					Vector2 cellUnitPosition = playerPositions.GetRandomPointInArea(current);
					if (this.OpponentGoalDirection.z < 0f)
					{
						cellUnitPosition = new Vector2(11f - cellUnitPosition.x, 15f - cellUnitPosition.y);
					}
					player.transform.position = this.m_pitch.CellUnitToWorldPosition(cellUnitPosition);
					player.FSM.ChangeState<StateIdle>(null);
					break;
				}
				case SpecialArea.GoalAttack:
				case SpecialArea.GoalDefense:
				{
					// GoalAttack normally means the top goal area and GoalDefense the bottom one,
					// and the pair swaps for a team attacking toward negative z.
					Bounds bounds = (current.m_useSpecialArea == SpecialArea.GoalAttack) ? this.m_pitch.TopGoalBounds : this.m_pitch.BottomGoalBounds;
					if (this.OpponentGoalDirection.z < 0f)
					{
						bounds = ((current.m_useSpecialArea == SpecialArea.GoalAttack) ? this.m_pitch.BottomGoalBounds : this.m_pitch.TopGoalBounds);
					}
					// x is drawn from min.x plus the radius up to max.x. z stays at least one
					// radius inside the area's depth around its centre, and y is fixed at 0.
					player.transform.position = new Vector3(bounds.min.x + player.Radius + UnityEngine.Random.Range(0f, bounds.size.x - player.Radius), 0f, bounds.center.z + UnityEngine.Random.Range(-bounds.extents.z + player.Radius, bounds.extents.z - player.Radius));
					player.FSM.ChangeState<StateIdle>(null);
					break;
				}
				// The corner taker is put on the ball and sent to the kick-off state, told to pass
				// to a striker or midfielder.
				case SpecialArea.Corner:
					player.SetPlayerOnBall(false);
					player.FSM.ChangeState<StateKickoff>(new StateKickoffParam
					{
						m_passToStrikerOrMid = true
					});
					break;
				}
			}
		}
	}

	/// <summary>
	/// Pitch positions are 1-based and child indices 0-based, so position 1 reads child 0.
	/// </summary>
	public Vector3 GetPlayerPosition(int pitchPosition, Transform formationTransform)
	{
		Transform child = formationTransform.GetChild(pitchPosition - 1);
		return child.position;
	}

	/// <summary>
	/// Same lookup, reporting through the return value instead of returning the position; false
	/// leaves pos unchanged.
	/// </summary>
	public bool GetPlayerPosition(int pitchPosition, Transform formationTransform, ref Vector3 pos)
	{
		Transform child = formationTransform.GetChild(pitchPosition - 1);
		if (child != null)
		{
			pos = child.position;
			return true;
		}
		return false;
	}

	public void PositionPlayers(Transform formationTransform, System.Type t = null)
	{
		// Runs a full Update first, so formation lookup and tracked players are current. This also
		// steps the tactic state machine if the simulation is playing.
		this.Update(0);
		for (int i = 0; i < formationTransform.childCount; i++)
		{
			// Child i is the slot for pitch position i + 1. A missing player only logs an error,
			// and the loop goes on with the next slot.
			PlayerEntity player = this.m_players.Find((PlayerEntity x) => x.PitchPosition == i + 1);
			if (player == null)
			{
				Debug.LogError("Unable to find player " + (i + 1) + " for Team " + this.Id);
			}
			else
			{
				player.transform.position = formationTransform.GetChild(i).position;
				float distance = Vector3.Distance(player.transform.position, player.Pitch.Bounds.center);
				float centreCircleRadiusYards = player.Pitch.YardsToUnits(player.Pitch.CentreCircleRadiusYards);
				// A player placed inside the centre circle is moved to the unit direction from the
				// bounds centre scaled by the circle radius in world units.
				if (distance < centreCircleRadiusYards)
				{
					Vector3 direction = (player.transform.position - player.Pitch.Bounds.center).normalized;
					player.transform.position = direction * centreCircleRadiusYards;
				}
				player.transform.rotation = Quaternion.LookRotation(this.OpponentGoalDirection);
				// Only StateIdle and StateOffTheBall are recognised. Any other type, or null,
				// leaves each player's state unchanged, but Init still runs.
				if (t != null)
				{
					if (t == typeof(StateIdle))
					{
						player.Animator.SetFloat("movement_x", 0f);
						player.Animator.SetFloat("movement_y", 0f);
						player.FSM.ChangeState<StateIdle>(null);
					}
					else if (t == typeof(StateOffTheBall))
					{
						player.FSM.ChangeState<StateOffTheBall>(null);
					}
				}
				player.Init();
			}
		}
	}

	/// <summary>
	/// Players are teleported to goal-kick cells, turned to face direction and idled. Entries with
	/// a special area are skipped and left where they are.
	/// </summary>
	public void PositionPlayersForGoalKick(Vector3 direction)
	{
		TeamFormationData.PlayerPositions goalKickPositions = Simulation.Instance.Data.GoalKickPositions;
		List<PlayerPitchPosition> list = (this.Side == TeamSide.TopTeam) ? goalKickPositions.m_attPositions : goalKickPositions.m_defPositions;
		using (List<PlayerPitchPosition>.Enumerator enumerator = list.GetEnumerator())
		{
			while (enumerator.MoveNext())
			{
				PlayerPitchPosition current = enumerator.Current;
				PlayerEntity player = this.GetPlayer(current.m_playerId);
				if (current.m_useSpecialArea == SpecialArea.None)
				{
					Vector2 cellUnitPosition = goalKickPositions.GetRandomPointInArea(current);
					if (this.OpponentGoalDirection.z < 0f)
					{
						// Mirrors with (12 - x, 15 - y) before converting to world space.
						cellUnitPosition = new Vector2(12f - cellUnitPosition.x, 15f - cellUnitPosition.y);
					}
					player.transform.position = this.m_pitch.CellUnitToWorldPosition(cellUnitPosition);
					player.transform.rotation = Quaternion.LookRotation(direction);
					player.FSM.ChangeState<StateIdle>(null);
				}
			}
		}
	}

	/// <summary>
	/// Same selection as PositionPlayersForGoalKick, but players walk to a freshly drawn random
	/// cell through StateMoveTo instead of being teleported. The mirror here is (12 - x, 16 - y).
	/// </summary>
	public void MovePlayersForGoalKick(Vector3 kickDirection)
	{
		TeamFormationData.PlayerPositions goalKickPositions = Simulation.Instance.Data.GoalKickPositions;
		List<PlayerPitchPosition> list = (this.Side == TeamSide.TopTeam) ? goalKickPositions.m_attPositions : goalKickPositions.m_defPositions;
		using (List<PlayerPitchPosition>.Enumerator enumerator = list.GetEnumerator())
		{
			while (enumerator.MoveNext())
			{
				PlayerPitchPosition current = enumerator.Current;
				PlayerEntity player = this.GetPlayer(current.m_playerId);
				if (current.m_useSpecialArea == SpecialArea.None)
				{
					Vector2 cellUnitPosition = goalKickPositions.GetRandomPointInArea(current);
					if (this.OpponentGoalDirection.z < 0f)
					{
						cellUnitPosition = new Vector2(12f - cellUnitPosition.x, 16f - cellUnitPosition.y);
					}
					player.FSM.ChangeState<StateMoveTo>(new Dictionary<string, object>
					{
						{
							"destination",
							this.m_pitch.CellUnitToWorldPosition(cellUnitPosition)
						}
					});
				}
			}
		}
	}

	/// <summary>
	/// Same pattern as the goal-kick placement, using the shared penalty positions and the (12 - x,
	/// 15 - y) mirror.
	/// </summary>
	public void PositionPlayersForPenalty(Vector3 direction)
	{
		TeamFormationData.PlayerPositions penaltyPositions = Simulation.Instance.Data.PenaltyPositions;
		List<PlayerPitchPosition> list = (this.Side == TeamSide.TopTeam) ? penaltyPositions.m_attPositions : penaltyPositions.m_defPositions;
		using (List<PlayerPitchPosition>.Enumerator enumerator = list.GetEnumerator())
		{
			while (enumerator.MoveNext())
			{
				PlayerPitchPosition current = enumerator.Current;
				PlayerEntity player = this.GetPlayer(current.m_playerId);
				if (current.m_useSpecialArea == SpecialArea.None)
				{
					Vector2 cellUnitPosition = penaltyPositions.GetRandomPointInArea(current);
					if (this.OpponentGoalDirection.z < 0f)
					{
						cellUnitPosition = new Vector2(12f - cellUnitPosition.x, 15f - cellUnitPosition.y);
					}
					player.transform.position = this.m_pitch.CellUnitToWorldPosition(cellUnitPosition);
					player.transform.rotation = Quaternion.LookRotation(direction);
					player.FSM.ChangeState<StateIdle>(null);
				}
			}
		}
	}

	/// <summary>
	/// Swapping the goal transforms flips OpponentGoalDirection, so mirroring and attack-direction
	/// tests follow the new ends. Side is not changed here.
	/// </summary>
	public void HalfTime(Transform goalTransform, Transform opponentGoalTransform)
	{
		this.m_opponentGoalTransform = opponentGoalTransform;
		this.m_goalTransform = goalTransform;
	}

	public void MovePlayersOutOfPitch(Vector3 position, float speed)
	{
		// The goalkeeper stays in place; every other player gets a waypoint path for StateMoveTo
		// over a time of 10.
		foreach (PlayerEntity current in this.m_players)
		{
			if (!current.IsGKP)
			{
				List<Vector3> list = new List<Vector3>();
				Vector3 startPosition = current.transform.position;
				Vector3 holdPosition = current.transform.position;
				// The exit point stays on the half the player is in: z is drawn between 0 and 2
				// toward positive z, or toward negative z when the player is below 0.
				float side = 1f;
				if (current.transform.position.z < 0f)
				{
					side = -1f;
				}
				float z = UnityEngine.Random.Range(0f, 2f * side);
				Vector3 touchlinePosition = new Vector3(-this.m_pitch.Bounds.extents.x, 0f, z);
				Vector3 outsidePosition = new Vector3(-this.m_pitch.Bounds.extents.x - 2f, 0f, z);
				Vector3 exitPosition = new Vector3(-this.m_pitch.Bounds.extents.x - 2f, 0f, z);
				// The path is start, the same point again, the touchline at -extents.x, then twice
				// a point 2 units beyond it, all at the drawn z.
				list.Add(startPosition);
				list.Add(holdPosition);
				list.Add(touchlinePosition);
				list.Add(outsidePosition);
				list.Add(exitPosition);
				current.FSM.ChangeState<StateMoveTo>(new Dictionary<string, object>
				{
					{
						"destinations",
						list
					},
					{
						"time",
						10f
					}
				});
			}
		}
	}

	/// <summary>
	/// Each card gets a random play minute. Every card but the last takes a distinct slot index
	/// drawn without replacement from 0 to Count - 2, and the last card always takes index Count -
	/// 1. With five cards, the last therefore always lands in the 76 to 90 window.
	/// </summary>
	public void GenerateAICardPlayData()
	{
		List<int> cardIndices = new List<int>();
		for (int i = 0; i < this.Cards.Count - 1; i++)
		{
			cardIndices.Add(i);
		}
		int range_x = 0;
		int range_y = 0;
		int cardIndex = -1;
		for (int j = 0; j < this.Cards.Count; j++)
		{
			if (j < this.Cards.Count - 1)
			{
				// Removes by value, which matches the drawn index because the pool holds distinct
				// integers.
				cardIndex = cardIndices.ElementAt(UnityEngine.Random.Range(0, cardIndices.Count - 1));
				cardIndices.Remove(cardIndex);
			}
			else
			{
				cardIndex = j;
			}
			// Indices outside 0 to 4 match no case and keep the previous card's window.
			switch (cardIndex)
			{
			case 0:
				range_x = 1;
				range_y = 25;
				break;
			case 1:
				range_x = 26;
				range_y = 42;
				break;
			case 2:
				range_x = 46;
				range_y = 57;
				break;
			case 3:
				range_x = 58;
				range_y = 75;
				break;
			case 4:
				range_x = 76;
				range_y = 90;
				break;
			}
			TeamEntity.CardAIData item = new TeamEntity.CardAIData
			{
				m_TacticalCard = this.Cards[j],
				m_minute = UnityEngine.Random.Range(range_x, range_y)
			};
			this.m_aiCardPlayData.Add(item);
		}
	}

	/// <summary>
	/// Returns false when the current position set has no entry for this player's pitch position.
	/// The top team reads the attacking list and the other side the defending list.
	/// </summary>
	public bool GetPlayerPositionFromBall(PlayerEntity player, Pitch pitch, bool parkTheBus, out Vector2 position, out bool specialPosition)
	{
		// The park-the-bus set is read only when asked for. Update refreshes only the normal set.
		TeamFormationData.PlayerPositions playerPositions = parkTheBus ? this.CurrentBallParkTheBusPlayerPositions : this.CurrentBallPlayerPositions;
		position = Vector2.zero;
		specialPosition = false;
		PlayerPitchPosition playerPitchPosition = (player.Team.Side == TeamSide.TopTeam) ? playerPositions.m_attPositions.Find((PlayerPitchPosition x) => x.m_playerId == player.PitchPosition) : playerPositions.m_defPositions.Find((PlayerPitchPosition x) => x.m_playerId == player.PitchPosition);
		if (playerPitchPosition == null)
		{
			return false;
		}
		if (playerPitchPosition.m_useSpecialArea != SpecialArea.None)
		{
			Bounds bounds;
			// GoalDefense takes the top goal area for a team attacking toward negative z and the
			// bottom one otherwise; any other special area takes the opposite goal.
			if (playerPitchPosition.m_useSpecialArea == SpecialArea.GoalDefense)
			{
				bounds = ((player.Team.OpponentGoalDirection.z < 0f) ? pitch.TopGoalBounds : pitch.BottomGoalBounds);
			}
			else
			{
				bounds = ((player.Team.OpponentGoalDirection.z < 0f) ? pitch.BottomGoalBounds : pitch.TopGoalBounds);
			}
			specialPosition = true;
			// The random point starts one radius in from the area's minimum x. It is then
			// converted with the pitch passed in, not the team's own pitch field, and flagged
			// through specialPosition.
			Vector3 worldPosition = new Vector3(bounds.min.x + player.Radius + UnityEngine.Random.Range(0f, bounds.size.x - player.Radius), 0f, bounds.max.y - player.Radius - UnityEngine.Random.Range(0f, bounds.size.y - player.Radius));
			position = pitch.TransformWorldPosition(worldPosition);
		}
		else
		{
			// Without a special area, the returned position comes from the formation area.
			position = playerPositions.GetRandomPointInArea(playerPitchPosition);
		}
		return true;
	}

	/// <summary>
	/// Role is decided by the base formation's number-to-role table, so an override formation does
	/// not change it.
	/// </summary>
	public List<PlayerEntity> GetDefenders()
	{
		return this.m_players.FindAll((PlayerEntity x) => this.m_formation.Data.GetPositionFromNumber(x.PitchPosition) == PlayerPosition.DEF);
	}

	public List<PlayerEntity> GetMidfielders()
	{
		return this.m_players.FindAll((PlayerEntity x) => this.m_formation.Data.GetPositionFromNumber(x.PitchPosition) == PlayerPosition.MID);
	}

	public List<PlayerEntity> GetStrikers()
	{
		return this.m_players.FindAll((PlayerEntity x) => this.m_formation.Data.GetPositionFromNumber(x.PitchPosition) == PlayerPosition.STK);
	}

	/// <summary>
	/// Groups players by nation, largest group first, and keeps groups of more than one player that
	/// are at least as large as the last kept one. Only groups tied for the largest size survive:
	/// sizes 4, 4, 2 keep both groups of 4. The flat list and groups hold the same players in the
	/// same order.
	/// </summary>
	public List<PlayerEntity> GetDomestiChemistryPlayers(out List<List<PlayerEntity>> groups)
	{
		groups = new List<List<PlayerEntity>>();
		List<PlayerEntity> list = new List<PlayerEntity>();
		IOrderedEnumerable<IGrouping<string, PlayerEntity>> source = from x in this.m_players
		group x by x.PlayerInstance.Nation into x
		orderby -x.Count<PlayerEntity>()
		select x;
		int minGroupSize = 1;
		foreach (IGrouping<string, PlayerEntity> current in source)
		{
			int groupSize = current.Count<PlayerEntity>();
			if (groupSize > 1 && groupSize >= minGroupSize)
			{
				List<PlayerEntity> group = new List<PlayerEntity>();
				groups.Add(group);
				minGroupSize = current.Count<PlayerEntity>();
				foreach (PlayerEntity member in current)
				{
					list.Add(member);
					group.Add(member);
				}
			}
		}
		return list;
	}

	/// <summary>
	/// Same selection as the nation version, grouped by club, and returns only the flat list.
	/// </summary>
	public List<PlayerEntity> GetTeamChemistryPlayers()
	{
		List<PlayerEntity> list = new List<PlayerEntity>();
		IOrderedEnumerable<IGrouping<string, PlayerEntity>> source = from x in this.m_players
		group x by x.PlayerInstance.Club into x
		orderby -x.Count<PlayerEntity>()
		select x;
		int minGroupSize = 1;
		foreach (IGrouping<string, PlayerEntity> current in source)
		{
			int groupSize = current.Count<PlayerEntity>();
			if (groupSize > 1 && groupSize >= minGroupSize)
			{
				minGroupSize = current.Count<PlayerEntity>();
				foreach (PlayerEntity member in current)
				{
					list.Add(member);
				}
			}
		}
		return list;
	}

	/// <summary>
	/// A defender counts as a fullback when its formation position list contains 2 or 5.
	/// </summary>
	public List<PlayerEntity> GetFullbacks()
	{
		List<PlayerEntity> defenders = this.GetDefenders();
		List<PlayerEntity> list = new List<PlayerEntity>();
		for (int i = 0; i < defenders.Count; i++)
		{
			List<int> positionListForPitchPosition = this.m_formation.GetPositionListForPitchPosition(defenders[i].PitchPosition);
			if (positionListForPitchPosition.Contains(2) || positionListForPitchPosition.Contains(5))
			{
				list.Add(defenders[i]);
			}
		}
		return list;
	}

	/// <summary>
	/// A defender counts as a centre-back when its formation position list contains any of 3, 12,
	/// 55 or 4.
	/// </summary>
	public List<PlayerEntity> GetCentrebacks()
	{
		List<PlayerEntity> defenders = this.GetDefenders();
		List<PlayerEntity> list = new List<PlayerEntity>();
		for (int i = 0; i < defenders.Count; i++)
		{
			List<int> positionListForPitchPosition = this.m_formation.GetPositionListForPitchPosition(defenders[i].PitchPosition);
			if (positionListForPitchPosition.Contains(3) || positionListForPitchPosition.Contains(12) || positionListForPitchPosition.Contains(55) || positionListForPitchPosition.Contains(4))
			{
				list.Add(defenders[i]);
			}
		}
		return list;
	}

	/// <summary>
	/// A midfielder counts as a winger when its formation position list contains 6 or 9.
	/// </summary>
	public List<PlayerEntity> GetWingers()
	{
		List<PlayerEntity> midfielders = this.GetMidfielders();
		List<PlayerEntity> list = new List<PlayerEntity>();
		for (int i = 0; i < midfielders.Count; i++)
		{
			List<int> positionListForPitchPosition = this.m_formation.GetPositionListForPitchPosition(midfielders[i].PitchPosition);
			if (positionListForPitchPosition.Contains(6) || positionListForPitchPosition.Contains(9))
			{
				list.Add(midfielders[i]);
			}
		}
		return list;
	}

	/// <summary>
	/// One scheduled AI card play: the card, its minute, and a played flag that nothing here sets,
	/// so it starts as false.
	/// </summary>
	public class CardAIData
	{
		public TacticalCard m_TacticalCard;

		public int m_minute;

		public bool m_playedInSession;
	}
}
