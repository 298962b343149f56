/*
 * Shows a league result panel. Show fills in the titles and the unlocked card icons, then scales
 * the panel in. Without a reward it picks a localized status line and stays open until Hide is
 * called. With a reward, PlayAnimation starts once the pop-in finishes and runs its steps one
 * after another: it counts up coins, FP and XP, fills the XP bar across a level boundary, fills
 * the coach point bar once per earned point, and then calls Hide itself.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using SmartLocalization;
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;

public class LeagueChangePanel : MonoBehaviour 
{
    [SerializeField] private Transform m_panel = null;

    [SerializeField] private Text m_title = null;
    [SerializeField] private Text m_leagueName = null;

    [SerializeField] private float m_popInTime = 0.25f;
    [SerializeField] private Ease m_popInScaleEase = Ease.InQuint;
    [SerializeField] private Ease m_popOutScaleEase = Ease.OutQuint;

    [SerializeField] private Text m_rewardCoins = null;

    [SerializeField] private Text m_rewardFP = null;
    [SerializeField] private Slider m_xpSlider = null;
    [SerializeField] private Slider m_xpGhostSlider = null;
    [SerializeField] private Text m_rewardXP = null;

    [SerializeField] private Slider m_cpSlider = null;
    [SerializeField] private Text m_rewardCP = null;

    [SerializeField] private Text m_description = null;

    [SerializeField] private float m_showRewardTextDelay = 1f;

    [SerializeField] private List<Image> m_unlockedCards = null;
    [SerializeField] private GameObject m_unlockedCardsContainer = null;

    public Action OnClose;

    /// <summary>
    /// Clears the reward texts and the XP bar each time the panel is enabled, so a reused panel
    /// does not show the previous result before the count-up starts.
    /// </summary>
    void OnEnable()
    {
        if (m_rewardCoins != null)
        {
            m_rewardCoins.text = string.Empty;
            m_rewardFP.text = string.Empty;
            m_rewardXP.text = string.Empty;
            m_xpSlider.value = 0f;
        }
    }

    public void Show(
        string leagueName,
        string shortName,
        bool playOffs,
        Reward reward, 
        bool leagueChange,
        int totalCoins,
        int totalFP,
        int initialXP, 
        int maxXP,
        int nextMaxXP,
        List<string> unlockedCards)
    {
        if (m_unlockedCardsContainer != null)
        {
            m_unlockedCardsContainer.SetActive(unlockedCards != null && unlockedCards.Count > 0);
        }

        // Each image slot shows the icon of the card ID at the same index, but only if the ID is
        // found in the user's inventory. Slots past the end of the list are hidden. When the list
        // is null or empty, the slots keep whatever state they had before.
        if (unlockedCards != null && unlockedCards.Count > 0)
        {
            for (int i = 0; i < m_unlockedCards.Count; i++)
            {
                if (i < unlockedCards.Count && User.Instance.Inventory.Cards.ContainsKey(unlockedCards[i]))
                {
                    m_unlockedCards[i].gameObject.SetActive(true);
                    m_unlockedCards[i].sprite = User.Instance.Inventory.Cards[unlockedCards[i]].Icon;
                }
                else
                {
                    m_unlockedCards[i].gameObject.SetActive(false);
                }
            }
        }

        // Starting from zero scale makes the DOScale tween grow the panel from nothing up to full
        // size.
        m_panel.transform.localScale = Vector3.zero;
        m_title.text = leagueName;
        m_leagueName.text = shortName;

        if (reward != null)
        {
            // The reward animation waits for the pop-in to finish and then ends by calling Hide
            // itself.
            m_panel.transform.DOScale(1f, m_popInTime).SetEase(m_popInScaleEase).OnComplete(() =>
            {
                StartCoroutine(PlayAnimation(totalCoins, reward.coins, totalFP, reward.fp, initialXP, reward.xp, maxXP, nextMaxXP));
            });
        }
        else
        {
            // Playoffs take priority over leagueChange. Only the case with no reward sets a
            // description.
            if (playOffs)
            {
                m_description.text = LanguageManager.Instance.GetTextValue("ID_LEAGUE_PLAYOFF");
            }   
            else if (leagueChange)
            {
                m_description.text = LanguageManager.Instance.GetTextValue("ID_LEAGUE_RELEGATED");
            } else 
            {
                m_description.text = LanguageManager.Instance.GetTextValue("ID_LEAGUE_STAY");
            }

            m_panel.transform.DOScale(1f, m_popInTime).SetEase(m_popInScaleEase);
        }
    }

    IEnumerator PlayAnimation(int totalCoins, int coins, int totalFP, int fp, int initialXP, int xp, int maxXP, int nextMaxXP)
    {
        // The ghost slider starts at the same fraction as the XP bar so both bars line up before
        // the fill.
        m_xpGhostSlider.value = m_xpSlider.value = (float)initialXP / maxXP;
        yield return new WaitForSeconds(m_showRewardTextDelay);
        DOTween.To(value => m_rewardCoins.text = String.Format("+{0}", (int)value), 0, coins, 1f).SetEase(Ease.InCubic);
        DOTween.To(value => m_rewardFP.text = String.Format("+{0}", (int)value), 0, fp, 1f).SetEase(Ease.InCubic);
        yield return new WaitForSeconds(1.5f);

        m_rewardCP.text = "x 0";

        yield return new WaitForSeconds(1.5f);

        DOTween.To(value => m_rewardXP.text = String.Format("+{0}", (int)value), 0, xp, 1f).SetEase(Ease.InCubic);

        int totalXp = initialXP + xp;
        int endXp = totalXp;
        float animTime = 1f;
        // If the XP crosses the level cap, the first fill stops at maxXP and gets a share of the
        // one-second budget. For example, initialXP 80, xp 40 and maxXP 100 give totalXp 120,
        // endXp 100 and animTime 20/40 = 0.5s.
        if (totalXp >= maxXP)
        {
            endXp = maxXP;
            int xpWithInitialLevel = maxXP - initialXP;
            animTime = 1f * ((float)xpWithInitialLevel / (float)xp);
        }
        // The ghost bar jumps to the target at once, so it marks where the animated bar will stop.
        m_xpGhostSlider.value = (float)endXp / maxXP;

        m_xpSlider.DOValue((float)endXp / maxXP, animTime).OnComplete(() =>
        {

            // The overflow is replayed on an empty bar sized by nextMaxXP and uses the rest of the
            // second. In the example, 20 of nextMaxXP is filled over 0.5s.
            if(totalXp != endXp)
            {
                m_xpSlider.value = 0;
                int xpWithCurrentLevel = totalXp - endXp;
                animTime = 1f - animTime;
                m_xpSlider.DOValue((float)xpWithCurrentLevel / nextMaxXP, animTime);
                m_xpGhostSlider.value = (float)xpWithCurrentLevel / nextMaxXP;
            }
        });

        yield return new WaitForSeconds(1.5f);

        animTime = 1f;

        int prevCP = Mathf.FloorToInt(initialXP / GameData.Instance.Constants.xpCoachPointRatio);
        int newCP = Mathf.FloorToInt(totalXp / GameData.Instance.Constants.xpCoachPointRatio);
        int totalCP = newCP - prevCP;

        // If no whole coach point is earned, the bar only moves forward by the fractional gain
        // from its current value.
        if (totalCP == 0)
        {
            m_cpSlider.DOValue(m_cpSlider.value + (totalXp - initialXP) / GameData.Instance.Constants.xpCoachPointRatio, 1f);
        }
        else
        {
            animTime = 1f;
            int cpCount = 0;
            bool wait = false;

            // Only one fill tween runs at a time. The coroutine yields frames while wait is true,
            // and the tween's completion clears wait, counts the point, empties the bar and
            // updates the label.
            while (cpCount < totalCP)
            {
                if (wait)
                {
                    yield return null;
                }
                else
                {
                    wait = true;
                    m_cpSlider.DOValue(1, animTime).OnComplete(() =>
                    {
                        wait = false;
                        cpCount++;
                        m_cpSlider.value = 0;
                        m_rewardCP.text = String.Format("x {0}", cpCount);
                    }); ;
                }
            }

            // This keeps only the fractional part of the XP-to-point ratio. For example, totalXp
            // 250 with a ratio of 100 gives 2.5 - 2 = 0.5.
            float endValue = ((float)totalXp / GameData.Instance.Constants.xpCoachPointRatio) - (totalXp / (int)GameData.Instance.Constants.xpCoachPointRatio);
            m_cpSlider.DOValue(endValue, animTime);
        }
        yield return new WaitForSeconds(1f);

        Hide();
    }

    /// <summary>
    /// OnClose fires at once, while the scale-out is still running. The object is deactivated only
    /// after m_popInTime.
    /// </summary>
    public void Hide()
    {
        m_panel.transform.DOScale(0f, m_popInTime).SetEase(m_popOutScaleEase);
        // Invoke looks up the method by its name, so renaming Disable breaks the deactivation.
        Invoke("Disable", m_popInTime);

        if (OnClose != null)
        {
            OnClose();
        }
    }

    private void Disable()
    {
        gameObject.SetActive(false);
    }
}
