/*
 * Fills the league rewards popup with the XP, coin and FP rewards of each promotion tier and of
 * the play-offs.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Linq;

public class LeagueRewardsPopup : BasePopup 
{
	[SerializeField] private GameObject[] m_elements;
	[SerializeField] private GameObject m_playOffsElement;

	//-----------------------------------------------------------
	public void Show()
	{
		base.Show(null, null, null, null, true);
		// Tiers are sorted by descending minPoints, matching the order of LeaguePanel's ladder.
		// m_elements needs at least one entry per promotion.
		var promotions = (from entry in User.Instance.League.Promotions orderby - entry.Value.minPoints select entry.Value).ToList();
		for(int i=0;i<promotions.Count;++i)
		{
			// In each row, the first child holds the XP value in its second Text, the second child
			// holds the coins and the third child holds the FP.
			m_elements[i].transform.GetChild(0).GetComponentsInChildren<Text>()[1].text = promotions[i].xpReward.ToString();
			m_elements[i].transform.GetChild(1).GetComponentInChildren<Text>().text = promotions[i].coinsReward.ToString();
			m_elements[i].transform.GetChild(2).GetComponentInChildren<Text>().text = promotions[i].fpReward.ToString();	
		}

		var playOffReward = User.Instance.League.PlayOffsData;
		m_playOffsElement.transform.GetChild(0).GetComponentsInChildren<Text>()[1].text = playOffReward.xpReward.ToString();
		m_playOffsElement.transform.GetChild(1).GetComponentInChildren<Text>().text = playOffReward.coinsReward.ToString();
		m_playOffsElement.transform.GetChild(2).GetComponentInChildren<Text>().text = playOffReward.fpReward.ToString();	
	}
}
