/*
 * Holds a team's rating, links bonus, formation, condition_lu and players, built from either a
 * HybridDictionary or a MessagePack dictionary. Both constructors walk the playerList
 * sub-dictionary and build a PlayerTeamData for each entry. Each player is keyed by its own
 * playerID, not by the outer key.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using Newtonsoft.Json;
using MsgPack;

[System.Serializable]
public class TeamData
{
	public float				rating;
	public float				linksBonus;
	public string 				formation;
	public long 				condition_lu;
	public Dictionary<long,PlayerTeamData> playerList = new Dictionary<long,PlayerTeamData>(); // id db unico

	// empty
	public TeamData(){}

	public  TeamData(HybridDictionary dic)
	{
		rating 			= Convert.ToSingle(dic["rating"]);
		linksBonus 		= Convert.ToSingle(dic["linksBonus"]);
		formation 		= dic["formation"].ToString();
		condition_lu 	= Convert.ToInt64(dic["condition_lu"]);

		var hdPlayerList	= (HybridDictionary) dic["playerList"];
        foreach (var skey in hdPlayerList.Keys)
        {
            var key = (string)skey;
            var hd			= (HybridDictionary) hdPlayerList[key];

            var p = new PlayerTeamData(hd);
            // Dictionary.Add throws if two entries share a playerID.
            playerList.Add(p.playerID, p);
        }
	}

	public TeamData(MessagePackObjectDictionary dic)
	{
		rating 			= dic["rating"].AsSingle();
		linksBonus 		= dic["linksBonus"].AsSingle();
		formation 		= dic["formation"].ToString();
		condition_lu 	= dic["condition_lu"].AsInt64();

		var messageList	= dic["playerList"].AsDictionary();
		foreach(MessagePackObject key in messageList.Keys)
		{	

			// The value is fetched again using the string form of the key, rather than taken from
			// the enumerated entry.
			var p = new PlayerTeamData(messageList[key.ToString()].AsDictionary());
			playerList.Add(p.playerID, p);
		}

	}

}
