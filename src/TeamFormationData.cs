/*
 * Defines a formation asset. It holds a grid of ball-position cells, each listing attacking and
 * defending pitch areas for players, along with number ranges per position, decision data per
 * pitch position and kick-off players. GenerateBallPositions seeds the grid.
 * GetPlayerPositionsFromBall picks the cell that contains the ball, and GetRandomPointInArea
 * jitters a player's target within that player's area.
 */
using UnityEngine;
using System.Collections.Generic;

[System.Serializable]
public class PlayerPitchPosition
{
	public int 			m_playerId;
	public Rect			m_area = new Rect (0,0,1,1);
	public SpecialArea  m_useSpecialArea;
}


public class TeamFormationData : ScriptableObject
{
	[System.Serializable]
	public class PlayerPositionFormation
	{
		public PlayerPosition m_position;
		public int m_minNumber;
		public int m_maxNumber;
	}

	[System.Serializable]
	public class PlayerPositions
	{
		public Rect m_ballGridPositions;
		public List<PlayerPitchPosition> m_attPositions = new List<PlayerPitchPosition>();
		public List<PlayerPitchPosition> m_defPositions = new List<PlayerPitchPosition>();

		/// <summary>
		/// Offsets the centre by up to a third of the width and height in each direction. For
		/// example, a 3x3 area centred at (1.5, 1.5) yields x and y in [0.5, 2.5].
		/// </summary>
		public Vector2 GetRandomPointInArea(PlayerPitchPosition pitchPosition)
		{
			Vector2 target = new Vector2 ();
			target.x = pitchPosition.m_area.center.x + Random.Range (-1f, 1f) * pitchPosition.m_area.width / 3f;
			target.y = pitchPosition.m_area.center.y + Random.Range (-1f, 1f) * pitchPosition.m_area.height / 3f;

			return target;
		}


	}

	[SerializeField]
	private string m_id;
	[SerializeField]
	private string m_name;
	[SerializeField]
	private Sprite m_picture;
	[SerializeField]
	private List<PlayerPositions> m_positions;
	[SerializeField]
	private List<PlayerPositionFormation> m_playerPositionFormations;
	[SerializeField]
	private List<PlayerDecisionData>	  m_decisionsData;
	[SerializeField]
	private int m_kickOffPlayer;
	[SerializeField]
	private int m_sideKickOffPlayer;

	public string ID  					   { get { return m_id; }}
	public string Name					   { get { return m_name; }}
	public Sprite Picture				   { get { return m_picture; }}
	public List<PlayerPositions> Positions { get { return m_positions; }}
	public int KickOffPlayer 			   { get { return m_kickOffPlayer; }}
	public int SideKickOffPlayer 		   { get { return m_sideKickOffPlayer; }}


	/// <summary>
	/// Appends a 4x4 grid of 16 cells, each 3 wide and 4 tall, covering x 0 to 12 and y 0 to 16.
	/// For example, cell (1, 2) spans x 3–6 and y 8–12.
	/// </summary>
	public void GenerateBallPositions()
	{
		for(int x = 0; x < 4; ++x)
		{
			for(int y = 0; y < 4; ++y)
			{
				var pp = new PlayerPositions();
				pp.m_ballGridPositions = new Rect(x*3,y*4, 3,4);

				for(int i = 2; i < 12; ++i)
				{
					pp.m_attPositions.Add(new PlayerPitchPosition() {m_playerId = i });
					pp.m_defPositions.Add(new PlayerPitchPosition() {m_playerId = i });
				}

				m_positions.Add(pp);
			}
		}
	}

	public PlayerPositions GetPlayerPositionsFromBall(Vector2 ballPosition)
	{
		// Returns the first cell whose rect contains the point, or null outside the grid.
		// Rect.Contains includes the min edges and excludes the max edges, so a ball at x = 3
		// falls in the cell that starts at 3.
		PlayerPositions p = m_positions.Find(x => x.m_ballGridPositions.Contains(ballPosition));
		return p;
	}

	public void GetPlayerNumberRange(PlayerPosition pos, out int min, out int max)
	{

		// Requires an entry for pos, because Find returns null when none matches.
		PlayerPositionFormation p = m_playerPositionFormations.Find(x => x.m_position == pos);
		min = p.m_minNumber;
		max = p.m_maxNumber;
	}


	public PlayerPosition GetPositionFromNumber(int number) 
	{
		// Returns the first entry whose inclusive range holds number, so a range of 2 to 5 matches
		// both 2 and 5. Some range must match.
		PlayerPositionFormation p = m_playerPositionFormations.Find(x => number >= x.m_minNumber && number <= x.m_maxNumber);
		return p.m_position;
	}

	public PlayerDecisionData GetDecisionData(int pitchPos)
	{
		// pitchPos is 1-based, so pitchPos 1 reads index 0.
		return m_decisionsData [pitchPos - 1];
	}
}
