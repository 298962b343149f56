/*
 * Wraps a formation's database entry and its team data, giving lookups from a pitch position index
 * to the player positions allowed there and to linked pitch positions. SetValues must be called
 * before any other member, since every property and lookup reads the stored data.
 */
using System.Collections.Generic;
using UnityEngine;

public class Formation
{

    #region Variables

    private FormationDBData m_dbData;
    private TeamFormationData m_data;

    #endregion

    #region Properties

    public string ID
    {
        get { return m_dbData.id; }
    }

    public string Name
    {
        get { return m_data.Name; }
    }

    public TeamFormationData Data
    {
        get { return m_data; }
    }

    #endregion

    /// <summary>
    /// Returns the stored list itself, so changes by the caller alter the formation data.
    /// </summary>
    public List<int> GetPositionListForPitchPosition(int pitchPosition)
    {
        return m_dbData.positions[pitchPosition];
    }

    public void SetValues(FormationDBData dbData, TeamFormationData data)
    {
        m_dbData = dbData;
        m_data = data;
    }

    public List<int> GetLinks(int pitchPosition)
    {
        return m_dbData.links[pitchPosition];
    }

    // If empty position (100), always returns true
    public bool IsGoodPositionForPlayer(int pitchPosition, List<int> bestPlayerPositions, bool includeEmptyPosition = false)
    {
        if (pitchPosition == 100)
        {
            return true;
        }

        // Player positions that this pitch slot accepts; an index outside the stored list throws.
        List<int> formationPositionData = m_dbData.positions[pitchPosition];

        for (int i = 0; i < bestPlayerPositions.Count; i++)
        {
            if (formationPositionData.Contains(bestPlayerPositions[i]))
            {
                return true;
            }
        }

        // No position matched; the result is true only when the caller allows it and the player
        // has no positions at all.
        return (includeEmptyPosition && bestPlayerPositions.Count == 0);
    }
}
