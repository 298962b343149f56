/*
 * StadiumDBData holds per-level server stats for a stadium. StadiumData pairs a level number with
 * its prefab.
 */
using UnityEngine;

public class StadiumDBData
{
	public int level;
	public float coinsBoost;
	public int buildTime;
	public int buildCost;
	public int unlockXPLevel;
	public int maxPlayers;
}

[System.Serializable]
public class StadiumData 
{
	[SerializeField]
	private int 		m_level;
	[SerializeField]
	private GameObject 	m_prefab;

	public int Level
	{
		get { return m_level; }
	}

	public GameObject Prefab
	{
		get { return m_prefab; }
	}
}
