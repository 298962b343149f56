using System;
using SmartLocalization;
using UnityEngine;
using UnityEngine.UI;

// Upgrade tab of the player card: the cost and time of the next level, or while upgrading the time
// left and the hurry price. Its button is wired to the card's upgrade button handler.
public class PlayerUpgradePanel : MonoBehaviour
{
	[SerializeField] private Text m_cost;
	[SerializeField] private Text m_time;
	[SerializeField] private Image m_currencyIcon;
	[SerializeField] private Text m_buttonText;
	[SerializeField] private Button m_button;

	private PlayerInstance m_player;
	private bool m_finishingUpgrade;

	public void Setup(PlayerInstance player)
	{
		m_player = player;
		m_finishingUpgrade = false;

		// No upgrade data for the level means the player is at max level.
		var data = GameData.Instance.GetUpgradePlayerData(player.Category, player.Level);
		m_button.interactable = player.IsUpgrading || (data != null && player.IsUpgradable);

		if (player.IsUpgrading)
		{
			m_buttonText.text = LanguageManager.Instance.GetTextValue("ID_HURRY");
			m_currencyIcon.sprite = GameData.Instance.ShopData.GetCurrency(Currency.fury_points).Icon;
			UpdateUpgradingValues();
		}
		else
		{
			m_buttonText.text = LanguageManager.Instance.GetTextValue("ID_UPGRADE");
			m_currencyIcon.sprite = GameData.Instance.ShopData.GetCurrency(Currency.coins).Icon;
			m_cost.text = data != null ? data.upgradeCost.ToString() : string.Empty;
			m_time.text = data != null ? StringUtility.ConvertTime(TimeSpan.FromSeconds(data.upgradeTime)) : string.Empty;
		}
	}

	void Update()
	{
		if (m_player != null && m_player.IsUpgrading)
			UpdateUpgradingValues();
	}

	private void UpdateUpgradingValues()
	{
		m_time.text = StringUtility.ConvertTime(TimeSpan.FromSeconds(m_player.UpgradeTimeLeft));
		m_cost.text = GameData.Instance.GetFuryPointsPrice(m_player.UpgradeTimeLeft / 60f).ToString();

		// A finished timer asks the server once to complete the upgrade; a failure retries on the
		// next frame. Team.OnPlayerUpgraded then refreshes the card.
		if (!m_finishingUpgrade && m_player.UpgradeTimeLeft == 0)
		{
			m_finishingUpgrade = true;
			User.Instance.Team.FinishUpgrade(m_player, (error) =>
			{
				if (error != null)
					m_finishingUpgrade = false;
			});
		}
	}
}
