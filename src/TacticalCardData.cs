/*
 * Server-side data shapes for tactical cards: one card's attributes, and a per-rarity list of
 * levels with coin, influence and upgrade quantity and price values.
 */
using UnityEngine;
using System.Collections.Generic;
using Newtonsoft.Json;
using MsgPack;

[System.Serializable]
public class TacticalCardDBData
{
	public string id;
	public string name;
	public CardRarity rarity;
	public int level;
	public string league_unlock;
	public float efficiency;
	public string craftCardId;
	public int minutesActive;
}

public class TacticalCardRarityDBData
{
	public class LevelDBData
	{
		public int coins;
		public float influence;
		public int upgrade_quantity;
		public int upgrade_price;
	}

	/// <summary>
	/// Entries are held in list order, so each level is identified by its index.
	/// </summary>
	public List<LevelDBData> levels;

}
