/*
 * Lets the player pick extra condition in 10% steps and shows the resulting bar, percentage and
 * price. Setup reads the player's condition as a 0 to 1 fraction and clears the pending increment,
 * and Reset runs Setup again.
 */
using UnityEngine;
using UnityEngine.UI;
using Playground;

public class PlayerConditionPanel : MonoBehaviour 
{
	[SerializeField]
	private Text m_conditionPercentage;
	[SerializeField]
	private Button m_increaseButton;
	[SerializeField]
	private Text m_buttonText;
	[SerializeField]
	private Slider m_conditionBar;
	[SerializeField]
	private Image m_conditionBarColor;
	[SerializeField]
	private Button m_okButton;
	[SerializeField]
	private GameObject m_loadingOverlay;


	private PlayerInstance m_playerData;
	private float m_currentIncrement;

	public float EnergyToRecover{ get { return m_currentIncrement; } }

	public void Setup( PlayerInstance playerData )
	{
		m_playerData = playerData;
		m_currentIncrement = 0;
		m_conditionBar.value = m_playerData.Condition;
		m_conditionPercentage.text = string.Format( "{0}%", ( m_playerData.Condition * 100 ).ToString("0") );
		m_conditionBarColor.color = GameData.Instance.GetPlayerEnergyData( m_playerData.Condition ).Color;



		var newCost = (int)Mathf.CeilToInt( m_currentIncrement * 100 * GameData.Instance.ConditionRecoveryPrice );
		m_buttonText.text = newCost.ToString();
		// Confirming stays disabled until at least one step is chosen.
		m_okButton.interactable = false;


		RefreshIncreaseButton();
	}

	private void RefreshIncreaseButton()
	{
		m_increaseButton.interactable = m_playerData.Condition < 1 || (m_playerData.Condition+m_currentIncrement) < 1;
	}

	public void IncrementConditionRecovery()
	{
		// Each step adds 0.1 but never past full: at condition 0.85 the first click gives 0.1 and
		// the second 0.15. The cost is the ceiling of increment times 100 times the unit price.
		var increment = Mathf.Min( 1 - m_playerData.Condition, m_currentIncrement + 0.1f);
		var newCost = (int)Mathf.CeilToInt( increment * 100 * GameData.Instance.ConditionRecoveryPrice );
		m_buttonText.text = newCost.ToString();

		m_okButton.interactable = true;

		m_currentIncrement = increment;
		RefreshIncreaseButton();

		m_conditionPercentage.text = string.Format(" {0}%", ( (m_playerData.Condition+m_currentIncrement) * 100 ).ToString("0") );
		m_conditionBar.value = m_playerData.Condition + m_currentIncrement;
		// The bar color still follows the condition before the pending increment.
		m_conditionBarColor.color = GameData.Instance.GetPlayerEnergyData( m_playerData.Condition ).Color;
	}

	public void Reset()
	{
		Setup( m_playerData );
	}
}
