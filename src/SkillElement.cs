/*
 * Shows one coach skill's name, price, boost, learning time and currency icon, and drives it
 * through learning: starting with Coach.LearnSkill, hurrying with Coach.HurrySkill and finishing
 * with Coach.FinishLearnSkill once the countdown hits zero. Update polls the skill every frame,
 * refreshing the countdown and hurry price while learning and calling UpdateStatus once learned.
 * OnBeginSkillLearning fires when learning starts and OnSkillLearned when it completes.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class SkillElement : MonoBehaviour {

    [SerializeField] Text m_name;
    [SerializeField] Text m_price;
    [SerializeField] Text m_boost;
    [SerializeField] Text m_time;
    [SerializeField] Image m_currency;

    [SerializeField] Text m_hurryUpgrade;
    [SerializeField] GameObject m_buyButton;
    [SerializeField] GameObject m_completeLabel;
    [SerializeField] GameObject m_completeFrame;
    /// <summary>
    /// Set while a FinishLearnSkill request is outstanding so Update does not send it again each
    /// frame.
    /// </summary>
    bool m_finishingLearn;

    CoachSkill m_skill;
    public CoachSkill Skill { get { return m_skill; } }
    public Action<SkillElement> OnBeginSkillLearning;
    public Action<SkillElement> OnSkillLearned;

    public GameObject BuyButton
    {
        get { return m_buyButton; }
    }

    public void Init( CoachSkill skill)
    {
        m_skill = skill;
        m_name.text = skill.Name;
        m_price.text = skill.Price.ToString();
        // Boost is a fraction: 0.15 becomes "+15%".
        m_boost.text = string.Format("+{0}%", m_skill.Boost*100);

        m_currency.sprite = GameData.Instance.ShopData.GetCurrency(skill.Currency).Icon;
        TimeSpan ts = TimeSpan.FromSeconds(m_skill.LearningTime);
        m_time.text = StringUtility.ConvertTime(ts);
        UpdateStatus();
    }

    /// <summary>
    /// The buy button and timer show only until the skill is learned; the complete label reads the
    /// button's new state and the frame copies the label, so these lines must keep this order.
    /// </summary>
    void UpdateStatus()
    {
        m_buyButton.SetActive(!m_skill.IsLearned);
        m_time.gameObject.SetActive(!m_skill.IsLearned);
        m_completeLabel.SetActive(!m_buyButton.activeSelf);
        m_completeFrame.SetActive(m_completeLabel.activeSelf);

        // While learning, the button's price is a hurry cost in fury points, so the icon switches
        // to that currency.
        if (m_skill.IsLearning)
        {
            m_currency.sprite = GameData.Instance.ShopData.GetCurrency(Currency.fury_points).Icon;
        }
    }

    /// <summary>
    /// The same button starts learning, or hurries the skill if it is already being learned.
    /// </summary>
    public void LearnSkill()
    {
        if(m_skill.IsLearning)
        {
            HurrySkill();
        }
        else
        {
            m_skill.Coach.LearnSkill(m_skill, (error) =>{
                if(error == null)
                {
                    UpdateStatus();
                    if(OnBeginSkillLearning != null)
                    {
                        OnBeginSkillLearning(this);
                    }
                }
                else
                {
                    UIManager.Instance.ShowPopup("Error", error, Popup.Mode.Ok, null,null);
                }
            } );
        }
    }

    public void HurrySkill()
    {
        // Hurrying is free only when the user has exactly one coach and that coach has learned no
        // skills yet; Update applies the same test to show "FREE".
        bool isFreeHurry = User.Instance.CoachBuilding.NumCoaches == 1 && m_skill.Coach.SkillsLearned.Count == 0;

        if(isFreeHurry)
        {
            m_skill.Coach.HurrySkill(m_skill, (error) =>{
                if(error != null)
                {
                    UIManager.Instance.ShowPopup("Error", error, Popup.Mode.Ok, null,null);
                }
                else
                {
                    UpdateStatus();
                    if(OnSkillLearned != null)
                    {
                        OnSkillLearned(this);
                    }
                }
            });
        }
        else
        {
            // A paid hurry asks for confirmation first; cancelling does nothing because no cancel
            // callback is passed.
            UIManager.Instance.ShowPopup("Hurry Learning", "Are you sure you want to hurry learning ?", Popup.Mode.ConfirmCancel,
                (popup) => {
                    popup.Hide();
                    m_skill.Coach.HurrySkill(m_skill, (error) => {
                        if (error != null)
                        {
                            UIManager.Instance.ShowPopup("Error", error, Popup.Mode.Ok, null, null);
                        }
                        else
                        {
                            UpdateStatus();
                            if (OnSkillLearned != null)
                            {
                                OnSkillLearned(this);
                            }
                        }
                    });
                }, null
                );
        }
    }

    void Update()
    {
        if (m_skill.IsLearning)
        {
            //Show time left
            bool isFreeHurry = User.Instance.CoachBuilding.NumCoaches == 1 && m_skill.Coach.SkillsLearned.Count == 0;
            TimeSpan ts = TimeSpan.FromSeconds(m_skill.TimeLeft);
            m_time.text = StringUtility.ConvertTime(ts);
            // The hurry price comes from the minutes left: 300 seconds gives 5 minutes passed to
            // GetFuryPointsPrice.
            m_price.text = isFreeHurry ? "FREE" : GameData.Instance.GetFuryPointsPrice(m_skill.TimeLeft / 60f).ToString();

            // The finish request is sent only when TimeLeft equals exactly zero and none is
            // already pending.
            if (!m_finishingLearn && m_skill.TimeLeft == 0)
            {
                //Call server to finish skill learn and check if updated.
                m_finishingLearn = true;
                m_skill.Coach.FinishLearnSkill(m_skill, (error)=> {
                    // The flag is cleared whatever the result, so if the skill is still learning
                    // afterwards the next frame sends the request again.
                    m_finishingLearn = false;
                    UpdateStatus();
                    if (OnSkillLearned != null)
                    {
                        OnSkillLearned(this);
                    }
                });
            }
        }else if (m_skill.IsLearned)
        {
            // Once learned, the status is re-applied every frame.
            UpdateStatus();
        }
    }
}
