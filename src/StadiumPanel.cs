/*
 * Shows the user's stadium level, coin bonus and player capacity, what the next level would add,
 * its XP requirement, build time and cost, and runs the upgrade flow. RefreshStadiumValues
 * rebuilds the view on enable and after each upgrade step. While the stadium is upgrading, Update
 * calls UpdateUpgradingValues every frame to show the time left and hurry price and to request
 * FinishUpgrade at zero. Upgrade either opens the confirmation popup for a new upgrade or hurries
 * the one running. Listeners are told when the popup shows, when an upgrade begins and when it
 * completes.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using SmartLocalization;

public class StadiumPanel : MonoBehaviour {

    [SerializeField] Text m_level;
    [SerializeField] Text m_bonus;
    [SerializeField] Text m_maxPlayers;
    [SerializeField] Text m_levelUpgrade;
    [SerializeField] Text m_bonusUpgrade;
    [SerializeField] Text m_maxPlayersUpgrade;
    [SerializeField] Text m_levelRequiredUpgrade;
    [SerializeField] Text m_costUpgrade;
    [SerializeField] Text m_buttonTextUpgrade;
    [SerializeField] Button m_buttonUpgrade;
    [SerializeField] Text m_timeLeftUpgrade;
    [SerializeField] GameObject m_bottomBar;
    [SerializeField] Image m_currencyIcon;
    [SerializeField] BuildingUpgradePopup m_upgradePopup;
    [SerializeField] GameObject m_finishUpgradeFX;
    [SerializeField] Button m_backButton;
    bool m_finishingUpgrade;

    public Action OnStadiumUpgraded;
    public Action OnStadiumBeginUpgrade;
    public Action OnStadiumUpgradePopupShow;

    public Button UpgradeButton
    {
        get { return m_buttonUpgrade; }
    }

    public Button BackButton
    {
        get { return m_backButton; }
    }

    public BuildingUpgradePopup BuildingUpgradePopup
    {
        get { return m_upgradePopup; }
    }

    void OnEnable()
    {
        RefreshStadiumValues();
    }

    void RefreshStadiumValues()
    {
        string templateString = LanguageManager.Instance.GetTextValue("ID_BUILDING_LEVEL");
        m_level.text = string.Format(templateString, User.Instance.Stadium.Level.ToString());
        // CoinsBonus is a fraction rounded to a whole percent: 0.254 shows "25%".
        m_bonus.text = string.Format("{0}%", Mathf.RoundToInt(User.Instance.Stadium.CoinsBonus * 100));
        m_maxPlayers.text = (User.Instance.Stadium.MaxPlayers + 15).ToString();
        // The coin icon is the default; it is replaced with fury points further down when an
        // upgrade is running.
        m_currencyIcon.sprite = GameData.Instance.ShopData.GetCurrency(Currency.coins).Icon;

        // A null result means there is no next level; the else branch then clears the upgrade
        // fields and hides the bottom bar.
        StadiumDBData nextStadium = GameData.Instance.GetStadiumDBData(User.Instance.Stadium.Level + 1);

        if (nextStadium != null)
        {
            // Upgrade texts show the gain over the current level, e.g. next coinsBoost 0.30
            // against a current bonus of 0.25 gives "+5%".
            m_bonusUpgrade.text = string.Format("+{0}%", Mathf.RoundToInt((nextStadium.coinsBoost - User.Instance.Stadium.CoinsBonus) * 100)); ;
            m_maxPlayersUpgrade.text = string.Format("+{0}", (nextStadium.maxPlayers - User.Instance.Stadium.MaxPlayers)); ;

            // The upgrade button works only once the user's XP level reaches the next level's
            // unlock level; otherwise the requirement text's parent is shown with that level.
            if (User.Instance.XPLevel >= nextStadium.unlockXPLevel)
            {
                m_buttonUpgrade.interactable = true;
                m_levelRequiredUpgrade.transform.parent.gameObject.SetActive(false);
            }
            else
            {
                m_buttonUpgrade.interactable = false;
                m_levelRequiredUpgrade.transform.parent.gameObject.SetActive(true);
                templateString = LanguageManager.Instance.GetTextValue("ID_LEVEL_REQUIRED");
                m_levelRequiredUpgrade.text = string.Format(templateString, nextStadium.unlockXPLevel);
            }

            templateString = LanguageManager.Instance.GetTextValue("ID_UPGRADE_LEVEL");      
            m_levelUpgrade.text = string.Format(templateString, nextStadium.level);

            // During an upgrade the button reads Hurry and UpdateUpgradingValues fills in the time
            // left and the fury point cost; otherwise the full build time and coin build cost are
            // shown.
            if (User.Instance.Stadium.IsUpgrading)
            {
                m_currencyIcon.sprite = GameData.Instance.ShopData.GetCurrency(Currency.fury_points).Icon;
                m_buttonTextUpgrade.text = LanguageManager.Instance.GetTextValue("ID_HURRY");
                UpdateUpgradingValues();
            }
            else
            {
                m_buttonTextUpgrade.text = LanguageManager.Instance.GetTextValue("ID_UPGRADE");
                TimeSpan ts = TimeSpan.FromSeconds(nextStadium.buildTime);
                m_timeLeftUpgrade.text = StringUtility.ConvertTime(ts);
                m_costUpgrade.text = nextStadium.buildCost.ToString();         
            }
        }
        else
        {
            m_levelRequiredUpgrade.transform.parent.gameObject.SetActive(false);
            m_bonusUpgrade.text = string.Empty;
            m_maxPlayersUpgrade.text = string.Empty;
            m_levelUpgrade.text = "Maximum level reached";

            m_bottomBar.SetActive(false);            
        }
    }

    void UpdateUpgradingValues()
    {
        StadiumDBData nextStadium = GameData.Instance.GetStadiumDBData(User.Instance.Stadium.Level + 1);
        TimeSpan ts = TimeSpan.FromSeconds(User.Instance.Stadium.UpgradeTimeLeft);
        m_timeLeftUpgrade.text = StringUtility.ConvertTime(ts);
        // Hurrying the upgrade to level 2 is free, matching HurryUpgrade's unconfirmed path at
        // level 1; otherwise the price comes from the minutes left, e.g. 90 seconds gives 1.5.
        m_costUpgrade.text = nextStadium.level == 2 ? "FREE" : GameData.Instance.GetFuryPointsPrice(User.Instance.Stadium.UpgradeTimeLeft / 60f).ToString();
        
        // Runs every frame while upgrading; the flag stops repeated finish requests, and is reset
        // once the request completes so a failed finish retries and a later upgrade can finish,
        // while success refreshes into the non-upgrading state.
        if (!m_finishingUpgrade && User.Instance.Stadium.UpgradeTimeLeft == 0)
        {
            m_finishingUpgrade = true;
            User.Instance.Stadium.FinishUpgrade((sucess) =>{
                if(!sucess)
                {
                    m_finishingUpgrade = false;
                }
                else
                {
                    m_finishingUpgrade = false;
                    Instantiate(m_finishUpgradeFX);
                    RefreshStadiumValues();
                    OnStadiumUpgraded();
                }                       
            });  
        }
    }

    void Update()
    {
        if(User.Instance.Stadium.IsUpgrading)
        {
            UpdateUpgradingValues();
        }
    }

    /// <summary>
    /// Bound to the upgrade button: a running upgrade is hurried; otherwise the next level's build
    /// data and prefab go to the confirmation popup.
    /// </summary>
    public void Upgrade()
    {
        if(User.Instance.Stadium.IsUpgrading)
        {
            HurryUpgrade();
        }
        else
        {
            StadiumDBData stadiumBuildingData = GameData.Instance.GetStadiumDBData(User.Instance.Stadium.Level + 1);
            StadiumData nextStadiumData = GameData.Instance.GetStadiumData(User.Instance.Stadium.Level + 1);
            TimeSpan ts = TimeSpan.FromSeconds(stadiumBuildingData.buildTime);
            // Confirming closes the popup and sends the upgrade; on success the refresh switches
            // the panel into its upgrading state before OnStadiumBeginUpgrade fires.
            m_upgradePopup.Show(true, stadiumBuildingData.level, ts, stadiumBuildingData.buildCost, nextStadiumData.Prefab, () =>{ 

                m_upgradePopup.Close();
                User.Instance.Stadium.Upgrade((error) => {
                    if (error != null)
                    {
                        UIManager.Instance.ShowPopup("Error", error, Popup.Mode.Ok, null, null);
                    }
                    else
                    {
                        RefreshStadiumValues();
                        if (OnStadiumBeginUpgrade != null)
                        {
                            OnStadiumBeginUpgrade();
                        }
                    }
                });
            }
                );
            // Fires as soon as the popup is shown, before the user confirms or cancels.
            if (OnStadiumUpgradePopupShow != null)
            {
                OnStadiumUpgradePopupShow();
            }

        }
    }

    void HurryUpgrade()
    {
        // From level 1 the hurry is sent without confirmation, matching the "FREE" price shown for
        // reaching level 2.
        if (User.Instance.Stadium.Level == 1)
        {
            User.Instance.Stadium.HurryUpgrade((error) =>
            {
                if (error != null)
                {
                    UIManager.Instance.ShowPopup("Error", error, Popup.Mode.Ok, null, null);
                }
                else
                {
                    Instantiate(m_finishUpgradeFX);
                    RefreshStadiumValues();
                    OnStadiumUpgraded();
                }
            });
        }
        else
        {
            // Any other hurry needs the localized confirmation; cancelling does nothing because no
            // cancel callback is passed.
            UIManager.Instance.ShowPopup(LanguageManager.Instance.GetTextValue("ID_POPUP_HURRY_TITLE"), LanguageManager.Instance.GetTextValue("ID_POPUP_HURRY_DESC"), Popup.Mode.ConfirmCancel,
            (popup) => {
                popup.Hide();
                User.Instance.Stadium.HurryUpgrade((error) => {
                    if (error != null)
                    {
                        UIManager.Instance.ShowPopup("Error", error, Popup.Mode.Ok, null, null);
                    }
                    else
                    {
                        Instantiate(m_finishUpgradeFX);
                        RefreshStadiumValues();
                        OnStadiumUpgraded();
                    }
                });
            }, null);
        }
    }
}
