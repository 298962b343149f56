/*
 * Builds and maintains the coach building screen: one row per coach, the building's level and slot
 * count, and the controls for upgrading the building. Rows are created once on wake, and the panel
 * values are rebuilt on enable and after each successful hire, upgrade, hurry or finished upgrade.
 * While an upgrade runs, Update polls every frame to keep the countdown and hurry price live and
 * to request completion when the time left reaches zero. The public actions let outside code react
 * to upgrades, popups and panel toggling.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SmartLocalization;
using UnityEngine;
using UnityEngine.UI;

public class CoachBuildingPanel : MonoBehaviour
{
	[SerializeField] private Text m_level = null;
	[SerializeField] private Text m_maxCoaches = null;

	[SerializeField] private Text m_levelUpgrade = null;
	[SerializeField] private Text m_maxCoachesUpgrade = null;
	[SerializeField] private Text m_levelRequiredUpgrade = null;
	[SerializeField] private Text m_costUpgrade = null;
	[SerializeField] private Text m_buttonTextUpgrade = null;
	[SerializeField] private Button m_buttonUpgrade = null;
	[SerializeField] private Text m_timeLeftUpgrade = null;
	[SerializeField] private GameObject m_bottomBar = null;

	[SerializeField] private Image m_currencyIcon = null;

	[SerializeField] private CoachElement m_coachElementTemplate = null;
	[SerializeField] private Transform m_coachContainer = null;

	[SerializeField] private BuildingUpgradePopup m_upgradePopup = null;

	[SerializeField] private GameObject m_newCoach = null;

	[SerializeField] private GameObject m_hireCoachBanner = null;
	[SerializeField] private GameObject m_upgradeCoachBanner = null;

	[SerializeField] private GameObject m_finishUpgradeFX = null;

	[SerializeField] private Button m_upgradeButton = null;
	
	[SerializeField] private Toggle m_coachToggle = null;

	private bool m_finishingUpgrade;
	private List<CoachElement> m_coachElements = new List<CoachElement>();

	public Button UpgradeButton
	{
		get
		{
			return m_upgradeButton;
		}
	}

	public BuildingUpgradePopup BuildingUpgradePopup
	{
		get
		{
			return m_upgradePopup;
		}
	}

	public Toggle CoachToggle
	{
		get
		{
			return m_coachToggle;
		}
	}

	/// <summary>
	/// Listeners outside the panel; each is invoked only when non-null, after its action succeeds
	/// or when the popup opens.
	/// </summary>
	public Action OnCoachBuildingUpgraded = null;
	public Action OnCoachBuildingBeginUpgrade = null;
	public Action OnCoachBuildingUpgradePopupShow = null;
	public Action OnCoachPanelToggled = null;

	public List<CoachElement> CoachElements
	{
		get
		{
			return m_coachElements;
		}
	}
	
	private void Awake()
	{
		// Rows are built once with the highest coach level first; negating the level turns
		// OrderBy's ascending sort into a descending one.
		List<Coach> coaches = User.Instance.Coaches.OrderBy(x => -x.Level).ToList();
		foreach (Coach coach in coaches)
		{
			var coachElement = Instantiate(m_coachElementTemplate);
			coachElement.transform.SetParent(m_coachContainer);
			coachElement.transform.localScale = Vector3.one;
			coachElement.transform.localPosition = Vector3.one;

			coachElement.Init(coach, User.Instance.CoachBuilding.HasAvailableCoaches);
			coachElement.gameObject.SetActive(true);
			// UnlockCoach receives the clicked row back, so one handler serves every row.
			coachElement.OnUnlockCoach += UnlockCoach;

			m_coachElements.Add(coachElement);
		}
		
	}

	/// <summary>
	/// Values are rebuilt each time the panel is shown, so levels and costs that changed while it
	/// was hidden appear current.
	/// </summary>
	private void OnEnable()
	{
		RefreshCoachBuildingValues();
		UpdateHireCoachBanner();
	}
	
	private void UpdateHireCoachBanner()
	{
		// Both banners are moved to the end first, so that placing one at the index of the first
		// locked row in m_coachElements leaves the other after all rows.
		m_hireCoachBanner.transform.SetAsLastSibling();
		m_upgradeCoachBanner.transform.SetAsLastSibling();
		int index = m_coachElements.FindIndex(x =>
		{
			return !x.Coach.IsUnlocked;
		});
		
		// The hire banner shows while a slot is free; otherwise the upgrade banner shows.
		if (User.Instance.CoachBuilding.HasAvailableCoaches)
		{
			m_hireCoachBanner.transform.SetSiblingIndex(index);
			m_hireCoachBanner.SetActive(true);
			m_upgradeCoachBanner.SetActive(false);
		}
		else
		{
			m_upgradeCoachBanner.transform.SetSiblingIndex(index);
			m_hireCoachBanner.SetActive(false);
			m_upgradeCoachBanner.SetActive(true);
		}
	}

	private void UnlockCoach(CoachElement element)
	{
		// The row is refreshed only when the error is null; a failed hire leaves the panel
		// untouched.
		element.Coach.Hire((error) =>
		{
			if (error == null)
			{
				element.RefreshValues(User.Instance.CoachBuilding.HasAvailableCoaches);
				element.ToggleExpand.isOn = true;

				// After the hire, the rows are re-sorted with the highest level first and given
				// sibling indices 0, 1, 2 and so on. The display order then matches the list again
				// before the banner is placed.
				m_coachElements = m_coachElements.OrderBy(x => -x.Coach.Level).ToList();
				int index = 0;
				foreach (CoachElement x in m_coachElements)
				{
					x.transform.SetSiblingIndex(index++);
				}
				
				m_newCoach.SetActive(User.Instance.CoachBuilding.HasAvailableCoaches);
				UpdateHireCoachBanner();
			}
		});
	}

	private void RefreshCoachBuildingValues()
	{
		string level = LanguageManager.Instance.GetTextValue("ID_BUILDING_LEVEL");
		m_level.text = string.Format(level, User.Instance.CoachBuilding.Level.ToString());
		m_maxCoaches.text = User.Instance.CoachBuilding.MaxCoaches.ToString();

		// Coins are the default upgrade currency; the icon switches to fury points below while an
		// upgrade is running.
		m_currencyIcon.sprite = GameData.Instance.ShopData.GetCurrency(Currency.coins).Icon;

		// Data for the next level; null means there is none, so the else branch shows the
		// maximum-level state.
		CoachBuildingDBData upgradeData = GameData.Instance.GetCoachBuildingDBData(User.Instance.CoachBuilding.Level + 1);
		if (upgradeData != null)
		{
			// Shows the slots gained: with numCoaches 5 at the next level and NumCoaches 3, the
			// label reads "+2".
			m_maxCoachesUpgrade.text = string.Format("+{0}", upgradeData.numCoaches - User.Instance.CoachBuilding.NumCoaches);

			// The upgrade button works only once the stadium has reached the next level's
			// min_stadium; otherwise the required level is shown.
			if (User.Instance.Stadium.Level >= upgradeData.min_stadium)
            {
                m_buttonUpgrade.interactable = true;
                m_levelRequiredUpgrade.transform.parent.gameObject.SetActive(false);
            }
            else
            {
                m_buttonUpgrade.interactable = false;
                m_levelRequiredUpgrade.transform.parent.gameObject.SetActive(true);
                string requiredReference = LanguageManager.Instance.GetTextValue("ID_COACH_LVL_REQUIRED");
                m_levelRequiredUpgrade.text = string.Format(requiredReference, upgradeData.min_stadium);
            }

			level = LanguageManager.Instance.GetTextValue("ID_UPGRADE_LEVEL");
			m_levelUpgrade.text = string.Format(level, upgradeData.level);

			// During an upgrade the button hurries it, so the time left and the price come from
			// the running upgrade instead of the table.
			if (User.Instance.CoachBuilding.IsUpgrading)
			{
				m_currencyIcon.sprite = GameData.Instance.ShopData.GetCurrency(Currency.fury_points).Icon;

				m_buttonTextUpgrade.text = LanguageManager.Instance.GetTextValue("ID_HURRY");

				UpdateUpgradingValues();
			}
			else
			{
				m_buttonTextUpgrade.text = LanguageManager.Instance.GetTextValue("ID_UPGRADE");

				// When idle, the label shows the next level's full build time and coin cost.
				TimeSpan ts = TimeSpan.FromSeconds(upgradeData.buildTime);
				m_timeLeftUpgrade.text = StringUtility.ConvertTime(ts);
				m_costUpgrade.text = upgradeData.buildCost.ToString();
			}
		}
		else
		{
			m_levelRequiredUpgrade.transform.parent.gameObject.SetActive(false);
			m_maxCoachesUpgrade.text = string.Empty;
			m_levelUpgrade.text = "Maximum level reached";

			// At the top level the whole bottom bar is hidden.
			m_bottomBar.SetActive(false);
		}

		m_newCoach.SetActive(User.Instance.CoachBuilding.HasAvailableCoaches);
	}

	private void UpdateUpgradingValues()
	{
		CoachBuildingDBData upgradeData = GameData.Instance.GetCoachBuildingDBData(User.Instance.CoachBuilding.Level + 1);

		// Time left is in seconds and the hurry price is asked for in minutes, so 150 seconds left
		// is priced as 2.5.
		TimeSpan ts = TimeSpan.FromSeconds(User.Instance.CoachBuilding.UpgradeTimeLeft);
		m_timeLeftUpgrade.text = StringUtility.ConvertTime(ts);

		// A building that is not yet built hurries for free, which matches HurryUpgrade skipping
		// its confirmation in that case.
		m_costUpgrade.text = User.Instance.CoachBuilding.IsBuilt ? GameData.Instance.GetFuryPointsPrice(User.Instance.CoachBuilding.UpgradeTimeLeft / 60f).ToString() : "FREE";

		// The flag stops repeated FinishUpgrade requests from per-frame Update calls while one is
		// pending; it is cleared when the request completes so a failed one can be retried.
		if (!m_finishingUpgrade && User.Instance.CoachBuilding.UpgradeTimeLeft == 0)
		{
			m_finishingUpgrade = true;

			User.Instance.CoachBuilding.FinishUpgrade(sucess =>
			{
				if (!sucess)
				{
					m_finishingUpgrade = false;
				}
				else
				{
					// On success the panel runs the same refresh as a hurry: the slot badge, the
					// effect, the banners and the values, then OnCoachBuildingUpgraded.
					m_finishingUpgrade = false;
					m_newCoach.SetActive(User.Instance.CoachBuilding.HasAvailableCoaches);

					Instantiate(m_finishUpgradeFX);

					UpdateHireCoachBanner();
					RefreshCoachBuildingValues();
					if (OnCoachBuildingUpgraded != null)
					{
						OnCoachBuildingUpgraded();
					}
				}
			});
		}
	}

	/// <summary>
	/// Ends the running upgrade early. An unbuilt building goes straight to the request, while a
	/// built one asks for confirmation first. Every success path refreshes the panel the same way,
	/// and an error string is shown in a popup.
	/// </summary>
	public void HurryUpgrade()
	{
		if (!User.Instance.CoachBuilding.IsBuilt)
		{
			User.Instance.CoachBuilding.HurryUpgrade(error =>
			{
				if (error != null)
				{
					UIManager.Instance.ShowPopup("Error", error, Popup.Mode.Ok);
				}
				else
				{
					m_newCoach.SetActive(User.Instance.CoachBuilding.HasAvailableCoaches);

					Instantiate(m_finishUpgradeFX);

					UpdateHireCoachBanner();
					RefreshCoachBuildingValues();
					if (OnCoachBuildingUpgraded != null)
					{
						OnCoachBuildingUpgraded();
					}
				}
			});
		}
		else
		{
			UIManager.Instance.ShowPopup(LanguageManager.Instance.GetTextValue("ID_POPUP_HURRY_TITLE"), LanguageManager.Instance.GetTextValue("ID_POPUP_HURRY_DESC"), Popup.Mode.ConfirmCancel, popup =>
			{
				popup.Hide();

				User.Instance.CoachBuilding.HurryUpgrade(error =>
				{
					if (error != null)
					{
						UIManager.Instance.ShowPopup("Error", error, Popup.Mode.Ok);
					}
					else
					{
						m_newCoach.SetActive(User.Instance.CoachBuilding.HasAvailableCoaches);

						Instantiate(m_finishUpgradeFX);

						UpdateHireCoachBanner();
						RefreshCoachBuildingValues();
						if (OnCoachBuildingUpgraded != null)
						{
							OnCoachBuildingUpgraded();
						}
					}
				});
			});
		}
	}

	/// <summary>
	/// Polled every frame only while upgrading, so the countdown stays live and completion is
	/// detected when the time left reaches 0.
	/// </summary>
	private void Update()
	{
		if (User.Instance.CoachBuilding.IsUpgrading)
		{
			UpdateUpgradingValues();
		}
	}

	/// <summary>
	/// The same button starts an upgrade or, while one runs, hurries it. Starting shows the popup
	/// with the next level's time, cost and prefab; the request is sent only on confirm, and
	/// OnCoachBuildingBeginUpgrade fires only if it succeeds.
	/// </summary>
	public void Upgrade()
	{
		if (User.Instance.CoachBuilding.IsUpgrading)
		{
			HurryUpgrade();
		}
		else
		{
			CoachBuildingDBData upgradeData = GameData.Instance.GetCoachBuildingDBData(User.Instance.CoachBuilding.Level + 1);
			CoachBuildingData data = GameData.Instance.GetCoachBuildingData(User.Instance.CoachBuilding.Level + 1);

			TimeSpan ts = TimeSpan.FromSeconds(upgradeData.buildTime);
			m_upgradePopup.Show(false, upgradeData.level, ts, upgradeData.buildCost, data.Prefab, () =>
				{
					m_upgradePopup.Close();
					User.Instance.CoachBuilding.Upgrade(error =>
						{
							if (error != null)
							{
								UIManager.Instance.ShowPopup("Error", error, Popup.Mode.Ok);
							}
							else
							{
								RefreshCoachBuildingValues();

								if (OnCoachBuildingBeginUpgrade != null)
								{
									OnCoachBuildingBeginUpgrade();
								}
							}
						});
				});

			// Raised as soon as the popup opens, before the player confirms or cancels.
			if (OnCoachBuildingUpgradePopupShow != null)
			{
				OnCoachBuildingUpgradePopupShow();
			}
		}
	}

	public void OnCoachToggled(bool on)
	{
		// Only switching on refreshes every row with the current slot availability and logs the
		// screen view; switching off does nothing.
		if (on)
		{
			foreach (CoachElement coachElement in m_coachElements)
			{
				coachElement.RefreshValues(User.Instance.CoachBuilding.HasAvailableCoaches);
			}

			AppController.Instance.googleAnalyticsV4.LogScreen("CoachScreen");

			if (OnCoachPanelToggled != null)
			{
				OnCoachPanelToggled();
			}
		}
	}
}
