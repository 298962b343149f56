/*
 * Represents one tactical card by joining its database record, its display data and its rarity
 * tier. Level and Unlocked are copied from a player property named by the card id when the card is
 * built and whenever SyncData is called. Count asks the inventory on every read. The
 * level-dependent values pass the cached Level to the tier's per-level table.
 */
using UnityEngine;
using System.Collections.Specialized;
using Playground;
using App = Playground.App;
using Playground.Extension;

public class TacticalCard
{
	private TacticalCardDBData m_dbData;
	private CardData m_cardData;
	private TacticalCardRarity m_tier;

	public TacticalCard(TacticalCardDBData dbData, CardData cardData, TacticalCardRarity rarityData)
	{
		m_dbData = dbData;
		m_cardData = cardData;
		m_tier = rarityData;

		SyncData();
	}

	public string ID
	{
		get { return m_dbData.id; }
	}

	public int Count
	{
		get { return (int)Inventory.GetCount(ID, 0L); }
	}

	/// <summary>
	/// Set by SyncData, these do not follow later changes to the player property until SyncData
	/// runs again.
	/// </summary>
	public bool Unlocked { get; private set; }

	public int Level { get; private set; }

	public string LeagueUnlock 
	{
		get { return m_dbData.league_unlock; }
	}

	public float Efficiency
	{
		// The tier reads level 0 the same as level 1, so a card that is not owned reports level-1
		// efficiency.
		get { return m_tier.GetEfficiency(Level); }
	}

	public float NextLevelEfficiency
	{
		get { return m_tier.GetEfficiency(Level + 1); }
	}

	/// <summary>
	/// A level counts as the last one when its table entry asks for no more copies.
	/// </summary>
	public bool MaxLevel
	{
		get { return (m_tier.GetUpgradeQuantity(Level) <= 0); }
	}
									  
	public Sprite Icon
	{
		get{ return m_cardData.Icon; }
	}

    public string Name
    {
        get { return m_cardData.Name; }
    }

    public string Description
	{
		get{ return m_cardData.Description; }
	}
                                     
	public string DependsOn
	{
		get{ return m_cardData.DependsOn; }
	}
	
	public string PlayersAffected
	{
		get{ return m_cardData.PlayersAffected; }
	}

	public string Formations 
	{
		get{ return m_cardData.Formations; }
	}

	public string Type
	{
		get{ return m_cardData.Type; }
	}

	public string Outcome
	{
		get{ return m_cardData.Outcome; }
	}

	public string CraftCardId
	{
		get { return m_dbData.craftCardId; }
	}

	public Color RarityColor 
	{
		get { return m_tier.Data.RarityColor; }
	}

	public string RarityTag
	{
		get { return m_tier.Data.Tag; }
	}

	public CardRarity Rarity
	{
		get { return m_tier.Data.Rarity; }
	}

	public TacticalCardLogic LogicPrefab
	{
		get { return m_cardData.LogicPrefab; }
	}

	public int Duration
	{
		get { return m_dbData.minutesActive; }
	}

	public int UpgradeQuantity
	{
		get { return m_tier.GetUpgradeQuantity(Level); }
	}

	public int UpgradePrice
	{
		get { return m_tier.GetUpgradePrice(Level); }
	}

	public TacticalCardRarity CardRarity
	{
		get { return m_tier; }
	}

	public void SyncData()
	{
        // The property is a dictionary holding "level" and "unlocked", and Convert turns stored
        // values of other types into int and bool.
        HybridDictionary data = App.Manager.LocalPlayer.Property<HybridDictionary>(m_dbData.id, null);
        if (data != null)
		{
            Level = System.Convert.ToInt32(data ["level"]);
            Unlocked = System.Convert.ToBoolean(data ["unlocked"]);
		}
		else
		{
            // A card with no property is treated as locked at level 0.
            Level = 0;
            Unlocked = false;
		}
	}
}
