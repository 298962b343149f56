/*
 * Holds a formation's player positions and links as JSON/Inspector lists, and exposes them as
 * dictionaries keyed by 1-based player slot. Each dictionary is built lazily on first read and
 * then cached.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
using UnityEngine;

[System.Serializable]
public class FormationDBData
{
    [System.Serializable]
    public class Positions
    {
        public List<int> pos;
    }

    [System.Serializable]
    public class Links
    {
        public List<int> links;
    }

    public string id;
    [SerializeField, JsonProperty]
    List<Positions> playerPositions = new List<Positions>();
    [SerializeField, JsonProperty]
    List<Links> playerLinks = new List<Links>();
    private Dictionary<int, List<int>> m_positions;
    /// <summary>
    /// Built once from playerPositions: with 11 entries, keys run from 1 to 11 and entry 0 becomes
    /// key 1. Later edits to the list are not picked up, but assigning the property replaces the
    /// cache.
    /// </summary>
    public Dictionary<int, List<int>> positions
    {
        get
        {
            if (m_positions != null)
                return m_positions;
            m_positions = new Dictionary<int, List<int>>();
            for (int i = 1; i <= playerPositions.Count; i++)
                m_positions.Add(i, playerPositions[i - 1].pos);
            return m_positions;
        }
        set
        {
            m_positions = value;
        }
    }
    private Dictionary<int, List<int>> m_links;
    /// <summary>
    /// Built in the same way as positions, from playerLinks, so slot i maps to playerLinks[i -
    /// 1].links.
    /// </summary>
    public Dictionary<int, List<int>> links
    {
        get
        {
            if (m_links != null)
                return m_links;
            m_links = new Dictionary<int, List<int>>();
            for (int i = 1; i <= playerLinks.Count; i++)
                m_links.Add(i, playerLinks[i - 1].links);
            return m_links;
        }
        set
        {
            m_links = value;
        }
    }
}
