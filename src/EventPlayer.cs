/*
 * Reads name, score and rank from a HybridDictionary. A missing score or rank becomes 0 through
 * Convert.
 */
using UnityEngine;
using System.Collections.Specialized;

public class EventPlayer
{
	public string name;
	public int score;
	public int rank;

	public EventPlayer(HybridDictionary dic)
	{
		name 	= dic["name"].ToString();
		score 	= System.Convert.ToInt32(dic["score"]);
		rank 	= System.Convert.ToInt32(dic["rank"]);
	}
}
