/*
 * Combines server data (games per contract) with Inspector display data, and reads how many of
 * this contract the player owns from the inventory.
 */
using UnityEngine;

// CONTRACT

public class Contract
{
    public string ID { get { return m_data.ID; } }
    /// <summary>
    /// The inventory count is a long cast to int, and it defaults to 0 when the item is absent.
    /// </summary>
    public int Count { get { return (int)Playground.Extension.Inventory.GetCount(ID, 0L); } }
    public int Value { get { return m_dbData.numGames; } }
    public Color Color { get { return m_data.Color; } }
    public Sprite Icon { get { return m_data.Icon; } }

    private ContractDBData m_dbData;
    private ContractData m_data;

    public Contract(ContractDBData dbData, ContractData data)
    {
        m_dbData = dbData;
        m_data = data;
    }
}
