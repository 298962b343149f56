/*
 * Serializable reward entry holding an id, count and unlocked flag.
 */
using System;

[Serializable]
public class ShopReward
{
    public string id;
    public int count;
    public bool unlocked;
}
