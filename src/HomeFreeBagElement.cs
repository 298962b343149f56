/*
 * Home-screen widget for free reward bags that refreshes itself once a second while enabled. When
 * bags are available it enables the button and shows an open label. Otherwise it shows a countdown
 * to the next bag. Opening asks the inventory for a bag, then hands the rewards to the reward
 * panel on success or shows an error popup on failure.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using SmartLocalization;

public class HomeFreeBagElement : MonoBehaviour
{
    [SerializeField]
    private Button m_button;

    [SerializeField]
    private Text m_label;

    [SerializeField]
    private Text m_labelValue;

    [SerializeField]
    private Text m_nextLabel;

    [SerializeField]
    private GameObject m_bagPrefab;

    [SerializeField]
    private BagRewardPanel m_bagRewardPanel;

    [SerializeField]
    private Animator m_bagAnimator;

    [SerializeField]
    private GameObject m_openSprite;

    public Action OnOpenFreeBag;

    void OnEnable()
    {
        // The first repeat comes after one second, so the direct call below fills the display
        // straight away.
        InvokeRepeating("UpdateFreeBagDisplay", 1f, 1f); // Update counter every seconds
        UpdateFreeBagDisplay();
    }

    public void OpenFreeBag()
    {
        User.Instance.Inventory.OpenFreeBag((error, rewards) =>
        {
            if (error == null)
            {
                m_bagRewardPanel.Init(m_bagPrefab, rewards);
            }
            else
            {
				UIManager.Instance.ShowPopup ("Error", error, Popup.Mode.Ok);
            }
        });
    }

    public void UpdateFreeBagDisplay()
    {
        m_button.interactable = User.Instance.Inventory.FreeBagsCount > 0;

        if (m_bagAnimator.isInitialized)
        {
            // The animator's "state" float is set to the raw bag count, and only once the animator
            // is initialized.
            m_bagAnimator.SetFloat("state", User.Instance.Inventory.FreeBagsCount);
        }

        if (User.Instance.Inventory.FreeBagsCount > 0)
        {
            m_openSprite.SetActive(true);
            m_labelValue.text = LanguageManager.Instance.GetTextValue("ID_OPEN");
            m_nextLabel.enabled = false;
        }
        else
        {
            m_openSprite.SetActive(false);
            var time = TimeSpan.FromSeconds(User.Instance.Inventory.NextFreeBagTime);
            var timeString = string.Empty;
            // The format depends on the remaining time. 3725 seconds shows 01h02m, while 125
            // seconds shows 02m05s. Only the Hours component is read, so a day or more shows just
            // the hours left over beyond whole days.
            if (time.Hours > 0)
            {
                timeString = string.Format("{0:D2}h{1:D2}m", time.Hours, time.Minutes);
            }
            else
            {
                timeString = string.Format("{0:D2}m{1:D2}s", time.Minutes, time.Seconds);
            }
            m_nextLabel.enabled = true;
            m_labelValue.text = timeString;
        }
    }
}
