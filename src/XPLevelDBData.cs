/*
 * Plain record of an XP level, its required value and a PlayerStatus.
 */
using UnityEngine;

public class XPLevelDBData
{
    public int level;
    public int required;
    public PlayerStatus status;
}
