/*
 * Chooses a ball carrier's next action and pass target by weighted random draws from inspector-set
 * tables. PickAction settles a first touch with one pass-or-dribble roll; otherwise it draws from
 * the weights of the cell group holding the position, or from the default weights.
 * PickPlayerToPass draws a player id from cumulative pass weights and then rolls that player's
 * success chance.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class PlayerDecisionData : ScriptableObject 
{
    [Serializable] 
    public class PlayerDecisionOdd
    {
        public List<Vector2> m_cells;
        public List<ActionOdd> m_actionOdds;
    }

    [SerializeField]
    private List<PlayerDecisionOdd> m_decisionOdds;

    [SerializeField]
    private PlayerDecisionOdd m_defaultDecisionOdds;

    [Serializable]
    public struct ActionOdd
    {
        public PlayerAction m_action;
        public float m_odd;
    }

    [Serializable]
    public struct PlayerPassOdds
    {
        public int m_playerId;
        public float m_odd;
        public float m_success;
    }

    [SerializeField]
    private List<PlayerPassOdds> m_passOdds;

    public PlayerAction PickAction(Vector2 cellPosition, bool firstTouch, float firstTouchOdd, PlayerAction excludeAction)
    {
        if(firstTouch)
        {
            if(UnityEngine.Random.Range(0f, 1f) <= firstTouchOdd)
            {
                return PlayerAction.Pass;
            }
            else
            {
                return PlayerAction.Dribble;
            }
        }
        // Vector2 equality means the position must match a listed cell exactly.
        PlayerDecisionOdd decisionOdd = m_decisionOdds.Find(x=>x.m_cells.Contains(cellPosition));
        if(decisionOdd == null)
        {
            decisionOdd = m_defaultDecisionOdds;
        }

        float totalOdd = 0;
        for(int i=0; i < decisionOdd.m_actionOdds.Count; i ++)
        {
            if(decisionOdd.m_actionOdds[i].m_action != excludeAction)
            {
                totalOdd += decisionOdd.m_actionOdds[i].m_odd;
            }
        }

        // Weights are relative. With Pass 2, Dribble 1, Shoot 1 and Shoot excluded, the total is
        // 3, and r = 2.5 passes Pass at 2 and lands on Dribble at 3.
        double r = UnityEngine.Random.Range(0f, totalOdd);
        double t = 0;
        for(int i=0; i < decisionOdd.m_actionOdds.Count; i ++)
        {
            if(decisionOdd.m_actionOdds[i].m_action == excludeAction)
                continue;
            t += decisionOdd.m_actionOdds[i].m_odd;
            if(r < t)
            {
                return decisionOdd.m_actionOdds[i].m_action;
            }
        }

        // Reached when r equals the total or every weight is excluded or zero.
        return PlayerAction.Pass;
    }

    public int PickPlayerToPass(out bool success)
    {
        success = false;
        // With odds 0.5, 0.3 and 0.2, r = 0.6 passes 0.5 and stops at 0.8, picking the second
        // entry; weights summing below r give -1 with success false.
        double r = UnityEngine.Random.Range(0f, 1);
        double t = 0;
        for(int i=0; i < m_passOdds.Count; i ++)
        {
            t += m_passOdds[i].m_odd;
            if(r <= t)
            {
                success = UnityEngine.Random.Range(0f,1f) <= m_passOdds[i].m_success;
                return m_passOdds[i].m_playerId;
            }
        }
        return -1;
    }
}
