/*
 * Affects every team player but the goalkeeper, who is removed from a copy of the list.
 */
using UnityEngine;
using System.Collections.Generic;

public class TCTotalFootball : TacticalCardLogic
{
	protected override List<PlayerEntity> GetAffectedPlayers()
	{
		List<PlayerEntity> players = new List<PlayerEntity>(Team.Players);
		players.Remove (Team.GKP);
		return players;
	}
}
