/*
 * Holds tactical card data. Each CardData pairs Inspector-set content (names, texts, icon and
 * logic prefab) with a duration, rarity and type copied from a ServerCardData record.
 * GameCardsData is a ScriptableObject asset that holds the card list and finds cards by their
 * string card ID.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class ServerCardData
{
    public int cardId;
    public string name;
    public CardRarity rarity;
    public float duration;
    public CardType type;
}

[Serializable]
public class CardData
{
    [SerializeField]
    private string m_cardId;
    [SerializeField]
    private int m_id;
    [SerializeField]
    private string m_cardName;
    [SerializeField]
    private string m_type;
    [SerializeField]
    private string m_outcome;
    [SerializeField]
    private string m_cardDescription;
    [SerializeField]
    private string m_dependsOn;
    [SerializeField]
    private string m_playersAffected;
    [SerializeField]
    private string m_bestFormations;
    [SerializeField]
    private Sprite m_cardIcon;
    [SerializeField]
    private TacticalCardLogic m_logicPrefab;
    /// <summary>
    /// Cards are instant-play unless unticked in the Inspector.
    /// </summary>
    [SerializeField]
    private bool m_instantPlay = true;

    public int Id { get { return m_id; } }
    public string CardId { get { return m_cardId; } }
    public string Name { get { return m_cardName; } }
    public string Description { get { return m_cardDescription; } }
    public string Type { get { return m_type; } }
    public string Outcome { get { return m_outcome; } }
    public string PlayersAffected { get { return m_playersAffected; } }
    public string DependsOn { get { return m_dependsOn; } }
    public string Formations { get { return m_bestFormations; } }
    public Sprite Icon { get { return m_cardIcon; } }
    /// <summary>
    /// Duration, Rarity and CardType keep their default values until UpdateCardsFromServer is
    /// called.
    /// </summary>
    public float Duration { get; private set; }
    public bool InstantPlay { get { return m_instantPlay; } }
    public CardRarity Rarity { get; private set; }
    public CardType CardType { get; private set; }
    public TacticalCardLogic LogicPrefab { get { return m_logicPrefab; } }

    /// <summary>
    /// Overwrites only the three server-driven values; the Inspector-set fields stay as they are.
    /// </summary>
    public void UpdateCardsFromServer(ServerCardData card)
    {
        Duration = card.duration;
        Rarity = card.rarity;
        CardType = card.type;
    }
}
public class GameCardsData : ScriptableObject
{
    [SerializeField]
    private List<CardData> m_cards;
    public List<CardData> Cards
    {
        get
        {
            return m_cards;
        }
    }

    /// <summary>
    /// Returns the first card whose CardId matches the given ID, or null when none does.
    /// </summary>
    public CardData GetCard(string id)
    {
        return m_cards.Find(x => x.CardId == id);
    }
}
