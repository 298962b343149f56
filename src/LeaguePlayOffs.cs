/*
 * Holds the player's play-off record, built from either a MessagePack dictionary or a
 * HybridDictionary using the same keys. Games played and points are worked out from the win, draw
 * and loss counts.
 */
using System;
using System.Collections.Specialized;
using Playground;
using UnityEngine;

using MsgPack;

public class LeaguePlayOffs {

    public int Won { get; private set; }
    public int Lost { get; private set; }
    public int Draw { get; private set; }
    public string History { get; private set; }
    public int GoalsScored { get; private set; }
    public int GoalsConceded { get; private set; }

    public int GamesPlayed { get { return Won + Draw + Lost; } }
    /// <summary>
    /// Same scoring as the league table: 2 wins and 1 draw give 7 points.
    /// </summary>
    public int Points { get { return (Won*3) + Draw; } }

    public LeaguePlayOffs(MessagePackObjectDictionary dic)
    {
        Won = dic["won"].AsInt32();
        Draw = dic["draw"].AsInt32();
        Lost = dic["lost"].AsInt32();
        GoalsScored = dic["goalsScored"].AsInt32();
        GoalsConceded = dic["goalsConceded"].AsInt32();
    }

    public LeaguePlayOffs(HybridDictionary dic)
    {
        Won = Convert.ToInt32(dic["won"]);
        Draw = Convert.ToInt32(dic["draw"]);
        Lost = Convert.ToInt32(dic["lost"]);
        GoalsScored = Convert.ToInt32(dic["goalsScored"]);
        GoalsConceded = Convert.ToInt32(dic["goalsConceded"]);
    }
}
