/*
 * Serializable record of one goal: the scoring player's ID, the match minute and the team.
 */
using UnityEngine;

[System.Serializable]
public class GoalEvent {

    public long playerID;
    public int minute;
    public int team;
}
