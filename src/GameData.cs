/*
 * Holds the game's tuning tables and its inspector-set presentation data on one scene object. The
 * object survives scene loads and is reached through the lazily found static Instance.
 * DeserializeTuningData fills the keyed dictionaries from a TuningDataDic section by section, and
 * it must run before the lookups that read them. Some lookups index those dictionaries directly
 * and throw on a missing key, some check first and return null, and the ones that search inspector
 * lists return whatever List.Find yields. The XP-level, league, stadium, energy and upgrade
 * helpers do small calculations on top of those tables, and other classes such as PlayerDBData
 * read the position names through Instance.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using Newtonsoft.Json;
using MsgPack;
using MsgPack.Serialization;
using Playground;
using App = Playground.App;
using Playground.App;
using Playground.UI;
using Playground.Extension;
using UnityEngine;

public class GameData : MonoBehaviour {
    [SerializeField]
    private GameCardsData m_cardsData;  
    [SerializeField]
    public GameObject m_startPrefab;
    [SerializeField]
    public List<PlayerRarityData> m_playersRarityData;
    /// <summary>
    /// Inspector data per card rarity; each card_tiers entry is paired with the matching item here
    /// when the tiers are built.
    /// </summary>
    [SerializeField]
    public List<CardRarityData> m_cardRarityData;    
    [SerializeField]
    public List<PlayerPositionData> m_playersPositionData;
    /// <summary>
    /// Read by PlayerDBData.FormattedBestPositions to turn position numbers into display names;
    /// being public, Unity serializes it even without the attribute.
    /// </summary>
    public List<PlayerPositionName> m_playerPositionNames;
    [SerializeField]
    private List<PlayerEnergyData> m_playerEnergyData;
    [SerializeField]
    private List<TeamFormationData> m_formationsData;
    [SerializeField]
    private ShopData m_shopData;
    [SerializeField]
    public Color[] m_chemistryColors;
    [SerializeField]
    private List<PlayerStatusData> m_playerStatusData;
    [SerializeField]
    private List<LeagueData> m_leaguesData;   
    [SerializeField]
    private List<StadiumData> m_stadiumData;
    [SerializeField]
    private List<CoachBuildingData> m_coachBuildingData;
    [SerializeField]
    private List<ContractData> m_contractsData;
    [SerializeField]
    private List<Color> m_playerSkinTones;
    [SerializeField]
    private List<Color> m_hairColours;

    #region DB fields
    [SerializeField]
    private int m_conditionRecoveryPrice;
    /// <summary>
    /// Filled from the player_slots section; GetPlayerSlotPrice indexes its prices by slot count.
    /// </summary>
    private PlayerSlotsDBData m_dbPlayerSlots;
    /// <summary>
    /// Filled from the info section; ConditionRecoveryPrice and Constants read it, so they hold no
    /// loaded values until DeserializeTuningData has run.
    /// </summary>
    private GameConstants m_gameConstants;
    /// <summary>
    /// Flag textures by country name, filled lazily by GetFlag as countries are first requested.
    /// </summary>
    private Dictionary<string, UnityEngine.Texture> m_flags = new Dictionary<string, Texture>();
    #endregion DB fields

    #region DB Dictionaries
    /// <summary>
    /// Keyed by each record's own playerID, not by its position in the source list.
    /// </summary>
    private Dictionary<Int64, PlayerDBData> m_dbPlayers = new Dictionary<Int64, PlayerDBData>();
    /// <summary>
    /// Keyed by the integer parsed from each xpLevels entry key; the level helpers below index it
    /// by level number.
    /// </summary>
    private Dictionary<Int32, XPLevelDBData> m_dbXpLevels = new Dictionary<Int32, XPLevelDBData>();
    private Dictionary<String, FormationDBData> m_dbFormations = new Dictionary<String, FormationDBData>();
    private Dictionary<String, LeagueDBData> m_dbLeagues = new Dictionary<String, LeagueDBData>();
    private Dictionary<String, TacticalCardDBData> m_dbCards = new Dictionary<String, TacticalCardDBData>();
    /// <summary>
    /// Both the stadium and coach-building tables are keyed by the level field inside each record,
    /// not by the section's entry key.
    /// </summary>
    private Dictionary<Int32, StadiumDBData> m_dbStadiums = new Dictionary<Int32, StadiumDBData>();
    private Dictionary<Int32, CoachBuildingDBData> m_dbCoachBuildings = new Dictionary<Int32, CoachBuildingDBData>();
    private Dictionary<String, ContractDBData> m_dbContracts = new Dictionary<String, ContractDBData>();
    private Dictionary<String, CoachDBData> m_dbCoaches = new Dictionary<string, CoachDBData>();
    private Dictionary<String, PlayerUpgradeDBData> m_dbPlayerUpgrades = new Dictionary<String, PlayerUpgradeDBData>();
    private Dictionary<String, BagContentDBData> m_dbBagsContent = new Dictionary<String, BagContentDBData>();
    private Dictionary<String, EventDBData> m_dbEvents = new Dictionary<String, EventDBData>();
    private Dictionary<String, PlayerPackDBData> m_dbPlayerPacks = new Dictionary<String, PlayerPackDBData>();
    /// <summary>
    /// Pairs each rarity's tuning tier with its inspector CardRarityData; read through
    /// GetTacticalRarity.
    /// </summary>
    private Dictionary<CardRarity, TacticalCardRarity> m_cardTiers = new Dictionary<CardRarity, TacticalCardRarity>();
    #endregion

    private static GameData s_instance;
    /// <summary>
    /// Searched once with FindObjectOfType and then cached; gives null if no GameData is in the
    /// loaded scenes, and the search is repeated on later calls while it stays null.
    /// </summary>
    public static GameData Instance {
        get {
            if (s_instance == null) {
                s_instance = FindObjectOfType<GameData>();
            }
            return s_instance;
        }
    }

    public GameCardsData CardsData {
        get { return m_cardsData; }
    }

    public ShopData ShopData {
        get { return m_shopData; }
    }

    /// <summary>
    /// Comes from the info section's conditionPrice.
    /// </summary>
    public float ConditionRecoveryPrice {
        get { return m_gameConstants.conditionPrice; }
    }

    /// <summary>
    /// These properties hand out the live dictionaries, so a caller that adds or removes entries
    /// changes the tables every other caller sees.
    /// </summary>
    public Dictionary<String, TacticalCardDBData> DBCards {
        get { return m_dbCards; }
    }

    public Dictionary<String, ContractDBData> DBContracts {
        get { return m_dbContracts; }
    }

    public Dictionary<String, CoachDBData> DBCoaches {
        get { return m_dbCoaches; }
    }

    public Dictionary<String, EventDBData> DBEvents {
        get { return m_dbEvents; }
    }

    public Dictionary<Int64, PlayerDBData> DBPlayers {
        get { return m_dbPlayers; }
    }

    public List<TeamFormationData> FormationsData {
        get { return m_formationsData; }
    }

    public GameConstants Constants {
        get { return m_gameConstants; }
    }

    /// <summary>
    /// Each section is checked and parsed on its own: an invalid one logs an error and is skipped,
    /// so the sections after it still load. Within a keyed table the first record for a key wins
    /// and later duplicates, including those from a repeat call, are dropped, while player_slots
    /// and info are replaced outright. An exception from a parse, though, stops the remaining
    /// sections.
    /// </summary>
    public void DeserializeTuningData(TuningDataDic assets) {
        string key = "player_db";
        if (assets.IsTuningDataValid(key)) {
            // List and dictionary sections come back from the driver as generic objects; each
            // entry's ToString text is handed to Json.NET, so that text must be JSON for the
            // target record.
            var data = App.Manager.Driver.Deserialize<List<object>>(assets[key].data);
            foreach (var entry in data) {
                var player = JsonConvert.DeserializeObject<PlayerDBData>(entry.ToString());
                if (!m_dbPlayers.ContainsKey(player.playerID)) {
                    m_dbPlayers.Add(player.playerID, player);
                }
            }
        } else {
            Debug.LogError("Tuning Data invalid player_db");
        }

        key = "formations_data";
        if (assets.IsTuningDataValid(key)) {
            var data = App.Manager.Driver.Deserialize<List<object>>(assets[key].data);
            foreach (var entry in data) {
                var formation = JsonConvert.DeserializeObject<FormationDBData>(entry.ToString());
                if (!m_dbFormations.ContainsKey(formation.id)) {
                    m_dbFormations.Add(formation.id, formation);
                }
            }
        } else {
            Debug.LogError("Tuning Data invalid formations_data");
        }

        key = "leagues";
        if (assets.IsTuningDataValid(key)) {
            // Leagues are keyed by the section's entry key, the same id later passed to
            // GetLeagueDBData and IsLeagueUnlocked.
            var data = App.Manager.Driver.Deserialize<Dictionary<string, object>>(assets[key].data);
            foreach (string entryKey in data.Keys) {
                var league = JsonConvert.DeserializeObject<LeagueDBData>(data[entryKey].ToString());
                if (!m_dbLeagues.ContainsKey(entryKey)) {
                    m_dbLeagues.Add(entryKey, league);
                }
            }
        } else {
            Debug.LogError("Tuning Data invalid leagues");
        }

        key = "xpLevels";
        if (assets.IsTuningDataValid(key)) {
            var data = App.Manager.Driver.Deserialize<Dictionary<string, object>>(assets[key].data);
            foreach (string entryKey in data.Keys) {
                // Int32.Parse throws on a key that is not an integer, which aborts the rest of
                // this call.
                Int32 index = Int32.Parse(entryKey);
                var xpLevel = JsonConvert.DeserializeObject<XPLevelDBData>(data[entryKey].ToString());
                if (!m_dbXpLevels.ContainsKey(index)) {
                    m_dbXpLevels.Add(index, xpLevel);
                }
            }
        } else {
            Debug.LogError("Tuning Data invalid xpLevels");
        }

        key = "card_tiers";
        if (assets.IsTuningDataValid(key)) {
            var data = App.Manager.Driver.Deserialize<Dictionary<string, object>>(assets[key].data);
            
            foreach (string entryKey in data.Keys) {
                TacticalCardRarityDBData tier = JsonConvert.DeserializeObject<TacticalCardRarityDBData>(data[entryKey].ToString());
                // Enum.Parse throws on a key naming no CardRarity member; the inspector entry for
                // that rarity is then found and passed with the tier into TacticalCardRarity.
                CardRarity rarity = (CardRarity)Enum.Parse(typeof(CardRarity), entryKey);
                CardRarityData cardData = m_cardRarityData.Find(x => x.Rarity == rarity);
                TacticalCardRarity cardRarity = new TacticalCardRarity(tier, cardData);
                if (!m_cardTiers.ContainsKey(rarity)) {
                    m_cardTiers.Add(rarity, cardRarity);
                }
            }
        } else {
            Debug.LogError("Tuning Data invalid card_tiers");
        }

        key = "tactical_cards";
        if (assets.IsTuningDataValid(key)) {
            var data = App.Manager.Driver.Deserialize<Dictionary<string, object>>(assets[key].data);         
            foreach (string entryKey in data.Keys) {
                var card = JsonConvert.DeserializeObject<TacticalCardDBData>(data[entryKey].ToString());
                if (!m_dbCards.ContainsKey(entryKey)) {
                    m_dbCards.Add(entryKey, card);
                }
            }
        } else {
            Debug.LogError("Tuning Data invalid tactical_cards");
        }

        key = "stadiums";
        if (assets.IsTuningDataValid(key)) {
            var data = App.Manager.Driver.Deserialize<Dictionary<string, object>>(assets[key].data);
            foreach (string entryKey in data.Keys) {
                var stadium = JsonConvert.DeserializeObject<StadiumDBData>(data[entryKey].ToString());
                // Since the key is the record's level, two entries with the same level keep only
                // the first.
                if (!m_dbStadiums.ContainsKey(stadium.level)) {
                    m_dbStadiums.Add(stadium.level, stadium);
                }
            }
        } else {
            Debug.LogError("Tuning Data invalid stadiums");
        }

        key = "coachBuilding";
        if (assets.IsTuningDataValid(key)) {
            var data = App.Manager.Driver.Deserialize<Dictionary<string, object>>(assets[key].data);
            foreach (string entryKey in data.Keys) {
                var coachBuilding = JsonConvert.DeserializeObject<CoachBuildingDBData>(data[entryKey].ToString());
                if (!m_dbCoachBuildings.ContainsKey(coachBuilding.level)) {
                    m_dbCoachBuildings.Add(coachBuilding.level, coachBuilding);
                }
            }
        } else {
            Debug.LogError("Tuning Data invalid coachBuildings");
        }

        key = "contracts";
        if (assets.IsTuningDataValid(key)) {
            var data = App.Manager.Driver.Deserialize<Dictionary<string, object>>(assets[key].data);
            foreach (string entryKey in data.Keys) {
                var contract = JsonConvert.DeserializeObject<ContractDBData>(data[entryKey].ToString());
                if (!m_dbContracts.ContainsKey(entryKey)) {
                    m_dbContracts.Add(entryKey, contract);
                }
            }
        } else {
            Debug.LogError("Tuning Data invalid contracts");
        }

        key = "coaches";
        if (assets.IsTuningDataValid(key)) {
            // The coaches and player_upgrades sections stay as MessagePack objects, and each
            // entry's dictionary goes straight to the record's constructor instead of through
            // Json.NET.
            var data = App.Manager.Driver.Deserialize<MessagePackObjectDictionary>(assets[key].data);            
            foreach (string entryKey in data.Keys) {
                var coach = new CoachDBData(data[entryKey].AsDictionary());                
                if (!m_dbCoaches.ContainsKey(entryKey)) {
                    m_dbCoaches.Add(entryKey, coach);
                }
            }
        } else {
            Debug.LogError("Tuning Data invalid coaches");
        }

        key = "player_upgrades";
        if (assets.IsTuningDataValid(key)) {
            var data = App.Manager.Driver.Deserialize<MessagePackObjectDictionary>(assets[key].data);            
            foreach (string entryKey in data.Keys) {
                var upgrade = new PlayerUpgradeDBData(data[entryKey].AsDictionary());
                if (!m_dbPlayerUpgrades.ContainsKey(entryKey)) {
                    m_dbPlayerUpgrades.Add(entryKey, upgrade);
                }
            }
        } else {
            Debug.LogError("Tuning Data invalid player_upgrades");
        }
        
        key = "player_slots";
        if (assets.IsTuningDataValid(key)) {
            // A single-object section: the whole payload becomes one record.
            var data = App.Manager.Driver.Deserialize<object>(assets[key].data);
            m_dbPlayerSlots = JsonConvert.DeserializeObject<PlayerSlotsDBData>(data.ToString());
        } else {
            Debug.LogError("Tuning Data invalid player_slots");
        }

        key = "info";
        if (assets.IsTuningDataValid(key)) {
            var data = App.Manager.Driver.Deserialize<object>(assets[key].data);
            m_gameConstants = JsonConvert.DeserializeObject<GameConstants>(data.ToString());
        } else {
            Debug.LogError("Tuning Data invalid info");
        }

        key = "shop";
        if (assets.IsTuningDataValid(key)) {
            var data = App.Manager.Driver.Deserialize<Dictionary<string, System.Object>>(assets[key].data);
            // The shop section is not stored here; its raw dictionary goes to ShopData.Init.
            m_shopData.Init(data);
        } else {
            Debug.LogError("Tuning Data invalid shop");
        }


        key = "drop_rate_chances";
        if (assets.IsTuningDataValid(key)) {
            var data = App.Manager.Driver.Deserialize<Dictionary<string, object>>(assets[key].data);
            foreach (string entryKey in data.Keys) {
                var bag = JsonConvert.DeserializeObject<BagContentDBData>(data[entryKey].ToString());
                if (!m_dbBagsContent.ContainsKey(entryKey)) {
                    m_dbBagsContent.Add(entryKey, bag);
                }
            }
        } else {
            Debug.LogError("Tuning Data invalid drop_rate_chances");
        }

        key = "events";
        if (assets.IsTuningDataValid(key)) {
            var data = App.Manager.Driver.Deserialize<Dictionary<string, System.Object>>(assets[key].data);
            foreach (string entryKey in data.Keys) {
                var eventData = JsonConvert.DeserializeObject<EventDBData>(data[entryKey].ToString());
                if (!m_dbEvents.ContainsKey(entryKey)) {
                    m_dbEvents.Add(entryKey, eventData);
                }
            }
        } else {
            Debug.LogError("Tuning Data invalid events");
        }

        key = "player_packs";
        if (assets.IsTuningDataValid(key)) {
            var data = App.Manager.Driver.Deserialize<Dictionary<string, System.Object>>(assets[key].data);
            foreach (string entryKey in data.Keys) {
                var bagData = JsonConvert.DeserializeObject<PlayerPackDBData>(data[entryKey].ToString());
                if (!m_dbPlayerPacks.ContainsKey(entryKey)) {
                    m_dbPlayerPacks.Add(entryKey, bagData);
                }
            }
            // Called after every pack is stored and after ShopData.Init from the shop section,
            // with the full pack table.
            m_shopData.InitPlayerPacks(m_dbPlayerPacks);
        } else {
            Debug.LogError("Tuning Data invalid player_packs");
        }

        // Unlike the other sections, a missing or invalid bank section is passed over without
        // logging.
        key = "bank";
        if (assets.IsTuningDataValid(key)) {
            var data = App.Manager.Driver.Deserialize<MessagePackObjectDictionary>(assets[key].data);
            string key64 = "YOUR_STORE_LICENSE_PUBLIC_KEY";
            Bank.Initialize(data, key64, ShopController.Instance);
        }
    }

    void Awake() {
        // Keeps this object, and the tables it holds, alive across scene loads.
        DontDestroyOnLoad(gameObject);
    }    

    /// <summary>
    /// Unlike most keyed lookups here, an unknown id is logged and gives null instead of throwing.
    /// </summary>
    public PlayerDBData GetDBPlayer(Int64 id) {
        if (m_dbPlayers.ContainsKey(id)) {
            return m_dbPlayers[id];
        } else {
            Debug.Log(string.Format("Unable to find PlayerDBData with ID: {0}", id));
            return null;
        }
    }

    /// <summary>
    /// Gives the first inspector entry with this rarity, or Find's default when none matches.
    /// </summary>
    public PlayerRarityData GetPlayerRarityData(PlayerRarity rarity) {
        return m_playersRarityData.Find(x => x.Rarity == rarity);
    }

    public PlayerPositionData GetPositionData(PlayerPosition position) {
        return m_playersPositionData.Find(x => x.Position == position);
    }

    /// <summary>
    /// Progress through the current level as a fraction. With required 100 at this level, 300 at
    /// the next, and XP 200, the result is (200-100)/(300-100) = 0.5. At the top level, whose next
    /// threshold is its own, the bar is full (1).
    /// </summary>
    public float GetNormalizedValueForNextLEvel(Int32 currentLevel, Int32 currentXP) {
        // Throws KeyNotFoundException when currentLevel has no entry.
        int curentLevelXPRequired = m_dbXpLevels[currentLevel].required;
        int nextLevelXPRequired = GetNextLevelXP(currentLevel);
        return nextLevelXPRequired == curentLevelXPRequired ? 1.0f : (float)(currentXP - curentLevelXPRequired) / (nextLevelXPRequired - curentLevelXPRequired);
    }

    /// <summary>
    /// The threshold of the level after this one; levels are keyed 1 to Count, and from the top
    /// level on it is the top level's own.
    /// </summary>
    public int GetNextLevelXP(Int32 level) {
        return m_dbXpLevels[Math.Min(level + 1, m_dbXpLevels.Count)].required;
    }

    /// <summary>
    /// Returns the highest level whose threshold xp reaches, or -1 when xp is below every
    /// threshold. With thresholds 1:0, 2:100, 3:300 and xp 150, levels 1 and 2 qualify and the
    /// result is 2; every level is checked, so key order doesn't matter.
    /// </summary>
    public int GetLevelFromXP(Int32 xp) {
        int newLevel = -1;
        foreach (int levelIndex in m_dbXpLevels.Keys) {
            XPLevelDBData leveldata = m_dbXpLevels[levelIndex];
            if (xp >= leveldata.required) {
                if (newLevel < levelIndex) {
                    newLevel = levelIndex;
                }
            }
        }
        return newLevel;
    }

    /// <summary>
    /// Maps the level to its status through the xpLevels table, then to inspector data through the
    /// PlayerStatus overload below.
    /// </summary>
    public PlayerStatusData GetPlayerStatusData(int xpLevel) {
        return GetPlayerStatusData(m_dbXpLevels[xpLevel].status);
    }     
    
    public LeagueData GetLeagueData(String leagueId) {
        return m_leaguesData.Find(x => x.LeagueID == leagueId);
    }

    /// <summary>
    /// Indexes the table directly, so an unknown id throws KeyNotFoundException; the same holds for
    /// GetTacticalRarity, GetFormationDBData, GetContractDBData and GetBagContentDBData.
    /// </summary>
    public LeagueDBData GetLeagueDBData(String leagueId) {
        return m_dbLeagues[leagueId];
    }

    public TacticalCardRarity GetTacticalRarity(CardRarity cr) {
        return m_cardTiers[cr];
    }
    
    /// <summary>
    /// Walks back from leagueId through each league's prevLeague until it meets childLeagueId
    /// (true) or reaches a null or empty prevLeague (false). If C's prevLeague is B and B's is A,
    /// (C, A) visits C, B, A and is true, while (A, C) stops after A and is false. A league on the
    /// chain that is missing from the table throws.
    /// </summary>
    public bool IsLeagueUnlocked(String leagueId, String childLeagueId) {
        String currentLeague = leagueId;
        while (!string.IsNullOrEmpty(currentLeague)) {
            if (string.Compare(currentLeague, childLeagueId) == 0) {
                return true;
            } else {
                currentLeague = m_dbLeagues[currentLeague].prevLeague;
            }
        }
        return false;
    }

    public FormationDBData GetFormationDBData(string formationId) {
        return m_dbFormations[formationId];
    }
    public TeamFormationData GetTeamFormationData(string formationId) {
        return m_formationsData.Find(x => x.ID == formationId);
    }
    /// <summary>
    /// Upgrade tables are keyed by the rarity's enum name; a rarity with no table throws, while a
    /// level missing from its table gives null.
    /// </summary>
    public PlayerUpgradeDBData.LevelDBData GetUpgradePlayerData(PlayerRarity rarity, int level) {
        var upgradeDBdata = m_dbPlayerUpgrades[rarity.ToString()];
        if(upgradeDBdata.levels.ContainsKey(level)) {
            return upgradeDBdata.levels[level];
        }        
        return null;        
    }

    /// <summary>
    /// Null from GetUpgradePlayerData marks the cap: if levels 1 to 5 are defined, level 6 counts
    /// as reached.
    /// </summary>
    public bool IsPlayerMaxLevelReached(PlayerRarity rarity, int level) {
        return GetUpgradePlayerData(rarity, level) == null;
    }
    /// <summary>
    /// Null-checked, so an unknown level gives null instead of throwing, as in
    /// GetCoachBuildingDBData(int).
    /// </summary>
    public StadiumDBData GetStadiumDBData(int level) {
        if (m_dbStadiums.ContainsKey(level)) {
            return m_dbStadiums[level];
        } else {
            return null;
        }
    }

    public StadiumData GetStadiumData(int level) {
        return m_stadiumData.Find(x => x.Level == level);
    }

    public CoachBuildingData GetCoachBuildingData(int level) {
        return m_coachBuildingData.Find(x => x.Level == level);
    }

    public CoachBuildingDBData GetCoachBuildingDBData(int level) {
        if (m_dbCoachBuildings.ContainsKey(level)) {
            return m_dbCoachBuildings[level];
        } else {
            return null;
        }
    }

    /// <summary>
    /// The string overload looks up m_dbCoaches by coach id; an unknown id throws.
    /// </summary>
    public CoachDBData GetCoachBuildingDBData(string coachId) {
        return m_dbCoaches[coachId];
    }

    public ContractData GetContractData(string contractId) {
        return m_contractsData.Find(x => x.ID == contractId);
    }

    public ContractDBData GetContractDBData(string contractId) {
        return m_dbContracts[contractId];
    }

    public BagContentDBData GetBagContentDBData(string bagId) {
        return m_dbBagsContent[bagId];
    }

    /// <summary>
    /// A null country gives null. Loaded textures are cached, but a country with no asset under
    /// Resources/Flags is not, so each call for it tries the load again.
    /// </summary>
    public Texture GetFlag(string country) {
        if (country == null) return null;
        if(m_flags.ContainsKey(country)) {
            return m_flags[country];
        }
        Texture texture = Resources.Load<Texture>("Flags/"+country);
        if(texture != null) {
            m_flags.Add(country, texture);
        }
        return texture;
    }

    /// <summary>
    /// Picks the entry with the highest MinEnergy strictly below playerEnergy, or null if none.
    /// With MinEnergy 0, 30 and 70, energy 50 gives the 30 entry and energy 30 gives the 0 entry,
    /// since equality doesn't count; a MinEnergy at or below -10 is never chosen.
    /// </summary>
    public PlayerEnergyData GetPlayerEnergyData(float playerEnergy) {
        float max = -10f;
        PlayerEnergyData dataFound = null;
        foreach (var item in m_playerEnergyData) {
            if (playerEnergy > item.MinEnergy && max < item.MinEnergy) {
                dataFound = item;
                max = item.MinEnergy;
            }
        }
        return dataFound;
    }

    public PlayerStatusData GetPlayerStatusData(PlayerStatus status) {
        return m_playerStatusData.Find(x => x.Status == status);
    }

    /// <summary>
    /// Each band rounds rate times time, and the rate falls as time grows: 0.5 or less costs 1, 60
    /// costs 30, 100 costs 42 and 300 costs 93.
    /// </summary>
    public int GetFuryPointsPrice(float time) {
        if (time <= 0.5) {
            return 1;
        } else if (time <= 60) {
            return Mathf.RoundToInt(.5f * time);
        } else if (time <= 122) {
            return Mathf.RoundToInt(.42f * time);
        } else if (time <= 247) {
            return Mathf.RoundToInt(.36f * time);
        } else if (time <= 501) {
            return Mathf.RoundToInt(.31f * time);
        } else if (time <= 1017) {
            return Mathf.RoundToInt(.26f * time);
        } else if (time <= 2064) {
            return Mathf.RoundToInt(.22f * time);
        } else if (time <= 4189) {
            return Mathf.RoundToInt(.19f * time);
        } else if (time <= 8500) {
            return Mathf.RoundToInt(.16f * time);
        } else if (time <= 17248) {
            return Mathf.RoundToInt(.13f * time);
        } else {
            return Mathf.RoundToInt(.11f * time);
        }
    }

    /// <summary>
    /// Reads the player_slots prices at the slot count passed in.
    /// </summary>
    public int GetPlayerSlotPrice(int numSlots) {
        return m_dbPlayerSlots.prices[numSlots];
    }

    /// <summary>
    /// The largest maxPlayers across all stadium levels; Enumerable.Max throws if no stadiums are
    /// loaded.
    /// </summary>
    public int NumPlayerSlots() {
        var stadiumData = m_dbStadiums.Values.ToList();
        return stadiumData.Max(x => x.maxPlayers);
    }

    /// <summary>
    /// Takes a stadium holding more than numSlots, replacing the current pick only with one whose
    /// capacity is no larger and whose level is lower; gives 10000 if none qualifies. With levels
    /// 1, 2, 3 holding 20, 25, 30 and numSlots 22, level 2 is taken and level 3 is rejected as 30
    /// exceeds 25, so the result is 2.
    /// </summary>
    public int GetStadiumLevelForSlots(int numSlots) {
        int maxPlayers = 10000;
        int level = 10000;
        foreach(var stadium in m_dbStadiums.Values) {
            if(stadium.maxPlayers > numSlots && maxPlayers >= stadium.maxPlayers && stadium.level< level) {                
                maxPlayers = stadium.maxPlayers;
                level = stadium.level;

            }
        }
        return level;
    }

    /// <summary>
    /// Both colour getters index inspector lists directly, so an index out of range throws.
    /// </summary>
    public Color GetSkintone(int index) {
        return m_playerSkinTones[index];
    }

    public Color GetHairColour(int index) {
        return m_hairColours[index];
    }
}
