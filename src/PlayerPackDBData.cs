/*
 * Plain holder for a pack's price, currency, rarity map and rare-category chance.
 */
using UnityEngine;
using System.Collections.Generic;

public class PlayerPackDBData
{
	public Dictionary<PlayerRarity, int> categories;
    public PlayerRarity rareCategory;
    public float rareChance;
	public int price;
    public Currency currency;
}
