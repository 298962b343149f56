/*
 * A compact coach card that shows a coach's name, level and skill progress. Init stores the coach
 * and fills the card, and RefreshValues can be called again to redraw it.
 */
using UnityEngine;
using UnityEngine.UI;

public class CoachElementProfile : MonoBehaviour
{
    [SerializeField] private Text m_name = null;
    [SerializeField] private Text m_levelDigit1 = null;
    [SerializeField] private Text m_levelDigit2 = null;
    [SerializeField] private Slider m_overallProgress = null;
    [SerializeField] private Image m_progressImg = null;
    [SerializeField] private Color[] m_colors = null;

    private Coach m_coach;

    public Coach Coach
    {
        get { return m_coach; }
    }

    public void Init(Coach coach)
    {
        m_coach = coach;
        m_name.text = coach.Name;

        RefreshValues();
    }

    public void RefreshValues()
    {
        // Same banding as the coach list: nothing learned is gray, below 0.33 uses m_colors[0],
        // below 0.66 uses m_colors[1], and anything higher uses m_colors[2].
        m_overallProgress.value = (float)m_coach.SkillsLearned.Count / m_coach.TotalSkillsCount;
        if (m_overallProgress.value <= Mathf.Epsilon)
        {
            m_progressImg.color = Color.gray;
        }
        else if (m_overallProgress.value < 0.33f)
        {
            m_progressImg.color = m_colors[0];
        }
        else if (m_overallProgress.value < 0.66f)
        {
            m_progressImg.color = m_colors[1];
        }
        else
        {
            m_progressImg.color = m_colors[2];
        }

        // The level is split across two labels as tens and units, so level 27 shows 2 and 7.
        int levelDigit1 = m_coach.Level / 10;
        int levelDigit2 = m_coach.Level % 10;

        m_levelDigit1.text = levelDigit1.ToString();
        m_levelDigit2.text = levelDigit2.ToString();
    }
}
