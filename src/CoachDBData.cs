/*
 * Holds the data shapes for loot bag ranges, coach building levels, coach levels and skills, and
 * contracts. It also holds Inspector-serialized display data for the building and contracts.
 * CoachDBData is built from a MessagePack dictionary whose keys are level numbers and whose values
 * are JSON text deserialized with Newtonsoft.Json.
 */
using System.Collections.Generic;
using MsgPack;
using Newtonsoft.Json;
using UnityEngine;

// COACH DATA

public class BagContentDBData
{
    [System.Serializable]
    public class MinMax
    {
        public int min;
        public int max;
    }
    /// <summary>
    /// Each reward kind gets its own min/max pair.
    /// </summary>
    public MinMax coins;
    public MinMax tactical_cards;
    public MinMax contracts;
    public MinMax coach_points;
    public MinMax fury_points;
    public int misc_mutliplier;
}

public class CoachBuildingDBData
{
    public int level;
    public int buildTime;
    public int buildCost;
    public int min_stadium;
    public int numCoaches;
}

/// <summary>
/// Values are set in the Unity Inspector and exposed read-only.
/// </summary>
[System.Serializable]
public class CoachBuildingData
{
    [SerializeField]
    private int m_level;
    [SerializeField]
    private GameObject m_prefab;

    public int Level { get { return m_level; } }
    public GameObject Prefab { get { return m_prefab; } }
}

public class CoachDBData
{
    [System.Serializable]
    public class LevelDBData
    {
        public Dictionary<string, SkillDBData> skills;
    }

    [System.Serializable]
    public class SkillDBData
    {
        public string name;
        public int coins;
        public int coach_points;
        public float time;
        public float boost;
    }

    /// <summary>
    /// Maps level numbers to that level's skills, keyed by skill ID.
    /// </summary>
    public Dictionary<int, LevelDBData> levels = new Dictionary<int, LevelDBData>();

    public CoachDBData(MessagePackObjectDictionary dic)
    {
        foreach(string levelId in dic.Keys)
        {
            // Each level's value is turned into text and parsed as JSON into a LevelDBData.
            LevelDBData levelData = JsonConvert.DeserializeObject<LevelDBData>(dic[levelId].ToString());
            // A level whose JSON has no skills is logged as raw text but is still added.
            if(levelData.skills == null)
            {
                Debug.LogError(dic[levelId].ToString());
            }
            // int.Parse throws for a non-numeric key, and Add throws if two keys parse to the same
            // number, e.g. "1" and "01".
            levels.Add(int.Parse(levelId), levelData);
        }
    }
}

public class ContractDBData
{
    public int numGames;
}

[System.Serializable]
public class ContractData
{
    [SerializeField]
    private string m_id;
    [SerializeField]
    private string m_name;
    [SerializeField]
    private Color m_color;
    [SerializeField]
    private Sprite m_icon;

    public string ID { get { return m_id; } }
    public string Name { get { return m_name; } }
    public Color Color { get { return m_color; } }
    public Sprite Icon { get { return m_icon; } }
}
