/*
 * Shows the half-time popup through BasePopup with no extra arguments and writes each team's score
 * as a tens digit and a ones digit.
 */
using UnityEngine;
using UnityEngine.UI;

public class HalftimePopup : BasePopup
{
    [SerializeField]
    private Text m_homeDigit;
    [SerializeField]
    private Text m_homeDigit2;
    [SerializeField]
    private Text m_awayDigit;
    [SerializeField]
    private Text m_awayDigit2;

    public void Show(int homeScore, int awayScore)
    {
        base.Show(null, null, null, null, true);

        // A score of 12 gives 1 and 2; a score of 100 or more puts more than one character in the
        // tens field.
        int digit = homeScore / 10;
        int digit2 = homeScore % 10;
        m_homeDigit.text = digit.ToString();
        m_homeDigit2.text = digit2.ToString();

        digit = awayScore / 10;
        digit2 = awayScore % 10;
        m_awayDigit.text = digit.ToString();
        m_awayDigit2.text = digit2.ToString();
    }
}
