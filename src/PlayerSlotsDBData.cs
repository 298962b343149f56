/*
 * Plain holder for a maximum value and a list of int prices.
 */
using UnityEngine;
using System.Collections.Generic;

public class PlayerSlotsDBData 
{
	public int max;
	public List<int> prices;
}
