/*
 * Plays a card level-up sequence. Init shows the card's previous level, a full bar and the old
 * efficiency, and the rest runs as a chain of tween callbacks once the card animation ends. The
 * bar counter drains to zero, the new level appears, and then efficiency counts up while the bonus
 * counts down and hides. A click during the animation jumps to its end, and a click afterwards
 * hides the panel.
 */
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;
using SmartLocalization;

public class CardUpgradePanel : MonoBehaviour
{
    [SerializeField]
    private Animator m_cardAnim;

    [SerializeField]
    private Image m_icon;

    [SerializeField]
    private GameObject m_dataGroup;

    [SerializeField]
    private Text m_cardName;

    [SerializeField]
    private Text m_cardLevel;

    [SerializeField]
    private GameObject m_bar;

    [SerializeField]
    private GameObject m_effectivenessGroup;

    [SerializeField]
    private Text m_cardEfficiencyValue;

    [SerializeField]
    private Text m_cardEfficiencyBonus;

    [SerializeField]
    private Slider m_levelSlider;

    [SerializeField]
    private GameObject m_defaultArrow;

    [SerializeField]
    private GameObject m_levelReadyArrow;

    [SerializeField]
    private Text m_levelText;

    [SerializeField]
    private Image m_fillBar;

    [SerializeField]
    private Sprite m_readySprite;

    [SerializeField]
    private Sprite m_notSeadySprite;

    [SerializeField]
    private GameObject m_shine;

    private Tweener m_titleTweener;
    private Tweener m_subTitleTweener;
    private Tweener m_barTweener;
    private Tweener m_efficiencyTweener;


    private TacticalCard m_tc;
    private int m_totalCards;

    private float m_initialEfficiency;
    private float m_finalEfficiency;

    /// <summary>
    /// Stays true until the card animation reaches its end. It gates both the reveal in Update and
    /// what a click does.
    /// </summary>
    private bool m_waitForAnim = true;

    private int m_maxCapacity = 1;
    private int m_nextCapacity = 2;

    public void Init(TacticalCard tc)
    {
        m_tc = tc;
        // Activating the object runs OnEnable immediately when it was inactive, so the reset there
        // happens before the fields below are filled.
        gameObject.SetActive(true);
        string body = LanguageManager.Instance.GetTextValue("ID_BUILDING_LEVEL");
        m_cardLevel.text = string.Format (body, m_tc.Level - 1);
        m_icon.sprite = m_tc.Icon;
        m_cardName.text = m_tc.Name;
        TacticalCardRarity trarity = tc.CardRarity;
        // Capacity and starting efficiency come from Level - 1, and the final efficiency comes
        // from the card itself, so the panel shows the step from the previous level to the current
        // one.
        m_maxCapacity = trarity.GetUpgradeQuantity(tc.Level - 1);
        m_totalCards = tc.Count + m_maxCapacity;
        m_nextCapacity = tc.UpgradeQuantity;
        m_initialEfficiency = trarity.GetEfficiency(tc.Level - 1); 
        m_finalEfficiency = tc.Efficiency;
        // The bonus is the efficiency difference in percentage points, truncated toward zero; for
        // example, 0.25 to 0.30 gives "+5".
        m_cardEfficiencyBonus.text = "+" + ((int)((m_finalEfficiency - m_initialEfficiency) * 100)).ToString();
        m_levelText.text = string.Format("{0}/{1}", m_maxCapacity, m_maxCapacity);

        m_levelSlider.value = 1.0f;
        m_levelReadyArrow.SetActive(true);
        m_defaultArrow.SetActive(false);
        m_shine.SetActive(true);
        m_fillBar.sprite = m_readySprite;
        m_cardEfficiencyValue.text = string.Format("{0}%",m_initialEfficiency * 100);
    }

    private void OnEnable()
    {
        m_dataGroup.SetActive(false);
        m_waitForAnim = true;
        m_cardName.transform.localScale = m_effectivenessGroup.transform.localScale = m_bar.transform.localScale = m_cardLevel.transform.localScale = Vector3.zero;
        m_cardLevel.color = Color.white;
    }

    private void Update()
    {
        if (m_waitForAnim)
        {
            // A normalizedTime of 1 or more means the current state on layer 0 has played through
            // once.
            if (m_cardAnim.GetCurrentAnimatorStateInfo(0).normalizedTime >= 1f)
            {
                m_waitForAnim = false;

                m_dataGroup.SetActive(true);
                m_titleTweener = m_cardName.transform.DOScale(1.0f, 0.5f).SetEase(Ease.OutBounce);
                m_subTitleTweener = m_cardLevel.transform.DOScale(1.0f, 0.5f).SetEase(Ease.OutBounce);
                m_barTweener = m_bar.transform.DOScale(1.0f, 0.5f).SetEase(Ease.OutBounce).OnComplete(() => 
                    {
                        OnBarDisplayed();
                    });
            }
        }

        if (Input.GetMouseButtonDown(0))
        {
            if (m_waitForAnim)
            {
                // Playing the clip at normalized time 1 skips to its end, so the next Update sees
                // it finished and starts the reveal.
                m_cardAnim.Play("tc_upgrade_anim", 0, 1.0f);
            }
            else
            {
                gameObject.SetActive(false);
            }
        }
    }

    private void OnBarDisplayed()
    {

       // Counts the label from m_maxCapacity down to 0 over one second, while the slider drains to
       // 0 in parallel.
       DOTween.To(value => 
            {
                m_levelText.text = string.Format("{0}/{1}", (int)value, m_maxCapacity);
            }
            , m_maxCapacity
            , 0
            , 1.0f)
            .OnComplete(() => 
                {
                    OnCounterFinished();
                });

        m_defaultArrow.SetActive(true);
        m_levelReadyArrow.SetActive(false);
        m_shine.SetActive(false);
        m_fillBar.sprite = m_notSeadySprite;

        m_levelSlider.DOValue(0, 1.0f);
    }

    private void OnCounterFinished()
    {
        // The level label is hidden, recoloured like the bonus text and bounced back in with the
        // new level number.
        m_cardLevel.transform.localScale = Vector3.zero;
        m_cardLevel.color = m_cardEfficiencyBonus.color;
        string body = LanguageManager.Instance.GetTextValue("ID_BUILDING_LEVEL");
        m_cardLevel.text = string.Format (body, m_tc.Level);
        m_subTitleTweener = m_cardLevel.transform.DOScale(1.0f, 0.5f).SetEase(Ease.OutBounce).OnComplete(() => 
            {
                OnLevelUp();
            });
    }

    private void OnLevelUp()
    {
        // Re-enables the bonus, which the end of a previous run of the sequence turns off.
        m_cardEfficiencyBonus.enabled = true;

        m_efficiencyTweener = m_effectivenessGroup.transform.DOScale(1.0f, 0.5f).SetEase(Ease.OutBounce).OnComplete(() => 
            {
                OnEffectivenessShown();
            });


    }

    private void OnEffectivenessShown()
    {
        // Both counters use the same truncated increment, so the value ends at the old percentage
        // plus the shown bonus; for example, 25% rises to 30% while the bonus runs from 5 to 0.
        int increment = (int)((m_finalEfficiency - m_initialEfficiency) * 100);
        DOTween.To(value => 
            {
                m_cardEfficiencyValue.text = string.Format("{0}%",(int) value);
            }
            , m_initialEfficiency * 100
            , m_initialEfficiency * 100 + increment
            , 0.5f);

        DOTween.To(value => 
            {
                m_cardEfficiencyBonus.text = string.Format("+{0}",(int) value);
            }
            , increment
            , 0
            , 0.5f)
            .OnComplete(() => 
                {
                    m_cardEfficiencyBonus.enabled = false;
                });

    }


}
