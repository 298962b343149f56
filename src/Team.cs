/*
 * Keeps the local user's team on the client as a dictionary of PlayerInstance keyed by player ID,
 * plus a Formation and the last applied TeamData. Init builds every instance from team data
 * through SetTeamValues. Later server responses go through UpdateTeamValues, which only refreshes
 * instances that already exist, so each request callback adds or removes dictionary entries before
 * calling it. Every server call sends a MessagePackObjectDictionary with ScriptRequest, checks the
 * transport error and then GetSuccess, and reports back through a callback. A substitution preview
 * parks the displaced player in m_tempPlayer; CancelPlayerChange restores that player and
 * SubstitutePlayer clears it.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;
using System.Collections.Specialized;
using System.Linq;
using DG.Tweening;
using MsgPack;
using Newtonsoft.Json;

public class Team
{
    /// <summary>
    /// Created once and never replaced; SetValues is called on it again whenever team values are
    /// set or updated.
    /// </summary>
    private Formation m_formation = new Formation();
    /// <summary>
    /// Keyed by PlayerInstance.ID, which matches PlayerTeamData.playerID. Init(Dictionary) replaces
    /// this whole reference with the caller's dictionary.
    /// </summary>
    private Dictionary<long, PlayerInstance> m_players = new Dictionary<long, PlayerInstance>();
    /// <summary>
    /// The last TeamData applied by Init, SyncData or UpdateTeamValues; the rating properties and
    /// the condition timestamp check read from it.
    /// </summary>
    private TeamData m_data;
    /// <summary>
    /// The player taken out of m_players by a simulated substitution, kept so CancelPlayerChange
    /// can put it back; null when no preview is pending.
    /// </summary>
    private PlayerInstance m_tempPlayer;

    /// <summary>
    /// Raised after a successful condition recovery, and when OnUserUpdated sees a new condition
    /// timestamp.
    /// </summary>
    public Action OnConditionUpdated;
    /// <summary>
    /// Raised with the upgraded instance after HurryUpgrade or FinishUpgrade succeeds, after the
    /// request callback has run.
    /// </summary>
    public Action<PlayerInstance> OnPlayerUpgraded;

    public Team()
    {
    }

    public float TeamRating
    {
        get
        {
            return m_data.rating;
        }
    }

    public float TeamLinksRating
    {
        get
        {
            return m_data.linksBonus;
        }
    }

    public Formation Formation
    {
        get
        {
            return m_formation;
        }
    }

    /// <summary>
    /// Returns the live dictionary rather than a copy, so any change a caller makes alters the team
    /// directly.
    /// </summary>
    public Dictionary<long, PlayerInstance> Players
    {
        get
        {
            return m_players;
        }
    }

    /// <summary>
    /// Returns false as soon as any non-reserve player has exactly zero games left. Reserves are
    /// ignored, and an empty team gives true.
    /// </summary>
    public bool PlayersContractValid
    {
        get
        {
            foreach (PlayerInstance instance in m_players.Values)
            {
                if (instance.GamesLeft == 0 && !instance.IsReserve)
                {
                    return false;
                }
            }
            return true;
        }
    }

    //Simply adds up the attack of all main players and returns an integer
    //Used on Team Panel
    public int Attack
    {
        // Sums the float values before rounding once, so 12.4 + 13.3 = 25.7 becomes 26.
        get
        {
            float attack = 0;
            foreach (PlayerInstance playerInstance in Players.Values)
            {
                if (playerInstance.IsMain)
                {
                    attack += playerInstance.Attack;
                }
            }

            return Mathf.RoundToInt(attack);
        }
    }

    //Simply adds up the defense of all main players and returns an integer
    //Used on Team Panel
    public int Defense
    {
        // Rounds once after summing, in the same way as Attack.
        get
        {
            float defense = 0;
            foreach (PlayerInstance playerInstance in Players.Values)
            {
                if (playerInstance.IsMain)
                {
                    defense += playerInstance.Defense;
                }
            }
            return Mathf.RoundToInt(defense);
        }
    }

    /// <summary>
    /// The dictionary indexer throws KeyNotFoundException if the ID is not in the team.
    /// </summary>
    public PlayerInstance GetPlayer(long id)
    {
        return m_players[id];
    }

    /// <summary>
    /// Linear scan that returns the first match in dictionary enumeration order, or null when no
    /// instance has that pitch position.
    /// </summary>
    public PlayerInstance GetPlayerFromPitchosition(int pitchPosition)
    {
        foreach (PlayerInstance playerInstance in m_players.Values)
        {
            if (playerInstance.PitchPosition == pitchPosition)
            {
                return playerInstance;
            }
        }
        return null;
    }

    //This is called to set the players stats etc. on game startup
    public void Init()
    {
        //This Dictionary containts all of data for a team including the players(HybridDictionary)
        HybridDictionary hybridTeam = Playground.App.Manager.LocalPlayer.Property<HybridDictionary>("team", null);
        // SetTeamValues rebuilds every instance but does not work out upgradability, so
        // RefreshUpgradablePlayers has to follow it.
        m_data = new TeamData(hybridTeam);
        SetTeamValues(m_data);
        RefreshUpgradablePlayers();
    }

    /// <summary>
    /// Same sequence as the parameterless Init, but the team data comes from a MessagePack
    /// dictionary.
    /// </summary>
    public void Init(MessagePackObjectDictionary dic)
    {
        m_data = new TeamData(dic);
        SetTeamValues(m_data);
        RefreshUpgradablePlayers();
    }

    /// <summary>
    /// Only swaps the dictionary reference. m_data, the formation and the upgradable flags stay as
    /// they were.
    /// </summary>
    public void Init(Dictionary<long, PlayerInstance> players)
    {
        m_players = players;
    }

    /// <summary>
    /// Re-reads the "team" property and applies it with UpdateTeamValues, so only existing
    /// instances change; a player missing from m_players is logged and skipped.
    /// </summary>
    public void SyncData()
    {
        HybridDictionary hybridTeam = Playground.App.Manager.LocalPlayer.Property<HybridDictionary>("team", null);
        m_data = new TeamData(hybridTeam);
        UpdateTeamValues(m_data);
    }

    /// <summary>
    /// Sends a script message with no response handler, so nothing local changes here.
    /// </summary>
    public void RefreshPlayerConditions()
    {
        Debug.Log("send refresh condition");
        Playground.App.Manager.LocalPlayer.ScriptMessage("updatePlayersCondition");
    }

    /// <summary>
    /// On success, replaces the one player's TeamData from the "player" entry, then SyncData
    /// re-reads the whole team, then the event fires, then callback(true). The m_players indexer
    /// throws if playerId is no longer in the team when the response arrives.
    /// </summary>
    public void RecoverPlayerCondition(long playerId, float condition, Action<bool> callback)
    {
        MessagePackObjectDictionary dic = new MessagePackObjectDictionary();
        dic.Add("playerId", playerId);
        dic.Add("condition", condition);
        Playground.App.Manager.LocalPlayer.ScriptRequest<MessagePackObjectDictionary, MessagePackObjectDictionary>("updatePlayerCondition", dic, delegate(string type, MessagePackObjectDictionary results, Playground.Error err)
        {
            if (err == Playground.Error.OK)
            {
                if (results.GetSuccess())
                {
                    MessagePackObjectDictionary data = results.GetData().AsDictionary();
                    m_players[playerId].TeamData = new PlayerTeamData(data["player"].AsDictionary());
                    SyncData();
                    if (OnConditionUpdated != null)
                        OnConditionUpdated();
                    callback(true);
                }
                else
                {
                    Debug.LogError("[Playground] RecoverPlayerCondition request failed: " + results.GetResponse());
                    callback(false);
                }
            }
            else
            {
                Debug.LogError("[Playground] RecoverPlayerCondition request failed: " + err);
                callback(false);
            }
        });
    }

    /// <summary>
    /// Groups instances by DatabaseID and then by Level, so only copies of the same player at the
    /// same level count towards an upgrade.
    /// </summary>
    public void RefreshUpgradablePlayers()
    {
        //Linq Magic
        IEnumerable<IGrouping<long, PlayerInstance>> groupedByDBPlayer =
            from x in m_players.Values
            group x by x.DatabaseID;

        foreach (IGrouping<long, PlayerInstance> group in groupedByDBPlayer)
        {
            IEnumerable<IGrouping<int, PlayerInstance>> groupedByPlayerLevel =
                from x in @group
                group x by x.Level;

            foreach (IGrouping<int, PlayerInstance> playerLevel in groupedByPlayerLevel)
            {
                int currentPlayerLevelCount = playerLevel.Count();
                int isUpgradingCount = playerLevel.Where(x => x.IsUpgrading).Count();

                foreach (PlayerInstance playerInstance in playerLevel)
                {
                    // A copy is upgradable only if it is not upgrading itself and the group still
                    // holds more copies than the upgrading ones plus one. Example: three copies
                    // with one upgrading gives 3 > 1 + 1, so the two idle copies are upgradable.
                    // Two copies with one upgrading gives 2 > 2, which is false, so none are. A
                    // lone copy never is.
                    playerInstance.IsUpgradable = currentPlayerLevelCount > 1 && !playerInstance.IsUpgrading && currentPlayerLevelCount > isUpgradingCount + 1;
                }
            }
        }
    }

    public void OnUserUpdated()
    {
        HybridDictionary hybridTeam = Playground.App.Manager.LocalPlayer.Property<HybridDictionary>("team", null);
        // Reads only the condition timestamp, so the full re-sync and the event happen just when
        // it differs from the stored value.
        Int64 condition_lu = System.Convert.ToInt64(hybridTeam["condition_lu"]);
        if (condition_lu != m_data.condition_lu)
        {
            SyncData();

            Debug.Log("CONDITION UPDATED");
            if(OnConditionUpdated != null)
                OnConditionUpdated();
        }
    }

    /// <summary>
    /// Removes the previewed player pi and puts back the player the preview displaced. SyncData
    /// then reapplies the values stored in the "team" property. Add throws if m_tempPlayer's ID is
    /// already present.
    /// </summary>
    public void CancelPlayerChange(PlayerInstance pi)
    {
        //this preview of the match squad will not be kept if changes are cancelled
        
        if (m_players.ContainsKey(pi.ID))
        {
            m_players.Remove(pi.ID);
        }
        if (m_tempPlayer != null)
        {
            m_players.Add(m_tempPlayer.ID, m_tempPlayer);
        }

        m_tempPlayer = null;
        SyncData();
    }

    public void SetTeamValues(TeamData teamData)
    {
        // Clears first, so any PlayerInstance references held elsewhere are no longer part of the
        // team after this call.
        m_players.Clear();

        m_data = teamData;
        // Both formation lookups are keyed by the formation name carried in the team data.
        m_formation.SetValues(GameData.Instance.GetFormationDBData(teamData.formation), GameData.Instance.GetTeamFormationData(teamData.formation));

        foreach (PlayerTeamData playerTeamData in m_data.playerList.Values)
        {
            PlayerDBData playerDBData = GameData.Instance.GetDBPlayer(playerTeamData.playerDbID);
            PlayerRarityData playerRarityData = GameData.Instance.GetPlayerRarityData(playerDBData.category);
            // Each instance joins the database record, this team's per-player data and the rarity
            // data for the player's category.
            m_players.Add(playerTeamData.playerID, new PlayerInstance(playerDBData, playerTeamData, playerRarityData));
        }
    }

    /// <summary>
    /// Updates existing instances in place. A player of the incoming list that is not in m_players
    /// is logged and skipped, so callers add or remove instances before calling this.
    /// </summary>
    public void UpdateTeamValues(TeamData teamData)
    {
        m_data = teamData;
        // Reapplied on every update, so a formation change in the response takes effect here.
        m_formation.SetValues(GameData.Instance.GetFormationDBData(teamData.formation), GameData.Instance.GetTeamFormationData(teamData.formation));

        foreach (PlayerTeamData playerTeamData in m_data.playerList.Values)
        {
            if (!m_players.ContainsKey(playerTeamData.playerID))
            {
                Debug.LogError("Unable to find player " + playerTeamData.playerID);
                continue;
            }
            // Instances in m_players that are absent from the incoming list are left in place with
            // their old TeamData.
            m_players[playerTeamData.playerID].TeamData = playerTeamData;
        }
        RefreshUpgradablePlayers();
    }

    public void UpdateTeamValues()
    {
        string teamData = Playground.App.Manager.LocalPlayer.Property<string>("team", string.Empty);
        // Here the "team" property is read as a JSON string and deserialized, rather than read as
        // a HybridDictionary.
        UpdateTeamValues(JsonConvert.DeserializeObject<TeamData>(teamData));
    }

    /// <summary>
    /// Commits a substitution through "modifyPlayer". The callback gets null on success, or an
    /// error text otherwise.
    /// </summary>
    public void SubstitutePlayer(PlayerInstance pi, int pitchPosition, PlayerInstance sourcePlayer, bool hasReserveSlot, Action<string> callback)
    {
        MessagePackObjectDictionary dic = new MessagePackObjectDictionary();
        dic.Add("playerID", pi.ID);
        dic.Add("otherPlayerId", sourcePlayer.ID);
        dic.Add("pitchPosition", pitchPosition);
        Playground.App.Manager.LocalPlayer.ScriptRequest<MessagePackObjectDictionary, MessagePackObjectDictionary>("modifyPlayer", dic, delegate(string type, MessagePackObjectDictionary results, Playground.Error err)
        {
            if (err == Playground.Error.OK)
            {
                if (results.GetSuccess())
                {
                    // The preview removed sourcePlayer from the dictionary, so it is added back
                    // when it moves to a reserve slot.
                    if (hasReserveSlot)
                    {
                        if (!m_players.ContainsKey(sourcePlayer.ID))
                        {
                            m_players.Add(sourcePlayer.ID, sourcePlayer);
                        }
                    }

                    MessagePackObjectDictionary data = results.GetData().AsDictionary();
                    // This response nests the team under "team", unlike simulateSub, whose data is
                    // the team itself.
                    TeamData teamData = new TeamData(data["team"].AsDictionary());

                    UpdateTeamValues(teamData);

                    // The change is now permanent, so there is no longer a parked player to
                    // restore.
                    m_tempPlayer = null;
                    callback(null);

                }
                else
                {
                    Debug.LogError("[Playground] SubstitutePlayer request failed: " + results.GetResponse());
                    string text = results.GetResponse();
                    if (text.Contains("playerDbID:"))
                    {
                        // Strips the 11-character prefix, so "playerDbID:X" becomes "X is already
                        // in your match squad!".
                        string replace = text.Remove(0, "playerDbID:".Length);
                        text = string.Format("{0} is already in your match squad!", replace);
                    }
                    callback(text);
                }
            }
            else
            {

                Debug.LogError("[Playground] SubstitutePlayer request failed: " + err);
                callback(err.ToString());
            }
        });
    }

    /// <summary>
    /// Previews a swap on the server without keeping it, mirroring the swap locally so ratings and
    /// formation can be shown. The callback gets null on success, or an error text otherwise.
    /// </summary>
    public void SimuatePlayerChange(PlayerInstance pi, PlayerInstance sourcePlayer, int pitchPosition, Action<string> callback)
    {
        //this is not a permenant change in the match squad, just preview so the player can see formations/ratings etc.

        MessagePackObjectDictionary dic = new MessagePackObjectDictionary();
        dic.Add("playerID", pi.ID);
        dic.Add("pitchPosition", pitchPosition);
        dic.Add("otherPlayerId", sourcePlayer.ID);
        Playground.App.Manager.LocalPlayer.ScriptRequest<MessagePackObjectDictionary, MessagePackObjectDictionary>("simulateSub", dic, delegate(string type, MessagePackObjectDictionary results, Playground.Error err)
        {
            if (err == Playground.Error.OK)
            {
                if (results.GetSuccess())
                {
                    // Takes sourcePlayer out and puts pi in its place, so the dictionary matches
                    // the simulated squad.
                    m_players.Remove(sourcePlayer.ID);
                    if (!m_players.ContainsKey(pi.ID))
                    {
                        m_players.Add(pi.ID, pi);
                    }

                    // First preview: A replaced by B leaves temp = A. Swapping B back for A (pi ==
                    // temp) restores the original and clears temp. Swapping B for C re-adds A and
                    // parks B.
                    if (m_tempPlayer == null)
                    {
                        m_tempPlayer = sourcePlayer;
                    }
                    else
                    {
                        if (pi == m_tempPlayer)
                        {
                            m_tempPlayer = null;
                        }
                        else
                        {
                            Debug.Log("add player " + m_tempPlayer.ID);
                            m_players.Add(m_tempPlayer.ID, m_tempPlayer);
                            m_tempPlayer = sourcePlayer;
                        }
                    }

                    MessagePackObjectDictionary data = results.GetData().AsDictionary();
                    // The response data is the team dictionary itself.
                    TeamData teamData = new TeamData(data);

                    UpdateTeamValues(teamData);
                    callback(null);
                }
                else
                {
                    Debug.LogError("[Playground] SimuatePlayerChange request failed: " + results.GetResponse());
                    string text = results.GetResponse();
                    if (text.Contains("playerDbID:"))
                    {
                        string replace = text.Remove(0, "playerDbID:".Length);
                        text = string.Format("{0} is already in your match squad!", replace);
                    }
                    callback(text);
                }
            }
            else
            {

                Debug.LogError("[Playground] SimuatePlayerChange request failed: " + err);
                callback(err.ToString());
            }
        });
    }

    /// <summary>
    /// On success, UpdateTeamValues reapplies the new formation and the player data; callers only
    /// learn success or failure.
    /// </summary>
    public void ChangeFormation(string newFormation, Action<bool> callback)
    {
        MessagePackObjectDictionary dic = new MessagePackObjectDictionary();
        dic.Add("formation", newFormation);
        Playground.App.Manager.LocalPlayer.ScriptRequest<MessagePackObjectDictionary, MessagePackObjectDictionary>("switchFormation", dic, delegate(string type, MessagePackObjectDictionary results, Playground.Error err)
        {
            if (err == Playground.Error.OK)
            {
                if (results.GetSuccess())
                {
                    TeamData teamData = new TeamData(results.GetData().AsDictionary());
                    UpdateTeamValues(teamData);
                    callback(true);
                }
                else
                {
                    Debug.LogError("[Playground] ChangeFormation request failed: " + results.GetResponse());
                    callback(false);
                }
            }
            else
            {
                Debug.LogError("[Playground] ChangeFormation request failed: " + err);
                callback(false);
            }
        });
    }

    /// <summary>
    /// Sends "modifyPlayer" with pitch position -1 and an optional player to replace. The callback
    /// gets null on success, or an error text otherwise.
    /// </summary>
    public void AddPlayerToReserve(PlayerInstance pi, PlayerInstance other, Action<string> callback)
    {
        MessagePackObjectDictionary dic = new MessagePackObjectDictionary();
        dic.Add("playerID", pi.ID);
        dic.Add("pitchPosition", -1);
        if (other != null)
        {
            dic.Add("otherPlayerId", other.ID);
        }
        Playground.App.Manager.LocalPlayer.ScriptRequest<MessagePackObjectDictionary, MessagePackObjectDictionary>("modifyPlayer", dic, delegate(string type, MessagePackObjectDictionary results, Playground.Error err)
        {
            if (err == Playground.Error.OK)
            {
                if (results.GetSuccess())
                {
                    // Add throws ArgumentException if pi is already in the team.
                    m_players.Add(pi.ID, pi);

                    MessagePackObjectDictionary data = results.GetData().AsDictionary();
                    TeamData teamData = new TeamData(data["team"].AsDictionary());

                    // Any local instance missing from the returned player list is the one the
                    // server dropped.
                    var removal = from x in m_players.Values
                                  where !teamData.playerList.ContainsKey(x.ID)
                                  select x;

                    // A LINQ query is never null, and only the first dropped instance is removed.
                    if (removal != null && removal.Count() > 0)
                    {
                        PlayerInstance target = removal.First();
                        if (target != null)
                        {
                            m_players.Remove(target.ID);
                        }
                    }

                    UpdateTeamValues(teamData);


                    callback(null);
                }
                else
                {
                    Debug.LogError("[Playground] AddPlayerToReserve request failed: " + results.GetResponse());
                    string text = results.GetResponse();
                    if (text.Contains("playerDbID:"))
                    {
                        string replace = text.Remove(0, "playerDbID:".Length);
                        text = string.Format("{0} is already in your match squad!", replace);
                    }
                    callback(text);
                }
            }
            else
            {

                Debug.LogError("[Playground] AddPlayerToReserve request failed: " + err);
                callback(err.ToString());
            }
        });
    }

    public void RemoveReservePlayer(PlayerInstance pi)
    {
        // Local only; no request is sent. Removing an absent ID does nothing.
        m_players.Remove(pi.ID);
    }

    /// <summary>
    /// The server consumes one copy, so the returned team lacks exactly one local instance. That
    /// instance is removed before UpdateTeamValues and handed to the callback.
    /// </summary>
    public void UpgradePlayer(PlayerInstance pi, Action<string, PlayerInstance> callback)
    {
        MessagePackObjectDictionary dic = new MessagePackObjectDictionary();
        dic.Add("playerID", pi.ID);
        Playground.App.Manager.LocalPlayer.ScriptRequest<MessagePackObjectDictionary, MessagePackObjectDictionary>("upgradePlayerLevel", dic, delegate(string type, MessagePackObjectDictionary results, Playground.Error err)
        {
            if (err == Playground.Error.OK)
            {
                if (results.GetSuccess())
                {
                    MessagePackObjectDictionary data = results.GetData().AsDictionary();
                    TeamData teamData = new TeamData(data);
                    // First throws InvalidOperationException if every local instance is still in
                    // the returned list.
                    PlayerInstance upgradedPlayerInstance = m_players.Values.Where(x => !teamData.playerList.ContainsKey(x.ID)).First();
                    m_players.Remove(upgradedPlayerInstance.ID);
                    UpdateTeamValues(teamData);

                    Debug.Log("remove " + upgradedPlayerInstance.ID);

                    int toLevel = pi.Level + 1;

                    // The cost is looked up for the level being upgraded from and logged as a coin
                    // sink for the analytics service.
                    PlayerUpgradeDBData.LevelDBData upgrade = GameData.Instance.GetUpgradePlayerData(pi.Category, pi.Level);
                    string item = string.Format("{0}level{1}", pi.Category.ToString(), toLevel);
                    GameAnalyticsSDK.Events.GA_Resource.NewEvent(GameAnalyticsSDK.GAResourceFlowType.Sink, "coins", upgrade.upgradeCost, "playerUpgrade", item);

                    string txtUpgradeComplete = SmartLocalization.LanguageManager.Instance.GetTextValue("ID_COMPLETE");
                    string txtPushPlayerUpgrade = SmartLocalization.LanguageManager.Instance.GetTextValue("ID_PUSH_PLAYERUPGRADE");
                    string strPush = pi.FullName + " " + txtPushPlayerUpgrade + " " + toLevel + " " + txtUpgradeComplete;
                    string startTime = System.DateTime.Now.ToUniversalTime().AddSeconds(pi.UpgradeTimeLeft).ToString("U");
                    // Schedules a local push for when the upgrade ends. The returned ID is stored
                    // on pi so HurryUpgrade can cancel it.
                    pi.NotificationId = PushNotificationController.SendPushNotificationSelf(strPush, "en", pi.UpgradeTimeLeft);

                    callback(null, upgradedPlayerInstance);

                }
                else
                {
                    Debug.LogError("[Playground] UpgradePlayer request failed: " + results.GetResponse());
                    callback(results.GetResponse(), null);
                }
            }
            else
            {

                Debug.LogError("[Playground] UpgradePlayer request failed: " + err);
                callback(err.ToString(), null);
            }
        });
    }

    /// <summary>
    /// Pays to finish an upgrade early. It logs a "fp" sink using the same level cost, cancels the
    /// pending push, applies the returned team, then calls back before raising OnPlayerUpgraded.
    /// </summary>
    public void HurryUpgrade(PlayerInstance pi, Action<string> callback)
    {
        MessagePackObjectDictionary dic = new MessagePackObjectDictionary();
        dic.Add("playerID", pi.ID);
        Playground.App.Manager.LocalPlayer.ScriptRequest<MessagePackObjectDictionary, MessagePackObjectDictionary>("hurryPlayerUpgrade", dic, delegate(string type, MessagePackObjectDictionary results, Playground.Error err)
        {
            if (err == Playground.Error.OK)
            {
                if (results.GetSuccess())
                {
                    MessagePackObjectDictionary data = results.GetData().AsDictionary();
                    int hurryPrice = data.ContainsKey("price") ? data["price"].AsInt32() : -1;

                    PlayerUpgradeDBData.LevelDBData upgrade = GameData.Instance.GetUpgradePlayerData(pi.Category, pi.Level);

                    string item = string.Format("{0}Level{1}", pi.Category.ToString(), pi.Level + 1);
                    GameAnalyticsSDK.Events.GA_Resource.NewEvent(GameAnalyticsSDK.GAResourceFlowType.Sink, "fp", upgrade.upgradeCost, "hurryUpgrade", item);

                    // Only positive notification IDs are cancelled; -1 marks a notification that
                    // has already been cleared.
                    if (pi.NotificationId > 0)
                    {
                        PushNotificationController.CancelNotification(pi.NotificationId);
                        pi.NotificationId = -1;
                    }

                    // This response nests the team under "team".
                    TeamData teamData = new TeamData(data["team"].AsDictionary());
                    UpdateTeamValues(teamData);
                    callback(null);

                    if (OnPlayerUpgraded != null)
                    {
                        OnPlayerUpgraded(pi);
                    }
                }
                else
                {
                    Debug.LogError("[Playground] FinishUpgrade request failed: " + results.GetResponse());
                    callback(results.GetResponse());
                }
            }
            else
            {

                Debug.LogError("[Playground] FinishUpgrade request failed: " + err);
                callback(err.ToString());
            }
        });
    }

    /// <summary>
    /// Finalizes a finished upgrade. The response data is the team itself; no notification is
    /// cancelled here.
    /// </summary>
    public void FinishUpgrade(PlayerInstance pi, Action<string> callback)
    {
        MessagePackObjectDictionary dic = new MessagePackObjectDictionary();
        dic.Add("playerID", pi.ID);
        Playground.App.Manager.LocalPlayer.ScriptRequest<MessagePackObjectDictionary, MessagePackObjectDictionary>("finalizeUpgradePlayer", dic, delegate(string type, MessagePackObjectDictionary results, Playground.Error err)
        {
            if (err == Playground.Error.OK)
            {
                if (results.GetSuccess())
                {
                    MessagePackObjectDictionary data = results.GetData().AsDictionary();
                    TeamData teamData = new TeamData(data);
                    UpdateTeamValues(teamData);
                    callback(null);

                    if (OnPlayerUpgraded != null)
                    {
                        OnPlayerUpgraded(pi);
                    }
                }
                else
                {
                    Debug.LogError("[Playground] FinishUpgrade request failed: " + results.GetResponse());
                    callback(results.GetResponse());
                }
            }
            else
            {

                Debug.LogError("[Playground] FinishUpgrade request failed: " + err);
                callback(err.ToString());
            }
        });
    }

    /// <summary>
    /// Returns main players whose current pitch position Formation accepts for the given positions,
    /// in dictionary order, or an empty list if none qualify.
    /// </summary>
    public List<PlayerInstance> GetBestPositions(List<int> positions)
    {
        List<PlayerInstance> validPlayers = new List<PlayerInstance>();

        foreach (var item in m_players.Values)
        {
            if (item.IsMain)
            {
                if (Formation.IsGoodPositionForPlayer(item.PitchPosition, positions, false))
                {
                    validPlayers.Add(item);
                }
            }
        }

        return validPlayers;
    }
}
