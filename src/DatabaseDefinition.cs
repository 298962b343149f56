/*
 * Defines serializable data records describing player positions, player rarities with a card
 * sprite per position, card rarities, energy bands, player statuses, jerseys and a few game
 * constants. Most types keep their values in private fields marked with SerializeField and expose
 * them through read-only properties. Two kinds of getter do real work. The localized names pass
 * the stored key to LanguageManager on every read. The PlayerStatusData icons load a texture from
 * Resources on first use and cache it.
 */
using System;
using System.Collections.Generic;
using SmartLocalization;
using UnityEngine;

[Serializable]
public class PlayerPositionData
{
    [SerializeField]
    private string m_name;

    [SerializeField] 
    private PlayerPosition m_position;

    [SerializeField] 
    private Sprite m_icon;

    [SerializeField] 
    private Sprite m_bigIcon;

    public string Name
    {
        get
        {
            // The stored string is a localization key. The displayed text is looked up through
            // LanguageManager on every read and is never cached.
            return LanguageManager.Instance.GetTextValue(m_name);
        }
    }

    public PlayerPosition Position
    {
        get
        {
            return m_position;
        }
    }

    public Sprite Icon
    {
        get
        {
            return m_icon;
        }
    }

    public Sprite BigIcon
    {
        get
        {
            return m_bigIcon;
        }
    }
}

[Serializable]
public class PlayerRarityData
{
    [SerializeField]
    private string m_rarityName;

    [SerializeField]
    private PlayerRarity m_rarity;

    [SerializeField]
    private Color m_color;
    
    /// <summary>
    /// Each entry pairs a PlayerPosition with the card sprite for this rarity.
    /// </summary>
    [SerializeField]
    private List<PositionData> m_positionsData;

    [SerializeField]
    private Sprite m_icon;

    [SerializeField]
    private Sprite m_bigIcon;

    [SerializeField] 
    private Sprite m_levelIcon;

    /// <summary>
    /// Defaults to white. m_color has no initializer, so it starts as the default Color, which is
    /// all zero (transparent black).
    /// </summary>
    [SerializeField]
    private Color m_textColor = Color.white;
    
    
    public PlayerRarity Rarity
    {
        get
        {
            return m_rarity;
        }
    }

    public string RarityName
    {
        get
        {
            return LanguageManager.Instance.GetTextValue(m_rarityName);
        }
    }

    public Color Color
    {
        get
        {
            return m_color;
        }
    }

    public Color TextColor
    {
        get
        {
            return m_textColor;
        }
    }
    
    /// <summary>
    /// Returns the stored list itself, not a copy, so changes a caller makes to it alter this
    /// record's data.
    /// </summary>
    public List<PositionData> PositionsData
    {
        get
        {
            return m_positionsData;
        }
    }

    public Sprite Icon
    {
        get
        {
            return m_icon;
        }
    }

    public Sprite BigIcon
    {
        get
        {
            return m_bigIcon;
        }
    }

    public Sprite LevelIcon
    {
        get
        {
            return m_levelIcon;
        }
    }
    
    [Serializable]
    public class PositionData
    {
        [SerializeField]
        private PlayerPosition m_position;

        [SerializeField]
        private Sprite m_cardSprite;

        public PlayerPosition Position
        {
            get
            {
                return m_position;
            }
        }

        public Sprite CardSprite
        {
            get
            {
                return m_cardSprite;
            }
        }
    }
}

[Serializable]
public class PlayerPositionName
{
    [SerializeField] private string m_name;
    /// <summary>
    /// This is a plain int rather than the PlayerPosition enum used elsewhere. Name is returned as
    /// stored and is not passed through LanguageManager.
    /// </summary>
    [SerializeField] private int m_position;

    public int Position => m_position;
    public string Name => m_name;
}

[Serializable]
public class CardRarityData
{
    [SerializeField]
    private string m_name;
    [SerializeField]
    private string m_tag;
    [SerializeField]
    private CardRarity m_rarity;
    [SerializeField]
    private Sprite m_tagSprite;
    [SerializeField]
    private int m_index;
    [SerializeField]
    private Color m_tagColor = Color.white;
    [SerializeField]
    private Color m_rarityColor = Color.white;
    
    public string Tag
    {
        get
        {
            return m_tag;
        }
    }

    /// <summary>
    /// Returned raw, unlike the Name and RarityName getters of the player types, which treat their
    /// string as a localization key.
    /// </summary>
    public string Name
    {
        get
        {
            return m_name;
        }
    }

    public int Index
    {
        get
        {
            return m_index;
        }
    }

    public Color TagColor
    {
        get
        {
            return m_tagColor;
        }
    }

    public Color RarityColor
    {
        get
        {
            return m_rarityColor;
        }
    }

    public CardRarity Rarity
    {
        get
        {
            return m_rarity;
        }
    }

    public Sprite TagSprite
    {
        get
        {
            return m_tagSprite;
        }
    }
}

[Serializable]
public class PlayerEnergyData
{
    [SerializeField]
    private float m_minEnergy;

    [SerializeField]
    private Color m_color;

    /// <summary>
    /// Value of energy required to be in this category
    /// </summary>
    public float MinEnergy
    {
        get
        {
            return m_minEnergy;
        }
    }

    /// <summary>
    /// UI color of energy bar
    /// </summary>
    public Color Color
    {
        get
        {
            return m_color;
        }
    }

}

[Serializable]
public class PlayerStatusData
{
    [SerializeField]
    private string name;

    [SerializeField]
    PlayerStatus m_status;

    [SerializeField]
    private Color m_color;

    /// <summary>
    /// These hold resource names, not assets. The Icon and BigIcon getters turn them into textures.
    /// </summary>
    [SerializeField] private string m_icon;
    [SerializeField] private string m_bigIcon;

    /// <summary>
    /// These are not serialized. They are caches filled by the Icon and BigIcon getters and hold
    /// the textures loaded for m_icon and m_bigIcon.
    /// </summary>
    private Texture m_iconTex;
    private Texture m_bigIconTex;
    
    public PlayerStatus Status
    {
        get
        {
            return m_status;
        }
    }

    public string Name
    {
        get
        {
            return name;
        }
    }

    public Texture Icon
    {
        get
        {
            // Loads on first access from Resources under the UserLevelIcons folder. For example,
            // an m_icon of "gold" loads "UserLevelIcons/gold". If nothing is found at that path,
            // Load returns null, the cache stays empty and the load is tried again on the next
            // read.
            if (m_iconTex == null)
            {
                m_iconTex = Resources.Load<Texture>("UserLevelIcons/"+ m_icon);
            }

            return m_iconTex;
        }
    }
    
    public Texture BigIcon
    {
        get
        {
            // Follows the same lazy, cached loading as Icon, using m_bigIcon as the resource name.
            if (m_bigIconTex == null)
            {
                m_bigIconTex = Resources.Load<Texture>("UserLevelIcons/"+ m_bigIcon);
            }
            return m_bigIconTex;
        }
    }

    public Color Color
    {
        get
        {
            return m_color;
        }
    }
}

[Serializable]
public class JerseyData
{
    [SerializeField]
    private string m_id;

    [SerializeField]
    private string m_name;
    [SerializeField]
    private Color m_color;

    [SerializeField]
    private string m_path;
}

/// <summary>
/// Unlike the other types, this has no Serializable attribute and exposes public fields directly.
/// craftCost has no initializer, so it is null until assigned, and reading a missing CardRarity key
/// from it throws.
/// </summary>
public class GameConstants
{
    public float xpCoachPointRatio;
    public float conditionRateValue;
    public float conditionPrice;
    public Dictionary<CardRarity, int> craftCost;
}
