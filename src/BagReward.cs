/*
 * Plain data for one bag reward; m_color stays white unless a caller sets it.
 */
using UnityEngine;

public class BagReward
{
    public ItemType m_type;
    public Sprite m_icon;
    public int m_quantity;
    public string m_id;
    public bool m_unlocked;
    public Color m_color = Color.white;
}
