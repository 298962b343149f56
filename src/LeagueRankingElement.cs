/*
 * Shows a threshold score as three separate digit texts and can recolour its label to mark the
 * rung the user reached.
 */
using UnityEngine;
using UnityEngine.UI;

public class LeagueRankingElement : MonoBehaviour
{
	[SerializeField] private Text m_digit1;
	[SerializeField] private Text m_digit2;
	[SerializeField] private Text m_digit3;
	[SerializeField] private Color m_digitColor;
	[SerializeField] private Text m_text;
	[SerializeField] private Color m_posReachedColor;

	//-----------------------------------------------------------
	public void Highlight()
	{
		m_text.color = m_posReachedColor;
	}

	//-----------------------------------------------------------
	public void Init(int score)
	{
		// Negative scores show as 000. Example: 245 gives hundreds 2; the remainder 45 divided by
		// 10 gives tens 4; and 245 % 10 gives units 5.
		if(score < 0) score = 0;
		var digit3 = score / 100;
		var digit2 = score - digit3 * 100;

		if(digit2 > 100) digit2 -= 100;

		digit2 = digit2 / 10;
		var digit1 = score % 10;
		m_digit3.text = digit3.ToString();
		m_digit2.text = digit2.ToString();
		m_digit1.text = digit1.ToString();

		// Leading zeros are greyed: below 100 the hundreds digit, and below 10 the tens digit as
		// well.
		if(score < 100) m_digit3.color = Color.grey;
		if(score < 10) m_digit2.color = Color.grey;
	}
}
