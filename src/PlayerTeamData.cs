/*
 * Holds one squad player's stats and builds them from either of two decoded payloads: a
 * MessagePack dictionary or a HybridDictionary. Both constructors read the same keys, but the
 * MessagePack path treats nextTeamRating, level, upgrade_bt, gamesLeft, gamesPlayed and
 * goalsScored as optional. In that case it falls back to 0, 1 or the field default. The
 * HybridDictionary path reads most keys directly. TeamData keys its player map by the playerID of
 * these objects.
 */
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using MsgPack;
using System;

[System.Serializable]
public class PlayerTeamData
{

	public long 	playerID; 		//	db unique id
	public long 	playerDbID; 	//	player match id
	public float	teamRating;
	public float 	nextTeamRating;
	public int 		coinsSellValue; //	coins value if sold
	public int 		positionBoost;
	public int 		pitchPosition; 	//	position from 1 to 11 in pitch
	public float 	condition;
	public List<int>links;		// 	array of card_links when used
	public int 		gamesLeft;		//	Match Condition. 
	public int 		gamesPlayed;
	public int 		goalsScored;
	public long 	upgrade_bt;
	public int 		level; 			//	Player Level.

	public PlayerTeamData(){}

	/// <summary>
	/// Keys from playerID through links are read without guards. The rest are checked with
	/// ContainsKey, and four of them also with IsNil.
	/// </summary>
	public PlayerTeamData(MessagePackObjectDictionary dic)
	{
		playerID 		= dic["playerID"].AsInt64();
		playerDbID 		= dic["playerDbID"].AsInt64();
		teamRating 		= dic["teamRating"].AsSingle();

		if(dic.ContainsKey("nextTeamRating"))
			nextTeamRating 	= dic["nextTeamRating"].AsSingle();
		else
			nextTeamRating 	= 0;
		
		coinsSellValue  = dic["coinsSellValue"].AsInt32();
		positionBoost 	= dic["positionBoost"].AsInt32();
		pitchPosition 	= dic["pitchPosition"].AsInt32();
		condition 		= dic["condition"].AsSingle();
		
		// links must be a MessagePack array, and each element is converted to int, so [3,7]
		// becomes a List<int> of 3 and 7.
		links 			= dic["links"].AsList().Select(x => x.AsInt32()).ToList();
		
		// A missing level defaults to 1, not 0.
		if(dic.ContainsKey("level"))
			level = dic["level"].AsInt32();
		else
			level = 1;

		// An absent or nil value leaves upgrade_bt, and likewise gamesLeft, gamesPlayed and
		// goalsScored, at 0.
		if(dic.ContainsKey("upgrade_bt"))
		{
			if(!dic["upgrade_bt"].IsNil)
				upgrade_bt = dic["upgrade_bt"].AsInt64();
		}
		
		if(dic.ContainsKey("gamesLeft"))
		{
			if(!dic["gamesLeft"].IsNil)
				gamesLeft = dic["gamesLeft"].AsInt32();
		}
		
		if(dic.ContainsKey("gamesPlayed"))
		{
			if(!dic["gamesPlayed"].IsNil)
				gamesPlayed = dic["gamesPlayed"].AsInt32();
		}
		if(dic.ContainsKey("goalsScored"))
		{
			if(!dic["goalsScored"].IsNil)
				goalsScored = dic["goalsScored"].AsInt32();
		}

	}
	
	/// <summary>
	/// Values arrive as boxed objects, so Convert absorbs differences in numeric type. links must
	/// be a List&lt;object&gt; for the cast to succeed.
	/// </summary>
	public PlayerTeamData(HybridDictionary dic)
	{
		playerID 		= Convert.ToInt64(dic["playerID"]);
		playerDbID 		= Convert.ToInt64(dic["playerDbID"]);
		teamRating 		= Convert.ToSingle(dic["teamRating"]);
		
		if(dic.Contains("level"))
			nextTeamRating 	= Convert.ToSingle(dic["nextTeamRating"]);// EVOLUTION
		else
			nextTeamRating 	= 0;			

		coinsSellValue  = Convert.ToInt32(dic["coinsSellValue"]);
		positionBoost 	= Convert.ToInt32(dic["positionBoost"]);
		pitchPosition 	= Convert.ToInt32(dic["pitchPosition"]);
		condition 		= Convert.ToSingle(dic["condition"]);
		
		links 			= ((List<object>)dic["links"]).Select(x => Convert.ToInt32(x)).ToList();
		
		// HybridDictionary returns null for a missing key, and Convert.ToInt32(null) gives 0, so
		// these three come out as 0 when absent.
		gamesLeft 		= Convert.ToInt32(dic["gamesLeft"]);
		gamesPlayed 	= Convert.ToInt32(dic["gamesPlayed"]);
		goalsScored 	= Convert.ToInt32(dic["goalsScored"]);
		
		// A missing level defaults to 1 here as well.
		if(dic.Contains("level"))
			level = Convert.ToInt32(dic["level"]);
		else
			level = 1;

		// A missing upgrade_bt converts from null to 0.
		upgrade_bt = Convert.ToInt64(dic["upgrade_bt"]);
	}


}
