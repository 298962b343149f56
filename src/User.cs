/*
 * Holds the local player's profile for the session in a singleton that survives scene loads. Init
 * builds the team, league, inventory, stadium, coach building and coach list, then registers with
 * the local player for update callbacks. Most state properties read the local player's stored
 * properties directly, falling back to a default when one is absent. Server actions send a named
 * script request and report through a callback. On each update, the team is refreshed,
 * OnDirectTransfersUpdated is raised when the transfers timestamp changes, and OnUserUpdated is
 * raised last.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GameAnalyticsSDK.Events;
using Newtonsoft.Json;
using MsgPack;
using Playground;
using Playground.App;
using Playground.Extension;
using SmartLocalization;
using UnityEngine;

public class User : MonoBehaviour, IPlayerDelegate
{
    private static User s_instance;
    /// <summary>
    /// Found in the scene on first access and cached; Awake keeps the object across scene loads, so
    /// the cached reference keeps pointing at a live object.
    /// </summary>
    public static User Instance
    {
        get
        {
            if (s_instance == null)
                s_instance = FindObjectOfType<User>();
            
            return s_instance;
        }
    }

    public long Key { get { return Manager.LocalPlayer.Key; } }
    public bool HasName { get { return Manager.LocalPlayer.IsNameSet && !String.IsNullOrEmpty(Name); } }
    public string Name { get { return Manager.LocalPlayer.Name; } }

    private Team m_team = new Team();
    public Team Team { get { return m_team; } }

    private League m_league = new League();
    public League League { get { return m_league; } }

    /// <summary>
    /// Inventory, Stadium and CoachBuilding objects exist from construction but are only filled by
    /// Init.
    /// </summary>
    public UserInventory Inventory { get { return m_inventory; } }

    public Stadium Stadium { get { return m_stadium; } }

    public CoachBuilding CoachBuilding { get { return m_coachBuilding; } }

    // State properties ---

    public int GamesWon { get { return Manager.LocalPlayer.Property<int>("gamesWon", 0); } }

    private List<Coach> m_coaches = new List<Coach>();
    public List<Coach> Coaches { get { return m_coaches; } }

    /// <summary>
    /// Stadium capacity plus purchased extra slots, e.g. 25 + 3 = 28.
    /// </summary>
    public int PlayerSlots { get { return Stadium.MaxPlayers + Manager.LocalPlayer.Property<int>("extraSlots", 0); } }
    public int SlotsPurchased { get { return Manager.LocalPlayer.Property<int>("fpSlotCount", 0); } }

    public bool HasPendindPlayers
    {
        get
        {
            List<object> players = Manager.LocalPlayer.Property<List<object>>("currentPack", null);
            // False both when no pack is stored and when it is empty; GetPendingPlayers needs the
            // property to be present.
            return players != null && players.Count > 0;
        }
    }

    /// <summary>
    /// Defaults to -1, which makes RecentCardsUsed return an empty list.
    /// </summary>
    private int UsedCardsHistoryId { get { return Manager.LocalPlayer.Property<int>("usedCardsHistoryId", -1); } }
    public List<object> UsedCardsHistory
    {
        get
        {
            List<object> usedCards = Manager.LocalPlayer.Property<List<object>>("usedCardsHistory0", null);
            if (usedCards == null)
                return new List<object>();
            // Entries are card ids cast to string. Ids missing from the inventory or still locked
            // are dropped, and a missing property gives an empty list. The next two getters do the
            // same for histories 1 and 2.
            return usedCards.Where(x => Inventory.Cards.ContainsKey((string)x) && Inventory.Cards[(string)x].Unlocked).ToList();
        }
    }
    public List<object> UsedCardsHistory1
    {
        get
        {
            List<object> usedCards = Manager.LocalPlayer.Property<List<object>>("usedCardsHistory1", null);
            if (usedCards == null)
                return new List<object>();
            return usedCards.Where(x => Inventory.Cards.ContainsKey((string)x) && Inventory.Cards[(string)x].Unlocked).ToList();
        }
    }

    public List<object> UsedCardsHistory2
    {
        get
        {
            List<object> usedCards = Manager.LocalPlayer.Property<List<object>>("usedCardsHistory2", null);
            if (usedCards == null)
                return new List<object>();
            return usedCards.Where(x => Inventory.Cards.ContainsKey((string)x) && Inventory.Cards[(string)x].Unlocked).ToList();
        }
    }
    public List<object> RecentCardsUsed
    {
        get
        {
            // Chooses among the three stored histories by id 0, 1 or 2; any other id, including
            // the default -1, yields an empty list.
            if ( UsedCardsHistoryId == 0 )
            {
                return UsedCardsHistory;
            }
            else if ( UsedCardsHistoryId == 1 )
            {
                return UsedCardsHistory1;
            }
            else if ( UsedCardsHistoryId == 2 )
            {
                return UsedCardsHistory2;
            }
            else
            {
                return new List<object>();
            }
        }
    }
    // XP stuff
    public int XPLevel { get { return Manager.LocalPlayer.Property<int>("level", 0); } }
    public int XP { get { return Manager.LocalPlayer.Property<int>("xp", 0); } }
    /// <summary>
    /// Stored as int and widened to long.
    /// </summary>
    public long GamesPlayed { get { return Manager.LocalPlayer.Property<int>("gamesPlayed", 0); } }

    /// <summary>
    /// Currency totals are read live from the inventory on each access.
    /// </summary>
    public int FP { get { return m_inventory.FP; } }
    public int CP { get { return m_inventory.CP; } }
    public int Coins { get { return m_inventory.Coins; } }
    private UserInventory m_inventory = new UserInventory();
    /// <summary>
    /// Last transfers timestamp seen; OnPlayerUpdated compares the stored value against it.
    /// </summary>
    private long m_transfersLU;

    public Action OnDirectTransfersUpdated;

    public Action OnUserUpdated;

    void Awake()
    {
        // Keeps this object, and so the singleton, alive when scenes change.
        DontDestroyOnLoad(gameObject);
    }

    /// <summary>
    /// Must run before the inventory, cards or coaches are read; registering last means update
    /// callbacks arrive only after all parts are initialised. A second call (a restart of the game)
    /// makes the coaches anew.
    /// </summary>
    public void Init()
    {
        m_team.Init();
        m_league.Init();
        m_inventory.Init();
        m_stadium.Init();
        m_coachBuilding.Init();

        // The baseline is taken before registering, so the first update signals transfers only if
        // the timestamp has changed since Init.
        m_transfersLU = Manager.LocalPlayer.Property<long>("transfers_lu", 0);

        // One Coach per database key, built in the dictionary's enumeration order.
        List<String> coachesNames = new List<string>(GameData.Instance.DBCoaches.Keys);
        m_coaches.Clear();
        foreach (string coachName in coachesNames)
        {
            CoachDBData coachDB = GameData.Instance.DBCoaches[coachName];
            m_coaches.Add(new Coach(coachName, coachDB, null));
        }

        Manager.LocalPlayer.Register(this);
    }

    public void SetName(string name, Action<bool> callback)
    {
        // The callback gets true only when the request returns no error.
        Manager.LocalPlayer.SetNameRequest(name, (err) => callback(err == Playground.Error.NONE));
    }

    private Stadium m_stadium = new Stadium();
    private CoachBuilding m_coachBuilding = new CoachBuilding();

    public void UpdateLeague()
    {
        // Rebuilds league data by running its Init again.
        m_league.Init();
    }

    public List<PlayerInstance> GetPendingPlayers()
    {
        List<PlayerInstance> pendingPlayers = new List<PlayerInstance>();

        // The property must exist, because the loop reads it directly; HasPendindPlayers tells
        // callers whether it holds entries. Each entry becomes team data, then its database player
        // by id, then rarity by the player's category, all combined into a PlayerInstance.
        List<object> currentPack = Manager.LocalPlayer.Property<List<object>>("currentPack", null);
        foreach (object p in currentPack)
        {
            PlayerTeamData teamData = new PlayerTeamData(p as System.Collections.Specialized.HybridDictionary);
            PlayerDBData player = GameData.Instance.GetDBPlayer(teamData.playerDbID);
            PlayerRarityData rarity = GameData.Instance.GetPlayerRarityData(player.category);
            pendingPlayers.Add(new PlayerInstance(player, teamData, rarity));
        }

        return pendingPlayers;
    }

    public SessionDBData GetSessionData()
    {
        // Returns null when no session is stored; otherwise builds the data from the session's
        // "challenge" sub-dictionary.
        System.Collections.Specialized.HybridDictionary session = Playground.App.Manager.LocalPlayer.Property<System.Collections.Specialized.HybridDictionary>("session", null);
        if (session != null)
        {
            SessionDBData sessionData = new SessionDBData(session["challenge"] as System.Collections.Specialized.HybridDictionary);
            return sessionData;
        }
        return null;
    }

    public List<PlayerInstance> GetDirectTransferPlayers()
    {
        List<PlayerInstance> directTransferPlayers = new List<PlayerInstance>();

        // Same conversion as GetPendingPlayers; the currentDirectTransfers property must be
        // present.
        List<object> directTransfers = Manager.LocalPlayer.Property<List<object>>("currentDirectTransfers", null);
        foreach (object p in directTransfers)
        {
            PlayerTeamData teamData = new PlayerTeamData(p as System.Collections.Specialized.HybridDictionary);
            PlayerDBData player = GameData.Instance.GetDBPlayer(teamData.playerDbID);
            PlayerRarityData rarity = GameData.Instance.GetPlayerRarityData(player.category);
            directTransferPlayers.Add(new PlayerInstance(player, teamData, rarity));
        }

        return directTransferPlayers;
    }

    /// <summary>
    /// The callback receives null on success; an error text on a server-side failure or transport
    /// error.
    /// </summary>
    public void SellPlayer(PlayerInstance player, Action<string> callback)
    {
        var requestParams = new MessagePackObjectDictionary();
        requestParams.Add("playerId", player.ID);
        Manager.LocalPlayer.ScriptRequest<MessagePackObjectDictionary, MessagePackObjectDictionary>("sellPlayer", requestParams, (type, results, err) =>
        {
            if (err == Playground.Error.NONE)
            {
                if (results.GetSuccess())
                {
                    // On success, coins gained at the player's sell value are recorded as an
                    // analytics source event before the callback runs.
                    GA_Resource.NewEvent(GameAnalyticsSDK.GAResourceFlowType.Source, "coins", player.CoinsSellValue, "playerPack", "playerSold");
                    callback(null);
                }
                else
                {
                    Debug.LogError("[Playground] SellPlayer request failed: " + results.GetResponse());
                    // A server-side refusal passes the response text; a transport error below
                    // passes the error code's text.
                    callback(results.GetResponse());
                }
            }
            else
            {
                Debug.LogError("[Playground] SellPlayer request failed: " + err);
                callback(err.ToString());
            }
        });
    }

    public void ApplyContractToPlayer(string contractId, long playerId, Action<bool> callback = null)
    {
        var requestParams = new MessagePackObjectDictionary();
        requestParams.Add("playerId", playerId);
        requestParams.Add("contractId", contractId);
        Manager.LocalPlayer.ScriptRequest<MessagePackObjectDictionary, MessagePackObjectDictionary>("useContract", requestParams, (type, results, err) =>
        {
            if (err == Playground.Error.NONE)
            {
                if (results.GetSuccess())
                {
                    // On success, the matching team player's TeamData is replaced with the
                    // returned data; Team.GetPlayer must find that id.
                    Team.GetPlayer(playerId).TeamData = new PlayerTeamData(results.GetData().AsDictionary());
                    // The callback is optional; it gets true only on success.
                    if (callback != null)
                        callback(true);
                }
                else
                {
                    Debug.LogError("[Playground] ApplyContractToPlayer request failed: " + results.GetResponse());
                    if (callback != null)
                        callback(false);
                }
            }
            else
            {
                Debug.LogError("[Playground] ApplyContractToPlayer request failed: " + err);
                if (callback != null)
                    callback(false);
            }
        });
    }

    public void RequestPlayerProfile(long playerKey, Action<string, UserProfile> callback)
    {
        var requestParams = new MessagePackObjectDictionary();
        requestParams.Add("playerId", playerKey);
        // The callback gets (error, profile): a null error and a profile built from the result on
        // success, or an error text and null otherwise.
        Manager.LocalPlayer.ScriptRequest<MessagePackObjectDictionary, MessagePackObjectDictionary>("getPlayerProfile", requestParams, (type, results, err) =>
        {
            if (err == Playground.Error.NONE)
            {
                if (results.GetSuccess())
                {
                    callback(null, new UserProfile(results.GetData().AsDictionary()));
                }
                else
                {
                    Debug.LogError("[Playground] RequestPlayerProfile request failed: " + results.GetResponse());
                    callback(results.GetResponse(), null);
                }
            }
            else
            {
                Debug.LogError("[Playground] RequestPlayerProfile request failed: " + err);
                callback(err.ToString(), null);
            }
        });
    }

    /////// Callback methods ///////
    public void OnPlayerUpdated()
    {
        // The team refreshes first, so listeners of both events below see updated team data.
        m_team.OnUserUpdated();

        long transfersLu = Manager.LocalPlayer.Property<long>("transfers_lu", 0);
        // Direct-transfer listeners are told only when the stored timestamp differs from the last
        // one seen, so 100 followed by 100 again raises nothing.
        if (transfersLu != m_transfersLU)
        {
            m_transfersLU = transfersLu;
            Debug.Log("Transfers UPDATED");
            if (OnDirectTransfersUpdated != null)
                OnDirectTransfersUpdated();
        }

        // Raised on every update, after the transfers event.
        if (OnUserUpdated != null)
            OnUserUpdated();
    }

    /// <summary>
    /// Dispatches, resets and group events have no handling here.
    /// </summary>
    public void OnPlayerDispatch(string type, object data)
    {
    }

    public void OnPlayerReset()
    {
    }

    public void OnGroupUpdated(string name)
    {
    }

    public void OnGroupDispatch(string name, string type, object data)
    {
    }
}
