/*
 * Stores set-piece player layouts for goal kicks, corners and penalties. Its generator methods
 * fill these with default entries. Each generated layout lists players 2 through 11 for both
 * attack and defence, each with the default 1x1 area at the origin.
 */
using UnityEngine;
using System.Collections.Generic;

public class SimulationData : ScriptableObject 
{
	[SerializeField]
	private TeamFormationData.PlayerPositions 	m_goalKickPositions;
	[SerializeField]
	private List<TeamFormationData.PlayerPositions> m_cornerPositions;
	[SerializeField]
	private TeamFormationData.PlayerPositions 	m_penaltyPositions;

	public List<TeamFormationData.PlayerPositions> CornerPositions { get { return m_cornerPositions;}}
	public TeamFormationData.PlayerPositions GoalKickPositions { get { return m_goalKickPositions;}}
	public TeamFormationData.PlayerPositions PenaltyPositions { get { return m_penaltyPositions;}}

	/// <summary>
	/// Appends four layouts, one for each pair of x in {0, 11} and y in {0, 15}, each with a 1x1
	/// ball rect. Calling it again appends four more instead of replacing them.
	/// </summary>
	public void GenerateCornerPositions()
	{
		for(int x = 0; x < 2; ++x)
		{
			for(int y = 0; y < 2; ++y)
			{
				var pp = new TeamFormationData.PlayerPositions();
				pp.m_ballGridPositions = new Rect(x*11,y*15, 1,1);

				// i runs from 2 to 11, giving ten entries per side. Player 1 is left out.
				for(int i = 2; i < 12; ++i)
				{
					pp.m_attPositions.Add(new PlayerPitchPosition() {m_playerId = i });
					pp.m_defPositions.Add(new PlayerPitchPosition() {m_playerId = i });
				}

				m_cornerPositions.Add(pp);
			}
		}
	}

	public void GenerateGoalkickPositions()
	{
		// Replaces any existing goal-kick layout, unlike the corner generator, which appends.
		m_goalKickPositions = new TeamFormationData.PlayerPositions();
		for(int i = 2; i < 12; ++i)
		{
			m_goalKickPositions.m_attPositions.Add(new PlayerPitchPosition() {m_playerId = i });
			m_goalKickPositions.m_defPositions.Add(new PlayerPitchPosition() {m_playerId = i });
		}
	}

	public void GeneratePenaltyPositions()
	{
		m_penaltyPositions = new TeamFormationData.PlayerPositions();
		for(int i = 2; i < 12; ++i)
		{
			m_penaltyPositions.m_attPositions.Add(new PlayerPitchPosition() {m_playerId = i });
			m_penaltyPositions.m_defPositions.Add(new PlayerPitchPosition() {m_playerId = i });
		}
	}

}
