/*
 * Shows one item coming out of a bag in two phases. Init fills the panel with the counts from
 * before the reward and hides the titles, then OnItemDropped animates the count up to the new
 * total and bounces the titles in. A non-null TacticalCard gets a level bar toward its next
 * upgrade; other items get a plain total with a currency icon. The card and totals from Init are
 * kept in fields because OnItemDropped and its tween callbacks read them later.
 */
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;

public class BagItem : MonoBehaviour
{
    [SerializeField]
    private Image m_icon;

    [SerializeField]
    private Text m_quantity;

    [SerializeField]
    private Text m_totalQuantity;

    [SerializeField]
    private GameObject m_totalQuantityGroup;

    [SerializeField]
    private Image m_currencyIcon;

    [SerializeField]
    private Text m_title;

    [SerializeField]
    private Text m_subTitle;

    [SerializeField]
    private GameObject m_unlocked;

    [SerializeField]
    private GameObject m_levelBar;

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

    private Tweener m_tweener;
    private Tweener m_titleTweener;
    private Tweener m_subTitleTweener;
    private Tweener m_unlockedTweener;
    private Tweener m_sliderTweener;

    private int m_totalQuantityValue;
    private int m_quantityValue;

    private TacticalCard m_tc;

    public void Init(BagReward br, int totalQuantity, TacticalCard tc, Sprite currencyIcon, string title, string subTitle)
    {
        m_icon.sprite = br.m_icon;

        m_unlocked.SetActive(br.m_unlocked);

        // Completing the old tweens runs their OnComplete callbacks now, while m_tc and the totals
        // still hold the previous item, so that item's final state is applied before the fields
        // are overwritten below.
        if (m_tweener != null) {
            m_tweener.Complete ();
        }
        if (m_titleTweener != null) {
            m_titleTweener.Complete ();
        }
        if (m_subTitleTweener != null) {
            m_subTitleTweener.Complete ();
        }
        if (m_unlockedTweener != null) {
            m_unlockedTweener.Complete ();
        }
        if (m_sliderTweener != null) {
            m_sliderTweener.Complete();
        }
        m_tc = tc;
        m_quantityValue = br.m_quantity;
        m_totalQuantityValue = totalQuantity;

        m_title.text = title;
        m_subTitle.text = subTitle;

        // Scale zero hides the titles and unlock marker until OnItemDropped bounces them to full
        // size.
        m_title.transform.localScale = m_subTitle.transform.localScale = m_unlocked.transform.localScale = Vector3.zero;
        m_levelBar.SetActive (m_tc != null);
        m_totalQuantityGroup.SetActive (m_tc == null);
        m_quantity.text = "+" + br.m_quantity.ToString ();
        if (m_tc != null) {
            // The bar starts from the count before this reward. With totalQuantity 12, a reward of
            // 3 and UpgradeQuantity 10, it shows 9/10 with ratio 0.9, the default arrow and the
            // not-ready sprite.
            int totalCards = totalQuantity - br.m_quantity;
            // A max-level card always shows a full bar and "MAX". Otherwise the ratio is capped at
            // 1 so that surplus cards do not push the slider past full.
            float ratio = m_tc.MaxLevel ? 1.0f: Mathf.Min (1.0f, (float)(totalCards) / (float)(m_tc.UpgradeQuantity));
            m_defaultArrow.SetActive(ratio < 1.0f || m_tc.MaxLevel);
            m_levelReadyArrow.SetActive(!m_defaultArrow.activeSelf);
            m_shine.SetActive(m_levelReadyArrow.activeSelf && !!m_levelReadyArrow && !m_tc.MaxLevel);
            m_levelSlider.value = ratio;
            m_levelText.text = m_tc.MaxLevel ? "MAX" : string.Format ("{0}/{1}",totalCards, m_tc.UpgradeQuantity);
            m_fillBar.sprite = (ratio < 1.0f)?(m_notSeadySprite):(m_readySprite);
        } else {
            m_totalQuantity.text = (totalQuantity - br.m_quantity).ToString ();
            m_currencyIcon.enabled = (currencyIcon != null);
            m_currencyIcon.sprite = currencyIcon;
        }
    }

    public void OnItemDropped()
    {
        if (m_tc != null)
        {
            if (!m_tc.MaxLevel)
            {
                // The ratio now uses the full total. In the example, 12/10 is capped to 1, so the
                // label counts 9 up to 12 over half a second and then switches to the ready arrow,
                // shine and ready sprite.
                float ratio = m_tc.MaxLevel ? 1.0f: Mathf.Min (1.0f, (float)(m_totalQuantityValue) / (float)(m_tc.UpgradeQuantity));
                m_tweener = DOTween.To(value => 
                    {
                        m_levelText.text = string.Format ("{0}/{1}", (int)value, m_tc.UpgradeQuantity);
                    }
                    , m_totalQuantityValue - m_quantityValue
                    , m_totalQuantityValue
                    , 0.5f)
                    .OnComplete(() => 
                        {
                            m_defaultArrow.SetActive(ratio < 1.0f || m_tc.MaxLevel);
                            m_levelReadyArrow.SetActive(!m_defaultArrow.activeSelf);
                            m_shine.SetActive(m_levelReadyArrow.activeSelf && !!m_levelReadyArrow && !m_tc.MaxLevel);
                            m_levelSlider.value = ratio;
                            m_levelText.text = m_tc.MaxLevel ? "MAX" : string.Format ("{0}/{1}", m_totalQuantityValue, m_tc.UpgradeQuantity);
                            m_fillBar.sprite = (ratio < 1.0f)?(m_notSeadySprite):(m_readySprite);
                            // The ratio equals 1 only when the total has reached the upgrade
                            // quantity.
                            if (ratio == 1.0f)
                            {
                                m_tweener = m_totalQuantity.transform.DOScale(1.25f, 0.25f).SetEase(Ease.InOutSine).SetLoops(2, LoopType.Yoyo);
                            }
                        });

                // The slider tween runs alongside the counter and is skipped when the bar already
                // shows the final ratio.
                if (ratio != m_levelSlider.value)
                {
                    m_sliderTweener = m_levelSlider.DOValue(ratio, 0.5f);
                }
            }
        }
        else
        {
            m_tweener = DOTween.To(value => 
                {
                    // Casting to int truncates the tweened float, so the label steps through whole
                    // numbers.
                    m_totalQuantity.text = ((int)value).ToString();
                }
                , m_totalQuantityValue - m_quantityValue
                , m_totalQuantityValue
                , 0.5f)
                .OnComplete(() => 
                    {
                        m_tweener = m_totalQuantity.transform.DOScale(1.25f, 0.25f).SetEase(Ease.InOutSine).SetLoops(2, LoopType.Yoyo);
                    });
        }

        m_titleTweener = m_title.transform.DOScale(1.0f, 0.5f).SetEase(Ease.OutBounce);
        m_subTitleTweener = m_subTitle.transform.DOScale(1.0f, 0.5f).SetEase(Ease.OutBounce);
        if (m_unlocked.activeSelf)
        {
            m_unlockedTweener = m_unlocked.transform.DOScale(1.0f, 0.5f).SetEase(Ease.OutBounce);
        }
    }
}
