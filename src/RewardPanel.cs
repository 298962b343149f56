/*
 * Animates a match reward in stages: a coin count-up, then an XP count-up whose bar wraps into the
 * next level, then a coach-point bar that fills once per point earned. Show starts the coroutine,
 * and when it ends Hide raises OnAnimationFinished, which the caller waits on. Each stage plays a
 * counting clip that repeats until its tween completes.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

public class RewardPanel : MonoBehaviour 
{
    [SerializeField] private Text m_totalCoins;

    [SerializeField] private Slider m_xpSlider;
    [SerializeField] private Slider m_xpGhostSlider;
    [SerializeField] private Text m_rewardXP;

    [SerializeField] private Slider m_cpSlider;
    [SerializeField] private Text m_rewardCP;

    [SerializeField] private AudioClip m_xpCountingAudioClipLoop;
    [SerializeField] private AudioClip m_xpCountingAudioClipSingle;
    [SerializeField] private AudioClip m_coinsCountingAudioClipLoop;
    [SerializeField] private AudioClip m_coinsCountingAudioClipSingle;
    [SerializeField] private AudioClip m_coachPtsCountingAudioClipLoop;
    [SerializeField] private AudioClip m_coachPtsCountingAudioClipSingle;
    [SerializeField] private GameObject m_soundGameObject;
    private AudioSource m_audioSource;

    [SerializeField]
    private float m_showRewardTextDelay = 0.5f;

    public Action OnAnimationFinished;

    /// <summary>
    /// Enabling resets the texts and bars. The audio source is set to loop, so each clip repeats
    /// until a tween's OnComplete stops it.
    /// </summary>
    private void OnEnable()
    {
        m_audioSource = m_soundGameObject.GetComponent<AudioSource>();
        m_audioSource.loop = true;

        m_totalCoins.text = string.Empty;
        m_rewardXP.text = string.Empty;
        m_xpSlider.value = 0.0f;
        m_xpGhostSlider.value = 0.0f;
        m_cpSlider.value = 0.0f;
    }

    public void Show(int totalCoins, int coins, int initialXP, int xp, int maxXP, int nextMaxXP)
    {
        StartCoroutine(PlayAnimation(totalCoins, coins, initialXP, xp, maxXP, nextMaxXP));
    }

    private IEnumerator PlayAnimation(int totalCoins, int coins, int initialXP, int xp, int maxXP, int nextMaxXP)
    {
        m_totalCoins.text = totalCoins.ToString();
        // Both XP bars start at the fraction of the level already earned, so 80 of 150 gives about
        // 0.53.
        m_xpGhostSlider.value = m_xpSlider.value = (float)initialXP / (float)maxXP;
        // The coach-point bar starts at the fractional part of initialXP divided by the ratio.
        // With a ratio of 50 and 80 XP, 1.6 minus 1 gives 0.6.
        m_cpSlider.value = (initialXP / GameData.Instance.Constants.xpCoachPointRatio) - (initialXP / (int)GameData.Instance.Constants.xpCoachPointRatio);
        yield return new WaitForSeconds(m_showRewardTextDelay);
        m_audioSource.clip = m_coinsCountingAudioClipSingle;
        m_audioSource.Play();
        // Coins count from 0 to the reward over one second with cubic ease-in. The stages are
        // spaced by fixed one-second waits rather than by tween completion.
        DOTween.To(value =>
        {
            m_totalCoins.text = string.Format("+{0}", (int)value);

        }, 0.0f, coins, 1.0f).SetEase(Ease.InCubic).OnComplete(()=>
        {
            m_audioSource.Stop();
        });

        yield return new WaitForSeconds(1.0f);
        m_audioSource.clip = m_xpCountingAudioClipSingle;
        m_audioSource.Play();
        DOTween.To(value =>
        {
            m_rewardXP.text = string.Format("+{0}", (int)value);

        }, 0.0f, xp, 1.0f).SetEase(Ease.InCubic).OnComplete(() =>
        {
            m_audioSource.Stop();
        });

        // If the reward crosses the level cap, the first tween stops at the cap and takes the
        // matching share of one second. Starting at 80 with a reward of 100 and a cap of 150 gives
        // 70/100 = 0.7 s.
        int totalXp = initialXP + xp;
        int endXp = totalXp;
        float animTime = 1.0f;
        if (totalXp >= maxXP)
        {
            endXp = maxXP;
            int deltaXp = maxXP - initialXP;
            animTime = 1.0f * ((float)deltaXp / (float)xp);
        }

        // The ghost bar jumps straight to the target while the main bar tweens up to it.
        m_xpGhostSlider.value = (float)endXp / (float)maxXP;
        m_xpSlider.DOValue((float)endXp / (float)maxXP , animTime).OnComplete(()=>
        {
            // On overflow the bar restarts at zero and fills the remaining XP over the leftover
            // time. In the example that is 30 XP over 0.3 s, measured against nextMaxXP.
            if(totalXp != endXp)
            {
                m_xpSlider.value = 0;
                int deltaVal = totalXp - endXp;
                animTime = 1.0f - animTime;
                m_xpSlider.DOValue((float)deltaVal / (float)nextMaxXP, animTime);
                m_xpGhostSlider.value = (float)deltaVal / (float)nextMaxXP;
            }
        });

        yield return new WaitForSeconds(1.0f);
        m_rewardCP.text = "x 0";
        m_audioSource.clip = m_coachPtsCountingAudioClipSingle;
        m_audioSource.Play();
        // Coach points earned are the whole-point difference: 80 and 180 XP with a ratio of 50
        // give 1 and 3, so 2 points.
        int prevCP = Mathf.FloorToInt(initialXP / GameData.Instance.Constants.xpCoachPointRatio);
        int newCP = Mathf.FloorToInt(totalXp / GameData.Instance.Constants.xpCoachPointRatio);
        int totalCP = newCP - prevCP;
        // The first fill only covers the rest of the bar, so its duration is 1 minus the current
        // value.
        animTime = 1.0f - m_cpSlider.value;
        if (totalCP == 0)
        {
            m_cpSlider.DOValue(m_cpSlider.value + ((float)(totalXp - initialXP) / GameData.Instance.Constants.xpCoachPointRatio), animTime).OnComplete(() =>
            {
                m_audioSource.Stop();
            });
        }
        else
        {
            int cpCount = 0;
            bool wait = false;
            // The bar fills to 1.0 once per point. While a tween runs the loop yields a frame; its
            // OnComplete clears wait, counts the point, empties the bar and sets the next duration
            // to a full second.
            while (cpCount < totalCP)
            {
                if (wait)
                {
                    yield return null;
                }
                else
                {
                    wait = true;
                    m_cpSlider.DOValue(1.0f, animTime).OnComplete(() =>
                    {
                        wait = false;
                        ++cpCount;
                        m_cpSlider.value = 0.0f;
                        animTime = 1.0f;
                        m_rewardCP.text = string.Format("x {0}", cpCount);
                    });
                }
            }

            // The bar then fills to the fractional remainder of the final XP, so 180/50 = 3.6
            // gives 0.6, and that value is also the duration.
            float endValue = ((float)totalXp / GameData.Instance.Constants.xpCoachPointRatio) - (totalXp / (int)GameData.Instance.Constants.xpCoachPointRatio);
            animTime = endValue;
            m_cpSlider.DOValue(endValue, animTime).OnComplete(() =>
            {
                m_audioSource.Stop();
            });
        }

        yield return new WaitForSeconds(1.0f);

        Hide();
    }

    /// <summary>
    /// This only raises OnAnimationFinished; the panel stays active.
    /// </summary>
    public void Hide()
    {
        if(OnAnimationFinished != null)
        {
            OnAnimationFinished();
        }
    }
}
