/*
 * Holds a match session built from a HybridDictionary: the half flags, event and opponent names,
 * the goal list, the opponent's used-card history and TeamData for both sides.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Collections.Specialized;
using Newtonsoft.Json;

[System.Serializable]
public class SessionDBData 
{
	public bool firstHalf;
	public bool secondHalf;
	public string eventId;
	public string opponentName;		
	public bool started;

	public string goalsJson;
	public TeamData opponentTeamData;
	public TeamData teamData;

	public List<GoalEvent> goals;
	public List<object> opponentUsedCardsHistory;

	// empty 
	public SessionDBData()
	{
		
	}

	public SessionDBData(HybridDictionary dic)
	{
		firstHalf		= System.Convert.ToBoolean	(dic["firstHalf"]);
		secondHalf		= System.Convert.ToBoolean	(dic["secondHalf"]);
		eventId			= System.Convert.ToString	(dic["eventId"]);
		opponentName	= System.Convert.ToString	(dic["opponentName"]);
		started			= System.Convert.ToBoolean	(dic["started"]);

		object goalsData = dic["goals"];
		// goals stays null when the key is absent. Each entry must be a HybridDictionary with
		// minute, playerID and team.
		if(goalsData != null)
		{
			goals = new List<GoalEvent>();

			var goalsList = goalsData as List<object>;
			foreach(var g in goalsList)
			{
				var hd = g as HybridDictionary;

				GoalEvent child = new GoalEvent();
				// Missing keys in a goal entry convert from null to 0.
				child.minute 	= System.Convert.ToInt32(hd["minute"]);
				child.playerID 	= System.Convert.ToInt64(hd["playerID"]);
				child.team 		= System.Convert.ToInt32(hd["team"]);

				goals.Add(child);
			}
		}


		// The as cast yields null instead of throwing when the value is not a List<object>.
		opponentUsedCardsHistory = dic["opponentUsedCardsHistory"] as List<object>;
		// The opponent and team sub-dictionaries are handed to TeamData's HybridDictionary
		// constructor, and as yields null for any other type.
		opponentTeamData			= new TeamData(dic["opponent"]	as HybridDictionary);		
		teamData					= new TeamData(dic["team"]		as HybridDictionary);	
	}

}
