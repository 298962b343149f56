/*
 * Holds the pitch's geometry and tuning in one scene component: bounds for the field and both
 * goals, goal sizes, pass and zone distances in yards, goal and celebration transforms and audio
 * clips, all exposed through read-only properties. Awake derives a units-to-yards ratio from the
 * pitch length and a 4 by 4 cell size, and overwrites several inspector values with fixed
 * defaults. The conversion methods map between world space, a 4 by 4 grid of cells and a finer 12
 * by 16 grid of sub-cells, all counted from the top-left (min x, max z) corner. These methods need
 * Awake to have run first. OnDrawGizmos draws the grid and goals, plus an overlay picked by
 * m_spacialQuadDraw.
 */
using UnityEngine;
using DG.Tweening;
using System;

public class Pitch : MonoBehaviour
{
	/// <summary>
	/// World-space box of the playing area: its z size is treated as the pitch length (130 yards)
	/// and its x size as the width. Every conversion and line test reads it.
	/// </summary>
	[SerializeField] private 	Bounds m_pitchBounds;
	[SerializeField] private 	AnimationCurve	m_genericCurveSmall;
	[SerializeField] private 	AnimationCurve	m_dribblePath;
	[SerializeField] private 	Bounds m_topGoalBounds;
	[SerializeField] private 	Bounds m_bottomGoalBounds;
	[SerializeField] private 	float m_goalSize;
	[SerializeField] private 	float m_goalHeight;
	[SerializeField] private 	float m_goalDepth;

	[SerializeField]
	[Tooltip("float value")]
	private float				m_shotCurlWeight;
	[SerializeField]
	[Tooltip("float value: 0-1")]
	private float				m_shotCurlChance;
	/// <summary>
	/// Awake overwrites the three pass lengths (20, 30, 40), the four yard values below (20, 20,
	/// 40, 8), both formation transform types and the draw mode, so values set here in the
	/// inspector are replaced once the component wakes.
	/// </summary>
	[SerializeField]
	[Range(0, 100)]
	private int					m_shortPassYards;
	[SerializeField]
	[Range(0, 100)]
	private int					m_mediumPassYards;
	[SerializeField]
	[Range(0, 100)]
	private int					m_longPassYards;
	[SerializeField] private FormationTransformType	m_awayFormationTransformType;
	[SerializeField] private FormationTransformType	m_homeFormationTransformType;
	/// <summary>
	/// Chooses the debug overlay added by OnDrawGizmos; Awake resets it to eNone, so during play an
	/// overlay shows only if it is changed afterwards.
	/// </summary>
	[SerializeField] private SpacialQuadDraw	m_spacialQuadDraw;

	[SerializeField]	[Range(0, 100)]
	private int					m_spacialPassQuadYards;
	[SerializeField]	[Range(0, 100)]
	private int					m_spacialMoveQuadYards;
	[SerializeField]	[Range(0, 100)]
	private int					m_commitAttackQuadYards;
	[SerializeField]	[Range(0, 100)]
	private int					m_minimumPassDistanceYards;
	
	[SerializeField]
	private	PlayerQuadSpace		m_playerQuadSpace;

	[SerializeField]	private int	m_goalQuadrantsX;
	[SerializeField]	private int	m_goalQuadrantsY;
	[SerializeField]	private int	m_centreCircleRadius;
	[SerializeField]	private float m_goalAreaSafezone;

	[SerializeField]	private	Transform m_topGoalTransform;
	[SerializeField]	private	Transform m_bottomGoalTransform;

	[SerializeField]	private	Transform m_topPenaltyTransform;
	[SerializeField]	private	Transform m_bottomPenaltyTransform;

	[SerializeField]	private	Transform m_brCelebrate0;
	[SerializeField]	private	Transform m_brCelebrate1;
	[SerializeField]	private	Transform m_blCelebrate0;
	[SerializeField]	private	Transform m_blCelebrate1;
	[SerializeField]	private	Transform m_trCelebrate0;
	[SerializeField]	private	Transform m_trCelebrate1;
	[SerializeField]	private	Transform m_tlCelebrate0;
	[SerializeField]	private	Transform m_tlCelebrate1;

	/// <summary>
	/// Size of one of the 4 by 4 cells in world units (x across, y along z); zero until Awake runs.
	/// </summary>
	private Vector2 m_cellSize;
	/// <summary>
	/// Yards per world unit, 130 divided by the pitch length; both yard conversions use it.
	/// </summary>
	private float m_unitsToYardsRatio;

	public	Transform		TopGoalTransform { get { return m_topGoalTransform; } }
	public	Transform		BottomGoalTransform { get { return m_bottomGoalTransform; } }
	public  Transform		TopPenaltyTransform { get { return m_topPenaltyTransform; } }
	public  Transform		BottomPenaltyTransform { get { return m_bottomPenaltyTransform; } }
	
	/// <summary>
	/// Distance in yards (converted with YardsToUnits when drawn) and angle in degrees either side
	/// of the goal's forward axis.
	/// </summary>
	private readonly float c_minDistanceToShoot = 40f;
	private readonly float c_maxAngleToShoot = 75f;
	public float	MinimumDistanceToShoot { get { return c_minDistanceToShoot; } }
	public float	MaxAngleToShoot { get { return c_maxAngleToShoot; } }

	public Transform brCelebrate0 { get { return m_brCelebrate0; } }
	public Transform brCelebrate1 { get { return m_brCelebrate1; } }
	public Transform blCelebrate0 { get { return m_blCelebrate0; } }
	public Transform blCelebrate1 { get { return m_blCelebrate1; } }
	public Transform tlCelebrate0 { get { return m_tlCelebrate0; } }
	public Transform tlCelebrate1 { get { return m_tlCelebrate1; } }
	public Transform trCelebrate0 { get { return m_trCelebrate0; } }
	public Transform trCelebrate1 { get { return m_trCelebrate1; } }
	public float	GoalSize { get { return m_goalSize; } }
	public float	GoalHeight { get { return m_goalHeight; } }
	public float	GoalDepth { get { return m_goalDepth; } }
	/// <summary>
	/// Pitch length along z in world units, not a vertical height.
	/// </summary>
	public float	Height { get { return m_pitchBounds.size.z; } }
	public float	GoalSafeZone { get { return m_goalAreaSafezone; } }
	public float	ShotCurlWeight { get { return m_shotCurlWeight; } }
	public float	ShotCurlChance { get { return m_shotCurlChance; } }
	public FormationTransformType		HomeFormationTransform { get { return m_homeFormationTransformType; } }
	public FormationTransformType		AwayFormationTransform { get { return m_awayFormationTransformType; } }
	public 	int		SpacialPassQuadYards { get { return m_spacialPassQuadYards; } }
	public 	int		SpacialMoveQuadYards { get { return m_spacialMoveQuadYards; } }
	public 	int		SpacialCommitAttackYardsX { get { return m_commitAttackQuadYards; } }
	public 	int		MinimumPassDistanceYards { get { return m_minimumPassDistanceYards; } }
	public	PlayerQuadSpace	PlayerQuadSpace { get { return m_playerQuadSpace; } }

	public	int		ShortPassYards { get { return m_shortPassYards; } }
	public	int		MediumPassYards { get { return m_mediumPassYards; } }
	public	int		LongPassYards { get { return m_longPassYards; } }
	
	public Vector3 KickOffPosition { get { return transform.position; } }
	public AnimationCurve	GenericCurveSmall { get { return m_genericCurveSmall; } }
	public AnimationCurve	DribblePath { get { return m_dribblePath; } }
	public	int	GoalQuadrantsX { get { return m_goalQuadrantsX; } }
	public	int	GoalQuadrantsY { get { return m_goalQuadrantsY; } }
	public	int CentreCircleRadiusYards { get { return m_centreCircleRadius; } }

	public Bounds	Bounds { get { return m_pitchBounds; } }
	/// <summary>
	/// Corners lie at y = 0; Top means max z and Left means min x.
	/// </summary>
	public Vector3 TopLeftCorner { get { return new Vector3(Bounds.min.x, 0, Bounds.max.z); } }
	public Vector3 TopRightCorner { get { return new Vector3(Bounds.max.x, 0, Bounds.max.z); } }
	public Vector3 BottomLeftCorner { get { return new Vector3(Bounds.min.x, 0, Bounds.min.z); } }
	public Vector3 BottomRightCorner { get { return new Vector3(Bounds.max.x, 0, Bounds.min.z); } }

	public	Bounds	TopGoalBounds { get { return m_topGoalBounds; } }
	public	Bounds	BottomGoalBounds { get { return m_bottomGoalBounds; } }

	public AudioClip m_pass1AudioClip;
	public AudioClip m_pass2AudioClip;
	public AudioClip m_pass3AudioClip;

	public AudioClip m_shoot1AudioClip;
	public AudioClip m_shoot2AudioClip;
	public AudioClip m_shoot3AudioClip;

	public AudioClip m_netSide1AudioClip;
	public AudioClip m_netSide2AudioClip;
	public AudioClip m_netSide3AudioClip;

	public AudioClip m_whisle1AudioClip;
	public AudioClip m_whisle2AudioClip;
	public AudioClip m_whisle3AudioClip;

	public AudioClip m_bounce1AudioClip;
	public AudioClip m_bounce2AudioClip;
	public AudioClip m_bounce3AudioClip;
	
	void Awake()
	{
		// Maps the pitch length to 130 yards. For example, a z size of 65 gives 2 yards per unit,
		// so YardsToUnits(20) returns 10.
		m_unitsToYardsRatio = 130 / m_pitchBounds.size.z;
		m_cellSize = new Vector2( m_pitchBounds.size.x / 4, m_pitchBounds.size.z / 4 );

		m_spacialPassQuadYards = 20;
		m_spacialMoveQuadYards = 20;
		m_commitAttackQuadYards = 40;
		m_minimumPassDistanceYards = 8;

		m_homeFormationTransformType = FormationTransformType.None;
		m_awayFormationTransformType = FormationTransformType.None;

		m_spacialQuadDraw = SpacialQuadDraw.eNone;
		m_playerQuadSpace = PlayerQuadSpace.eAll;

		m_shortPassYards		= 20;
		m_mediumPassYards		= 30;
		m_longPassYards			= 40;
	}
	
	void Update()
	{
	}

	/// <summary>
	/// Multiplication and division by the same ratio, so the two calls invert each other.
	/// </summary>
	public float UnitsToYards(float unitsValue)	{ return unitsValue * m_unitsToYardsRatio; }
	public float YardsToUnits(float yardsValue) { return yardsValue / m_unitsToYardsRatio; }

	/// <summary>
	/// Returns the sub-cell (column, row) holding pos, where each cell is split into 3 columns and
	/// 4 rows, giving a 12 by 16 grid. On a 40 by 60 pitch a sub-cell is about 3.33 by 3.75 units.
	/// </summary>
	public Vector2 WorldToCellUnitPosition( Vector3 pos )
	{
		// x is shifted by half the width, so the left edge maps to 0 when the pitch is centred at
		// x = 0. z is measured from the top edge, giving 0 at max z and -size.z at min z. The
		// two-argument constructor stores that offset in y.
		pos = new Vector3( pos.x + m_pitchBounds.extents.x, pos.z - m_pitchBounds.extents.z - m_pitchBounds.center.z);

		// The int casts truncate toward zero, so a point just past the top or left edge still
		// lands in row or column 0. A point exactly on the far edge gives index 12 or 16.
		Vector2 vCell =
							new Vector2(
											(int)( pos.x / ( m_cellSize.x / 3.0f ) ),
											(int)( pos.y / ( m_cellSize.y / 4.0f) ) * -1f
										);

		return vCell;
	}

	/// <summary>
	/// Same mapping onto the 4 by 4 grid. Example: a pitch 40 wide and 60 long, centred at the
	/// origin, has cells of 10 by 15. pos (5, 0, -10) gives x 25, which is column 2. The z offset
	/// is -10 - 30 - 0 = -40, and -40 / 15 = -2.67 truncates to -2, which is row 2.
	/// </summary>
	public Vector2 WorldToCellPosition( Vector3 pos )
	{
		pos = new Vector3( pos.x + m_pitchBounds.extents.x, pos.z - m_pitchBounds.extents.z - m_pitchBounds.center.z);
		
		Vector2 vCell = 
								new Vector2(
												(int)( pos.x / m_cellSize.x ),
												(int)( pos.y / m_cellSize.y ) * -1f
											);
		
			return vCell;
	}

	/// <summary>
	/// Scales pos into fractional cell units with no offset from the pitch corner, negating z so
	/// that larger z gives a smaller value; y is dropped.
	/// </summary>
	public Vector3 TransformWorldPosition( Vector3 pos )
	{
		return new Vector3( pos.x / m_cellSize.x, 0, ( pos.z / m_cellSize.y ) * -1.0f );
	}

	/// <summary>
	/// Reverses WorldToCellPosition and returns the cell's centre at y = 0. In the 40 by 60
	/// example, cell (2, 2) gives x = -20 + 20 + 5 = 5 and z = 30 - 30 - 7.5 = -7.5.
	/// </summary>
	public Vector3 CellToWorldPosition( Vector2 cellPos )
	{
		Vector3 vPos = new Vector3( m_pitchBounds.min.x + cellPos.x * m_cellSize.x + (m_cellSize.x/2f), 0, ( -cellPos.y * m_cellSize.y) + m_pitchBounds.max.z - (m_cellSize.y/2f) );

		return vPos;
	}

	/// <summary>
	/// Returns the top-left corner of a sub-cell rather than its centre, since no half-size offset
	/// is added.
	/// </summary>
	public Vector3 CellUnitToWorldPosition( Vector2 cellPos )
	{
		Vector3 vCellSize = new Vector3( m_cellSize.x / 3f, m_cellSize.y / 4f);
		Vector3 vPos = new Vector3( m_pitchBounds.min.x + cellPos.x * vCellSize.x, 0, ( -cellPos.y * vCellSize.y) + m_pitchBounds.max.z);

		return vPos;
	}

	/// <summary>
	/// Offsets the cell centre by a random point inside an ellipse whose radii are a third of the
	/// cell's width and height. A third is less than a half, so the result stays inside the cell.
	/// </summary>
	public Vector3 GetRandomWorldPositionFromCellPosition( Vector2 playerCellPosition ) 
	{
		Vector3 wSpotPosition = CellToWorldPosition( playerCellPosition );
		Vector2 v = UnityEngine.Random.insideUnitCircle ;
		wSpotPosition += new Vector3(v.x * m_cellSize.x / 3, 0f, v.y * m_cellSize.y / 3);
		
		return wSpotPosition;
	}

	/// <summary>
	/// Tests left, right, top and bottom in that order and returns the first line crossed, so a
	/// point past a corner reports LeftLine or RightLine. radius widens the test, so an object
	/// overlapping the line counts as out. The comparisons are strict, so exactly touching still
	/// returns Pitch.
	/// </summary>
	public PitchPosition GetPitchPosition( Vector3 position, float radius = 0)
	{
		if ( position.x - radius < m_pitchBounds.min.x )
		{
			return (PitchPosition.LeftLine);
		}
		else if ( position.x + radius > m_pitchBounds.max.x )
		{
			return (PitchPosition.RightLine);
		}
		else if ( position.z + radius > m_pitchBounds.max.z )
		{
			return (PitchPosition.TopLine);
		}
		else if ( position.z - radius < m_pitchBounds.min.z )
		{
			return (PitchPosition.BottomLine);
		}

		return PitchPosition.Pitch;
	}
	
	/// <summary>
	/// Outlines the pitch and its 4 by 4 grid in red and the goal mouths in blue, then adds the
	/// selected overlay and any active dribble spline.
	/// </summary>
	private void OnDrawGizmos()
	{
		Debug.DrawLine( new Vector3(m_pitchBounds.min.x, 0f, m_pitchBounds.max.z), new Vector3(m_pitchBounds.max.x, 0f, m_pitchBounds.max.z), Color.red);
		Debug.DrawLine( new Vector3( m_pitchBounds.max.x, 0f, m_pitchBounds.max.z ), new Vector3( m_pitchBounds.max.x, 0f, m_pitchBounds.min.z ), Color.red); //right
		Debug.DrawLine( new Vector3(m_pitchBounds.max.x, 0f, m_pitchBounds.min.z), new Vector3(m_pitchBounds.min.x, 0f, m_pitchBounds.min.z), Color.red);
		Debug.DrawLine( new Vector3(m_pitchBounds.min.x, 0f, m_pitchBounds.min.z), new Vector3(m_pitchBounds.min.x, 0f, m_pitchBounds.max.z), Color.red);	//left
			
		// Horizontal grid lines at a quarter, half and three quarters of the length; the next
		// three lines split the width the same way.
		Debug.DrawLine(new Vector3(m_pitchBounds.min.x, 0f, m_pitchBounds.min.z + m_pitchBounds.size.z /4), new Vector3(m_pitchBounds.max.x, 0f, m_pitchBounds.min.z + m_pitchBounds.size.z /4), Color.red);
		Debug.DrawLine(new Vector3(m_pitchBounds.min.x, 0f, m_pitchBounds.center.z), new Vector3(m_pitchBounds.max.x, 0f, m_pitchBounds.center.z), Color.red);
		Debug.DrawLine(new Vector3( m_pitchBounds.min.x, 0, m_pitchBounds.max.z - m_pitchBounds.size.z / 4), new Vector3(m_pitchBounds.max.x, 0, m_pitchBounds.max.z - m_pitchBounds.size.z / 4), Color.red);

		Debug.DrawLine( new Vector3( m_pitchBounds.min.x + m_pitchBounds.size.x / 4, 0, m_pitchBounds.max.z), new Vector3( m_pitchBounds.min.x + m_pitchBounds.size.x / 4, 0, m_pitchBounds.min.z), Color.red);
		Debug.DrawLine( new Vector3( m_pitchBounds.center.x, 0f, m_pitchBounds.max.z ), new Vector3( m_pitchBounds.center.x, 0f, m_pitchBounds.min.z ), Color.red);
		Debug.DrawLine( new Vector3( m_pitchBounds.max.x - m_pitchBounds.size.x / 4, 0f, m_pitchBounds.max.z ), new Vector3( m_pitchBounds.max.x - m_pitchBounds.size.x / 4, 0f, m_pitchBounds.min.z ), Color.red);

		// Both goal mouths are centred on the top goal's x, and the depth lines start from x = 0.
		Debug.DrawLine( new Vector3( -m_goalSize/2.0f + TopGoalTransform.position.x, 0f, m_pitchBounds.max.z ), new Vector3( m_goalSize/2.0f + TopGoalTransform.position.x, 0f, m_pitchBounds.max.z ), Color.blue);

		Debug.DrawLine( new Vector3( -m_goalSize/2.0f + TopGoalTransform.position.x, 0f, m_pitchBounds.min.z ), new Vector3( m_goalSize/2.0f + TopGoalTransform.position.x, 0f, m_pitchBounds.min.z ), Color.blue);
		
		Debug.DrawLine( new Vector3( TopGoalTransform.position.x, 0f, m_pitchBounds.max.z ), new Vector3( TopGoalTransform.position.x, m_goalHeight, m_pitchBounds.max.z), Color.blue);
		
		Debug.DrawLine( new Vector3( TopGoalTransform.position.x, 0f, m_pitchBounds.min.z ), new Vector3( TopGoalTransform.position.x, m_goalHeight, m_pitchBounds.min.z), Color.blue);
		
		Debug.DrawLine( new Vector3( 0f, 0f, m_pitchBounds.max.z ), new Vector3( 0f, 0f, m_pitchBounds.max.z + m_goalDepth), Color.blue);
		
		Debug.DrawLine( new Vector3( 0f, 0f, m_pitchBounds.min.z ), new Vector3( 0f, 0f, m_pitchBounds.min.z - m_goalDepth), Color.blue);

		Gizmos.DrawWireCube (m_topGoalBounds.center, m_topGoalBounds.size);
		Gizmos.DrawWireCube (m_bottomGoalBounds.center, m_bottomGoalBounds.size);

		// Overlay boxes are drawn at y = 0.1 rather than on the ground plane.
		if (m_spacialQuadDraw == SpacialQuadDraw.eAttack)
		{
			Gizmos.color = Color.yellow;
			foreach (Bounds bounds in SpacialQuadTree.TeamBoundsList)
			{
				Vector3 center = bounds.center;
				center.y = 0.1f;
				Gizmos.DrawWireCube(center, bounds.size);
			}
		}
		else if (m_spacialQuadDraw == SpacialQuadDraw.eDefense)
		{
			Gizmos.color = Color.blue;
			foreach (var bounds in SpacialQuadTree.DefenseBoundsList)
			{
				// DefenseBoundsList yields key-value pairs; each value carries its box in
				// m_bounds.
				Vector3 center = bounds.Value.m_bounds.center;
				center.y = 0.1f;
				Gizmos.DrawWireCube(center, bounds.Value.m_bounds.size);
			}
		}
		else if (m_spacialQuadDraw == SpacialQuadDraw.eScoreZone)
		{
			// Two directions turned plus and minus 75 degrees about the vertical from world
			// forward. They are drawn from the bottom goal as rays MinimumDistanceToShoot yards
			// long, with a centre ray between them.
			Vector3 a = Quaternion.AngleAxis(MaxAngleToShoot, Vector3.up) * Vector3.forward;
			Vector3 b = Quaternion.AngleAxis(-MaxAngleToShoot, Vector3.up) * Vector3.forward;
			
			Vector3 p0 = BottomGoalTransform.transform.position + a * YardsToUnits(MinimumDistanceToShoot);
			Vector3 p1 = BottomGoalTransform.transform.position + b * YardsToUnits(MinimumDistanceToShoot);
			
			p0.y = 0.1f;
			p1.y = 0.1f;
			Debug.DrawLine(new Vector3(BottomGoalTransform.transform.position.x, 0.1f, BottomGoalTransform.transform.position.z), p0, Color.blue);
			Debug.DrawLine(new Vector3(BottomGoalTransform.transform.position.x, 0.1f, BottomGoalTransform.transform.position.z), p1, Color.blue);
			Debug.DrawLine(new Vector3(BottomGoalTransform.transform.position.x, 0.1f, BottomGoalTransform.transform.position.z), BottomGoalTransform.transform.position + Vector3.forward * YardsToUnits(MinimumDistanceToShoot), Color.blue);

			// Negating the directions points the same wedge back down the pitch from the top goal.
			p0 = TopGoalTransform.transform.position + -a * YardsToUnits(MinimumDistanceToShoot);
			p1 = TopGoalTransform.transform.position + -b * YardsToUnits(MinimumDistanceToShoot);

			Debug.DrawLine(new Vector3(TopGoalTransform.transform.position.x, 0.1f, TopGoalTransform.transform.position.z), p0, Color.blue);
			Debug.DrawLine(new Vector3(TopGoalTransform.transform.position.x, 0.1f, TopGoalTransform.transform.position.z), p1, Color.blue);
			Debug.DrawLine(new Vector3(TopGoalTransform.transform.position.x, 0.1f, TopGoalTransform.transform.position.z), TopGoalTransform.transform.position + -Vector3.forward * YardsToUnits(MinimumDistanceToShoot), Color.blue);
		}
		else if (m_spacialQuadDraw == SpacialQuadDraw.eChannelLR)
		{
			Gizmos.color = Color.blue;

			// Channel 0 is drawn in blue and channel 1 in red, each with its left and right
			// bounds.
			Bounds left0 = PlayerNavigationSys.GetChannelBounds(0, this, PlayerNavigationSys.eChannelSpace.eChannelLeft);
			Bounds right0 = PlayerNavigationSys.GetChannelBounds(0, this, PlayerNavigationSys.eChannelSpace.eChannelRight);
			
			Bounds left1 = PlayerNavigationSys.GetChannelBounds(1, this, PlayerNavigationSys.eChannelSpace.eChannelLeft);
			Bounds right1 = PlayerNavigationSys.GetChannelBounds(1, this, PlayerNavigationSys.eChannelSpace.eChannelRight);

			Gizmos.DrawWireCube(left0.center, left0.size);
			Gizmos.DrawWireCube(right0.center, right0.size);

			Gizmos.color = Color.red;

			Gizmos.DrawWireCube(left1.center, left1.size);
			Gizmos.DrawWireCube(right1.center, right1.size);
		}
		else if (m_spacialQuadDraw == SpacialQuadDraw.eParkTheBusZone)
		{
			if (Simulation.Instance != null)
			{
				// The exact type is compared, so a state derived from StateTeamParkTheBus is not
				// drawn.
				if (Simulation.Instance.HomeTeam.CurrentState.GetType() == typeof(StateTeamParkTheBus))
				{
					Gizmos.color = Color.blue;
					var state = (StateTeamParkTheBus) Simulation.Instance.HomeTeam.CurrentState;
					Bounds b = new Bounds();
					state.QueryTrackPlayerBounds(Simulation.Instance.HomeTeam, ref b);

					Vector3 center = b.center;
					center.y = 0.1f;
					Gizmos.DrawWireCube(center, b.size);
				}

				if (Simulation.Instance.AwayTeam.CurrentState.GetType() == typeof(StateTeamParkTheBus))
				{
					Gizmos.color = Color.red;
					var state = (StateTeamParkTheBus) Simulation.Instance.AwayTeam.CurrentState;
					Bounds b = new Bounds();
					state.QueryTrackPlayerBounds(Simulation.Instance.AwayTeam, ref b);

					Vector3 center = b.center;
					center.y = 0.1f;
					Gizmos.DrawWireCube(center, b.size);
				}
			}
		}

		// Drawn in every overlay mode whenever StateDribble holds a spline.
		if (StateDribble.Spline != null)
		{
			Gizmos.color = Color.magenta;
			StateDribble.Spline.gizmoDraw(-1f);
		}
	}
}
