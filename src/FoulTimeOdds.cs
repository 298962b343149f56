/*
 * Serializable data record with a minTime–maxTime window and three float odds values.
 */
using System;
using UnityEngine;

[Serializable]
public class FoulTimeOdds 
{
    public float m_minTime;
    public float m_maxTime;
    public float m_odd;
    public float m_opponnentFoulOdd;
	public float m_penaltyOdd;
}
