/*
 * Models per-player timed events and a chance buffer. The buffer spreads a guaranteed number of
 * successes across a fixed-size window of random trials. Each `Evaluate` call records its outcome.
 * When too few window slots remain to reach the target count, further calls are forced to succeed.
 * A full window is cleared on the next call.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TeamSimulator;
using UnityEngine;

public class PlayerEvent
{
    public float Time { get; set; }
    public string ID { get; set; }
    public GoalScoreEvent GoalScoreEvent { get; set; }
}

/// <summary>
/// `m_frequency` is the number of successes guaranteed in every window of `m_freqPool` evaluations.
/// </summary>
public class PlayerEventChanceBuffer
{
    private int m_frequency;
    private int m_freqPool;
    List<bool> m_outcomes = new List<bool>();

    public PlayerEventChanceBuffer(int frequency, int freqPool)
    {
        m_outcomes.Capacity = freqPool;
        m_frequency = frequency;
        m_freqPool = freqPool;
    }

    //evaluate chance and restart the buffer
    public bool Evaluate(float chance)
    {
        // The window is cleared when full, so each run of `m_freqPool` calls is evaluated
        // independently.
        int poolSize = m_outcomes.Count;

        if (poolSize == m_freqPool)
        {
            m_outcomes.Clear();
            poolSize = 0;
        }
        
        List<bool> trueOutcomes = m_outcomes.Where(o => (o == true)).ToList();
        if (trueOutcomes.Count < m_frequency)
        {
            int eventsLeftToAssign = m_frequency - trueOutcomes.Count;
            // With frequency 2 and pool 5, three failures leave two slots for two needed
            // successes, so both remaining calls return true.
            int buttonsLeftForThisGoal = m_freqPool - poolSize;
            
            //obbligo il giocatore a segnare il goal altrimenti non raggiunge
            if (buttonsLeftForThisGoal <= eventsLeftToAssign) 
            {
                m_outcomes.Add(true);
                return true;
            }
            else
            {
                if (UnityEngine.Random.Range(0.0f, 1.0f) < chance)
                {
                    m_outcomes.Add(true);
                    return true;
                }
                else
                {
                    m_outcomes.Add(false);
                    return false;
                }
            }
        }
        else
        {
            // Once the quota is met, outcomes are purely random with probability `chance`.
            if (UnityEngine.Random.Range(0.0f, 1.0f) < chance)
            {
                m_outcomes.Add(true);
                return true;
            }
            else
            {
                m_outcomes.Add(false);
                return false;
            }
        }
    }
}
