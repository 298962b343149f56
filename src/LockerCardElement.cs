/*
 * Shows a locker card's upgrade progress: a slider of copies owned against copies needed, arrows,
 * a shine and a fill sprite. RefreshData runs on setup.
 */
using UnityEngine;
using UnityEngine.UI;

public class LockerCardElement : BaseCardElement
{
    [SerializeField] private Slider m_levelSlider;
    [SerializeField] private GameObject m_defaultArrow;
    [SerializeField] private GameObject m_levelReadyArrow;
    [SerializeField] private Text m_levelText;
    [SerializeField] private Image m_fillBar;
    [SerializeField] private Sprite m_readySprite;
    [SerializeField] private Sprite m_notSeadySprite;
    [SerializeField] private GameObject m_shine;

    protected override void OnSetup()
    {
        base.OnSetup();
        RefreshData();
    }

    public override void RefreshData()
    {
        base.RefreshData();

        int count = this.TacticalCard.Count;
        int upgradeQuantity = this.TacticalCard.UpgradeQuantity;

        // Example: Count 3 with UpgradeQuantity 4 gives 0.75, so the default arrow and "3/4" show.
        // Count 6 caps at 1, showing the ready arrow, shine and ready sprite. At max level the bar
        // is full but the default arrow stays and the text reads "MAX".
        float fillAmount = TacticalCard.MaxLevel==true ? 1 : Mathf.Min(1, count / (float)upgradeQuantity);
        m_defaultArrow.SetActive(fillAmount < 1 || TacticalCard.MaxLevel);
        m_levelReadyArrow.SetActive(!m_defaultArrow.activeSelf);
        m_shine.SetActive(m_levelReadyArrow.activeSelf && (bool)m_levelReadyArrow && TacticalCard.MaxLevel==false);
        m_levelSlider.value = fillAmount;
        m_levelText.text = TacticalCard.MaxLevel == true ? "MAX" : string.Format("{0}/{1}", count, upgradeQuantity);
        m_fillBar.sprite = fillAmount < 1 ? m_notSeadySprite : m_readySprite;
    }
}
