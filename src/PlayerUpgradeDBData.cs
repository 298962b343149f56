/*
 * Builds a table from level number to upgrade cost and time. The MessagePack dictionary's keys are
 * level numbers as strings, and its values are JSON text for LevelDBData.
 */
using UnityEngine;
using System.Collections.Generic;
using MsgPack;
using Newtonsoft.Json;

public class PlayerUpgradeDBData 
{
	public class LevelDBData
	{
		public int upgradeCost;
		public int upgradeTime;
	}

	public Dictionary<int, LevelDBData> levels = new Dictionary<int, LevelDBData>();

	public PlayerUpgradeDBData(MessagePackObjectDictionary dic)
	{
		foreach (string level in dic.Keys)
		{
			LevelDBData d = JsonConvert.DeserializeObject<LevelDBData>(dic[level].ToString());
			// int.Parse throws on a non-numeric key, and Add throws if a level repeats.
			levels.Add(int.Parse(level), d);
		}
	}
}
