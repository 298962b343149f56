/*
 * Shows one BagReward as an icon and a "+N" label, and keeps the reward so that callers can read
 * it back through Reward.
 */
using UnityEngine;
using UnityEngine.UI;

public class BagRewardElement : MonoBehaviour 
{
    [SerializeField]
    private Image m_icon;

    [SerializeField]
    private Text m_quantity;

    private BagReward m_reward;

    public BagReward Reward
    {
        get
        {
        	return m_reward;
        }
    }

    public void Init(BagReward reward)
    {
        m_reward = reward;

        m_icon.sprite = reward.m_icon;
        m_quantity.text = "+" + reward.m_quantity.ToString ();
    }
}
