using UnityEngine;

/// <summary>
/// Per-rarity level tables, looked up by card level.
/// </summary>
public class TacticalCardRarity
{
	public TacticalCardRarity(TacticalCardRarityDBData dbData, CardRarityData data)
	{
		m_dbData = dbData;
		m_data = data;
	}

	public CardRarityData Data
	{
		get { return m_data; }
	}

	/// <summary>
	/// Levels are 1-based, so level 1 reads entry 0, as does level 0 (a card not owned). The level must
	/// not pass the number of entries.
	/// </summary>
	public int GetUpgradeQuantity(int level)
	{
		return (int)m_dbData.levels [Mathf.Max(level, 1) - 1].upgrade_quantity;
	}

	public int GetUpgradePrice(int level)
	{
		return (int)m_dbData.levels [Mathf.Max(level, 1) - 1].upgrade_price;
	}

	public float GetEfficiency(int level)
	{
		return (float)m_dbData.levels [Mathf.Max(level, 1) - 1].influence;
	}

	private TacticalCardRarityDBData m_dbData;
	private CardRarityData m_data;
}
