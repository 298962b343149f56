/*
 * Fills a team stats widget: stars, rating, chemistry, attack, defence, average starter condition
 * and formation, with most elements updated only when assigned. When the time-left label is
 * assigned, a repeating timer shows the countdown to the next full hour and asks the user's team
 * to refresh conditions when it reaches zero.
 */
using System;
using System.Collections.Generic;
using DG.Tweening;
using Playground.App;
using UnityEngine;
using UnityEngine.UI;

public class TeamElementStats : MonoBehaviour
{
    [SerializeField]
    private Text m_teamScore;
    [SerializeField]
    private Text m_teamChemistry;   // Team links / squad chemistry
    [SerializeField]
    private Text m_teamCondition;
    [SerializeField]
    private Transform m_starsContainer;

    [SerializeField]
    private Slider m_attackSlider;      // Attack
    [SerializeField]
    private Slider m_defenceSlider;     // Defence
    [SerializeField]
    private Slider m_chemistrySlider;     // Chemistry
    [SerializeField]
    private Slider m_conditionSlider;   // Condition
    [SerializeField]
    private Text m_conditionTimeLeft;   // Condition time left

    [SerializeField]
    private Text m_attack;
    [SerializeField]
    private Text m_defense;

    [SerializeField]
    private Text m_formationText;

    void Awake()
    {
        if (m_conditionTimeLeft != null)
        {
            // Started only when the label exists, so UpdateTimeLeft always has a label to write
            // to; it first runs immediately, then every 0.2 seconds.
            InvokeRepeating("UpdateTimeLeft", 0.0f, 0.2f);
        }
    }

    public void SetTeamValues(string formation, float rating, float chemistry, int att, int def, Dictionary<long, PlayerInstance> players = null)
    {
        // One star per 20 rating points plus one, truncated: a rating of 45 gives 45/20 + 1 =
        // 3.25, so 3 stars, and children beyond that count are hidden.
        int starsToEnable = (int)((rating / 20.0f) + 1.0f);

        for (int i = 0; i < m_starsContainer.childCount; ++i)
        {
            if (i < starsToEnable)
            {
                m_starsContainer.GetChild(i).gameObject.SetActive(true);
            }
            else
            {
                m_starsContainer.GetChild(i).gameObject.SetActive(false);
            }
        }

        if (m_teamScore != null)
        {
            m_teamScore.text = rating.ToString("00.0");
        }

        if (m_teamChemistry != null)
        {
            // The text is capped at 100 while the slider gets the raw ratio, so a chemistry of 112
            // shows "100.0".
            m_teamChemistry.text = Mathf.Min(chemistry, 100.0f).ToString("00.0");
        }
        m_chemistrySlider.value = chemistry / 100.0f;

        // Attack and defence are scaled against 110, so 88 sets the slider to 0.8.
        if (m_attackSlider != null)
            m_attackSlider.value = att / 110.0f;
        if (m_defenceSlider != null)
            m_defenceSlider.value = def / 110.0f;

        if (players == null)
            players = User.Instance.Team.Players;

        if (m_teamCondition != null)
        {
            float condition = 0.0f;
            foreach (var player in players.Values)
            {
                if (player.IsMain)
                {
                    condition += player.Condition;
                }
            }
            // The sum over main players is divided by a fixed 11, giving the average for a full
            // starting eleven.
            condition /= 11.0f;
            if (m_conditionSlider != null)
                m_conditionSlider.value = condition;

            // Below 1.0 a decimal is shown, e.g. 0.873 gives "87.3"; at 1.0 or more a whole number
            // is shown, "100".
            if (condition < 1.0f)
            {
                m_teamCondition.text = (condition * 100.0f).ToString("00.0");             
            }
            else
            {
                m_teamCondition.text = (condition * 100.0f).ToString("0");
            }
        }

        if (m_attack != null)
            m_attack.text = att.ToString("00.0");

        if (m_defense != null)
            m_defense.text = def.ToString("00.0");

        if (m_formationText != null)
            m_formationText.text = formation;
    }

    void UpdateTimeLeft()
    {
        // ServerNowUtc is read as milliseconds and only the minute and second parts are used, so
        // 12:34:50 shows "25m 09s".
        TimeSpan timeLeft = TimeSpan.FromMilliseconds(Manager.ServerNowUtc);

        m_conditionTimeLeft.text = String.Format("{0}m {1}s", (59 - timeLeft.Minutes).ToString("00"), (59 - timeLeft.Seconds).ToString("00"));

        // Conditions are refreshed at the full hour, when the countdown has run out.
        if (timeLeft.Minutes == 0 && timeLeft.Seconds == 0)
            User.Instance.Team.RefreshPlayerConditions();
    }
}
