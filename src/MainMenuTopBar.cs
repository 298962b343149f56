/*
 * Shows the user's coins, CP, FP and XP level in the top bar and animates currency changes. The
 * last shown values live in static fields, so they outlast any single instance. Awake displays
 * those values, and Update tweens each counter from the old value to the new one whenever
 * User.Instance differs.
 */
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;

public class MainMenuTopBar : MonoBehaviour 
{
	
	[SerializeField] private Text m_coinsText;
	[SerializeField] private Text m_cpText;
	[SerializeField] private Text m_fpText;
	[SerializeField] private Text m_xpLevel;
	[SerializeField] private Slider m_xpBarSlider;
	[SerializeField] private RawImage m_levelStatus;
	[SerializeField] private bool m_enableAutoCounter = true;

	public bool EnableAutoCounter
	{
		get{return m_enableAutoCounter;}
		set{m_enableAutoCounter = value;}
	}

	//Fields
	#region FIELDS

	static int	s_currentUserCoins = -1;
	/// <summary>
	/// A value of -1 marks a value not yet read; Awake fills it from User.Instance once.
	/// </summary>
	static int	s_currentUserFP = -1;
	static int	s_currentUserCP = -1;
	static int	s_currentUserXP = -1;

	#endregion


	// Use this for initialization
	void Awake () 
	{
		if(s_currentUserCoins == -1)
		{
			s_currentUserCoins = User.Instance.Coins;
		}

		m_coinsText.text = s_currentUserCoins.ToString();

		if(s_currentUserFP == -1)
		{
			s_currentUserFP = User.Instance.FP;
		}

		m_fpText.text = s_currentUserFP.ToString();

		if(s_currentUserCP == -1)
		{
			s_currentUserCP = User.Instance.CP;
		}

		m_cpText.text = s_currentUserCP.ToString();
		
		if(s_currentUserXP == -1)
		{
			s_currentUserXP = User.Instance.XP;
		}

		UpdateXP();
	}

	public void UpdateXP()
	{
		m_xpLevel.text = User.Instance.XPLevel.ToString();

		if(m_xpBarSlider != null)
		{
			// The slider and the status icon are optional and are skipped when unassigned.
			m_xpBarSlider.value = GameData.Instance.GetNormalizedValueForNextLEvel(User.Instance.XPLevel, User.Instance.XP);
		}

		if(m_levelStatus != null)
		{
			m_levelStatus.texture = GameData.Instance.GetPlayerStatusData(User.Instance.XPLevel).Icon;
		}
	}
	
	// Update is called once per frame
	void Update () 
	{
		// Counters freeze while auto counting is off, while offline, or while inventory data is
		// missing. A pending change animates once these checks pass.
		if(!EnableAutoCounter || !Playground.App.Manager.IsOnline || !Playground.Extension.Inventory.hasData)
			return;
		
		if(s_currentUserCoins != User.Instance.Coins)
		{
			int oldVal = s_currentUserCoins;
			s_currentUserCoins = User.Instance.Coins;
			// Tweens over one second with a cubic ease-in, showing each step truncated to an int.
			DOTween.To(delegate(float value) {
				m_coinsText.text = ((int)value).ToString();
			}, oldVal, s_currentUserCoins, 1f).SetEase(Ease.InCubic);
		}

		if(s_currentUserFP != User.Instance.FP)
		{
			int oldVal = s_currentUserFP;
			s_currentUserFP = User.Instance.FP;
			DOTween.To(delegate(float value) {
				m_fpText.text = ((int)value).ToString();
			}, oldVal, s_currentUserFP, 1f).SetEase(Ease.InCubic);
		}

		if(s_currentUserCP != User.Instance.CP)
		{
			int oldVal = s_currentUserCP;
			s_currentUserCP = User.Instance.CP;
			DOTween.To(delegate(float value) {
				m_cpText.text = ((int)value).ToString();
			}, oldVal, s_currentUserCP, 1f).SetEase(Ease.InCubic);
		}

		if(s_currentUserXP != User.Instance.XP)
		{
			s_currentUserXP = User.Instance.XP;
			// XP is not tweened; the level, bar and icon are redrawn at once.
			UpdateXP();
		}
	}

	public void ShowShop()
	{
		if(MainMenu.Instance != null)
		{
			MainMenu.Instance.TogglePanel(NavBarTab.Shop);
		}
	}
}
