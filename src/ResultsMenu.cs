/*
 * Holds a plain reward record and a results-list row that shows a goal scorer and the goal minute.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class Reward {
    public int fp;
    public int coins;
    public int xp;
}


public class ResultsGoalElement : MonoBehaviour
{
    [SerializeField] private Text m_scorer;
    [SerializeField] private Text m_time;

    public void Setup(string name, int minute)
    {
        m_scorer.text = name;
        // The minute gets an apostrophe, so 67 shows as 67'.
        m_time.text = string.Format("{0}'", minute);
    }
}
