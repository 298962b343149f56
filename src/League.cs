/*
 * Holds the player's current league standing, loaded either from the local player's "league"
 * property or from a MessagePack dictionary in a server response. Both Init overloads read the
 * same keys and look up static and database league data by the league name. Each builds
 * LeaguePlayOffs only when a "playOffs" entry exists, and otherwise clears it. Points and games
 * played are worked out from the win, draw and loss counts.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using Playground;
using UnityEngine;
using App = Playground.App;
using MsgPack;

public class League
{
    private LeagueData m_leagueData;
    private LeagueDBData m_dbData;

    public string ID { get; private set; }
    public int Won { get; private set; }
    public int Lost { get; private set; }
    public int Draw { get; private set; }
    public string History { get; private set; }
    public int GoalsScored { get; private set; }
    public int GoalsConceded { get; private set; }
    public LeaguePlayOffs PlayOffs { get; private set; }

    public Sprite Icon { get { return m_leagueData.Icon; } }

    public int PlayedGames { get { return (Won + Lost + Draw); } }
    public int LeagueGames { get { return m_dbData.numGames; } }
    /// <summary>
    /// Three points per win and one per draw; for example, 4 wins, 2 draws and 3 losses give 14.
    /// </summary>
    public int Points { get { return (Won*3) + Draw; } }
    public int Relegation { get { return m_dbData.relegation; } }
    public string Name { get { return m_leagueData.Name; } }

    public Dictionary<string, LeagueDBData.Promotion> Promotions { get { return m_dbData.promotions; } }
    public LeagueDBData.Promotion PlayOffsData { get { return m_dbData.playOffs; } }

    public void Init()
    {
        // The "league" property must exist; the reads below index it without a null check.
        HybridDictionary leagueDictionary = App.Manager.LocalPlayer.Property<HybridDictionary>("league", null);

        ID = Convert.ToString(leagueDictionary["name"]);
        History = Convert.ToString(leagueDictionary["history"]);

        Won = Convert.ToInt32(leagueDictionary["won"]);
        Draw = Convert.ToInt32(leagueDictionary["draw"]);
        Lost = Convert.ToInt32(leagueDictionary["lost"]);
        GoalsScored = Convert.ToInt32(leagueDictionary["goalsScored"]);
        GoalsConceded = Convert.ToInt32(leagueDictionary["goalsConceded"]);

        // The "name" entry serves as the league ID for both lookups.
        m_leagueData = GameData.Instance.GetLeagueData(ID);
        m_dbData = GameData.Instance.GetLeagueDBData(ID);

        if (leagueDictionary.Contains("playOffs"))
        {
            // The value is cast to HybridDictionary, so the stored play-off entry must have that
            // type.
            PlayOffs = new LeaguePlayOffs((HybridDictionary)leagueDictionary["playOffs"]);
        }
        else
        {
            PlayOffs = null;
        }
    }

    public void Init(MessagePackObjectDictionary dic)
    {
        ID = dic["name"].ToString();
        History = dic["history"].ToString();

        Won = dic["won"].AsInt32();
        Draw = dic["draw"].AsInt32();
        Lost = dic["lost"].AsInt32();
        GoalsScored = dic["goalsScored"].AsInt32();
        GoalsConceded = dic["goalsConceded"].AsInt32();

        m_leagueData = GameData.Instance.GetLeagueData(ID);
        m_dbData = GameData.Instance.GetLeagueDBData(ID);

        if (dic.ContainsKey("playOffs"))
        {
            MessagePackObjectDictionary promotionLeague = dic["playOffs"].AsDictionary();
            PlayOffs = new LeaguePlayOffs(promotionLeague);
        }
        else
        {
            PlayOffs = null;
        }
    }
}
