/*
 * Fills a player card from a PlayerInstance and configures it for one of several modes. Each mode
 * decides which detail tabs start selected and which bottom bar, with which price, appears. Setup
 * must run first: it stores the player and mode, hides all bottom bars, applies the mode, then
 * calls UpdateValues for the header stats and shows the object. The button handlers only forward
 * the stored player to whichever callbacks listeners have assigned. In Transfer mode, each frame
 * rewrites a countdown built from the server clock's hour and minute fields.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using DG.Tweening;
using Playground;
using App = Playground.App;

public class PlayerCardPanel : MonoBehaviour 
{
	[SerializeField]
	private Text m_name;
	[SerializeField]
	private Text m_mainPosition;
	[SerializeField]
	private RawImage m_flag;
	[SerializeField]
	private Text m_tier;
	[SerializeField]
	private Text m_level;
	[SerializeField]
	private Text m_positions;
	[SerializeField]
	private Text m_attack;
	[SerializeField]
	private Slider m_attackSlider;
	[SerializeField]
	private Text m_defence;
	[SerializeField]
	private Slider m_defenceSlider;
	[SerializeField]
	private Text m_team;
	[SerializeField]
	private Text m_country;
	[SerializeField]
	private Text m_rating;
	[SerializeField]
	private Text m_averageForm;

	[SerializeField]
	private List<PlayerFormElement> m_formElements;
	[SerializeField]
	private PlayerConditionPanel m_conditionPanel;
	[SerializeField]
	private PlayerContractPanel m_contractPanel;
	[SerializeField]
	private PlayerFormPanel m_formPanel;
	[SerializeField]
	private PlayerUpgradePanel m_upgradePanel;

	[SerializeField]
	private List<Image> m_greyScaledElements;
	[SerializeField]
	private List<Text> m_greyScaledTexts;

	[SerializeField]
	private GameObject m_tabContainer;
	[SerializeField]
	private Toggle m_conditionToggle;
	[SerializeField]
	private Toggle m_formToggle;
	[SerializeField]
	private Toggle m_contractToggle;
	[SerializeField]
	private Toggle m_upgradeToggle;

	[SerializeField]
	private GameObject m_subBottomBar;

	[SerializeField]
	private GameObject m_buyBottomBar;

	[SerializeField]
	private GameObject m_transferBottomBar;

	[SerializeField]
	private Button m_sellButton;

	[SerializeField]
	private Button m_AddToTeamButton;

	[SerializeField]
	private Text m_transferPrice;

	[SerializeField]
	private Text m_transferTime;

	[SerializeField]
	private Text m_sellPlayer;

	[SerializeField]
	private Text m_sellPlayerSub;

	[SerializeField]
	private Button m_subButton;

	private Mode m_mode;

	private PlayerInstance m_player;
	public PlayerInstance PlayerInstance{ get{ return m_player; } }
	public System.Action OnSubstitute;
	public System.Action<PlayerInstance> OnSell;
	public System.Action<PlayerInstance> OnUpgrade;
	public System.Action<PlayerInstance> OnAddToTeam;
	public System.Action<PlayerInstance> OnTransfer;

	public bool EnableSell{ get { return m_sellButton.interactable; } set{ m_sellButton.interactable = value; } }
	public Button SubButton{ get{ return m_subButton; } }
	public Button AddToTeamButton{ get{ return m_AddToTeamButton; } }

	/// <summary>
	/// Sub-panels are set up here and again in UpdateValues; all three bottom bars are hidden first
	/// so only the mode's own bar stays visible.
	/// </summary>
	public void Setup( PlayerInstance tp, Mode mode = Mode.Default )
	{
		m_mode = mode;
		m_player = tp;

		m_conditionPanel.Setup( tp );
		m_formPanel.Setup( tp );
		m_contractPanel.Setup( tp );

		m_subBottomBar.SetActive( false );
		m_buyBottomBar.SetActive( false );
		m_transferBottomBar.SetActive( false );

		switch(mode)
		{
		case Mode.Default:
			m_tabContainer.SetActive( false );
			m_conditionToggle.isOn = false;
			m_formToggle.isOn = true;
			break;
		case Mode.TeamPlayer:
			m_tabContainer.SetActive( true );
			m_formToggle.isOn = false;
			m_upgradeToggle.isOn = false;
			m_contractToggle.isOn = false;
			// An upgrade whose time has run out opens on the upgrade tab; any other state opens on
			// the condition tab.
			if( m_player.IsUpgrading && m_player.UpgradeTimeLeft == 0 ){
				m_conditionToggle.isOn = false;
				m_upgradeToggle.isOn = true;
			}
			else{
				m_conditionToggle.isOn = true;
				m_upgradeToggle.isOn = false;
			}
			m_subBottomBar.SetActive( true );
			m_sellPlayerSub.text = m_player.CoinsSellValue.ToString();
			// Selling is offered only for reserve players that are not upgrading.
			m_sellButton.gameObject.SetActive( m_player.IsReserve && !m_player.IsUpgrading );
			m_upgradePanel.Setup( m_player );
			break;
		case Mode.InGame:
			m_tabContainer.SetActive( false );
			m_formToggle.isOn = true;
			m_conditionToggle.isOn = false;
			m_subBottomBar.SetActive( true );
			m_sellButton.gameObject.SetActive(false);
			break;
		case Mode.Buy:
			m_tabContainer.SetActive(false );
			m_conditionToggle.isOn = false;
			m_formToggle.isOn = true;
			m_buyBottomBar.SetActive( true );
			m_sellPlayer.text = m_player.CoinsSellValue.ToString();
			break;
		case Mode.Transfer:
			m_tabContainer.SetActive( false );
			m_conditionToggle.isOn = false;
			m_contractToggle.isOn = false;
			m_upgradeToggle.isOn = false;
			m_formToggle.isOn = true;
			m_transferBottomBar.SetActive( true );
			m_transferPrice.text = m_player.FP.ToString();
			// Calling Update directly fills the countdown text before the first frame renders.
			Update();
			break;
		}
		
		UpdateValues();
		gameObject.SetActive(true);
	}

	/// <summary>
	/// Rarity data found by the player's category supplies both the tier name and the tint for
	/// every listed image and text.
	/// </summary>
	public void UpdateValues()
	{
		var data = GameData.Instance.m_playersRarityData.Find( x => x.Rarity == m_player.Category );
		foreach( var e in m_greyScaledElements )
			e.color = data.Color;
		foreach( var e in m_greyScaledTexts )
			e.color = data.Color;

		m_tier.text = data.RarityName;
		m_positions.text = m_player.FormattedBestPositions;
		m_flag.texture = GameData.Instance.GetFlag( m_player.Nation );
		m_country.text = m_player.Nation;
		// Average form is the plain mean of the three recent ratings, e.g. 6, 7 and 8 give 7.00.
		var rating = ( m_player.Rating1+m_player.Rating2+m_player.Rating3)/3f;
		m_averageForm.text = rating.ToString("0.00");

		m_name.text = m_player.FullName;
		m_level.text = "L"+m_player.Level.ToString();
		m_mainPosition.text = GameData.Instance.GetPositionData( m_player.Position ).Name;

		m_attack.text = m_player.Attack.ToString("0.00");
		// Attack and defence are divided by ten for the sliders, so 7.5 sets a slider value of
		// 0.75.
		m_attackSlider.value = m_player.Attack/10;

		m_defence.text = m_player.Defense.ToString("0.00");
		m_defenceSlider.value = m_player.Defense/10;

		m_team.text = m_player.Club;
		m_rating.text = m_player.TeamRating.ToString("0.00");

		m_conditionPanel.Setup( m_player );
		m_contractPanel.Setup( m_player );
		m_upgradePanel.Setup( m_player );
	}

	/// <summary>
	/// Requests a target condition equal to the current one plus the amount chosen in the condition
	/// panel; the callback runs its steps whatever the success flag says.
	/// </summary>
	public void RecoverCondition()
	{
		User.Instance.Team.RecoverPlayerCondition( this.PlayerInstance.ID, this.PlayerInstance.Condition + m_conditionPanel.EnergyToRecover, ( bool success ) => {

			// The price is computed before UpdateValues, because that call re-runs the condition
			// panel's Setup, which sets EnergyToRecover back to zero.
			var price = (int)(m_conditionPanel.EnergyToRecover * GameData.Instance.ConditionRecoveryPrice);
			GameAnalyticsSDK.Events.GA_Resource.NewEvent( GameAnalyticsSDK.GAResourceFlowType.Sink, "fp", price, "condition", "recoverCondition" );

			UpdateValues();
			m_conditionPanel.Reset();
		});
	}

	/// <summary>
	/// Each click handler does nothing when no listener is assigned.
	/// </summary>
	public void OnSubClicked()
	{
		if( OnSubstitute != null )
			OnSubstitute();
	}

	public void OnSellClicked()
	{
		if( OnSell != null )
			OnSell( m_player );
	}

	public void OnUpgradeClicked()
	{
		if( OnUpgrade != null )
			OnUpgrade( m_player );
	}

	public void OnAddToTeamClicked()
	{
		if( OnAddToTeam != null )
			OnAddToTeam( m_player );
	}

	public void OnTransferClicked()
	{
		if( OnTransfer != null )
			OnTransfer( m_player );
	}

	/// <summary>
	/// Server time becomes a TimeSpan of milliseconds, so Hours, Minutes and Seconds are its
	/// hour-of-day, minute and second fields. At 21:15:30 hoursLeft is 2 and the text reads 02h44m;
	/// in the last hour, at 23:10:05, it switches to 49m54s.
	/// </summary>
	private void Update()
	{
		if( m_mode == Mode.Transfer )
		{
			var serverTime = TimeSpan.FromMilliseconds( App.Manager.ServerNowUtc );
			var hoursLeft = 23 - serverTime.Hours;
			var timeText = string.Empty;
			if( hoursLeft > 0 )
				timeText = string.Format("{0:D2}h{1:D2}m", hoursLeft, 59 - serverTime.Minutes );
			else
				timeText = string.Format("{0:D2}m{1:D2}s", 59 - serverTime.Minutes, 59 - serverTime.Seconds );
			m_transferTime.text = timeText;
		}
	}

	/// <summary>
	/// Bar-style form entry: Setup collapses the bar and reflection to zero height and picks the
	/// positive or negative color, and Show grows them in proportion to the rating divided by ten.
	/// </summary>
	[Serializable]
	public class PlayerFormElement
	{
		[SerializeField]
		private Image m_bar;
		[SerializeField]
		private Image m_reflection;
		[SerializeField]
		private Text m_formValue;
		[SerializeField]
		private float m_minSize;
		[SerializeField]
		private float m_maxSize;
		[SerializeField]
		private float m_reflectionMaxSize;
		[SerializeField]
		private Color m_positiveColor;
		[SerializeField]
		private Color m_negativeColor;

		private float m_rating;
		private bool m_isShown;

		public void Setup( float rating, bool ratingPositive )
		{
			m_rating = rating;
			m_reflection.color = ratingPositive ? m_positiveColor : m_negativeColor;
			m_bar.color = ratingPositive ? m_positiveColor : m_negativeColor;

			m_formValue.text = "0.00";
			var rtTransform = m_bar.GetComponent<RectTransform>();
			rtTransform.sizeDelta = new Vector2( rtTransform.sizeDelta.x, 0 );
			rtTransform = m_reflection.GetComponent<RectTransform>();
			rtTransform.sizeDelta = new Vector2( rtTransform.sizeDelta.x, 0 );

			m_isShown = false;
		}

		public void Show()
		{
			// The m_isShown flag makes Show play once per Setup, so repeat calls leave running
			// tweens alone.
			if( m_isShown )
				return;
			
			m_isShown = true;

			var rtTransform = m_bar.GetComponent<RectTransform>();
			// Target height is max size times rating over ten, e.g. a max of 200 and a rating of
			// 7.5 give 150.
			rtTransform.DOSizeDelta( new Vector2(rtTransform.sizeDelta.x, m_maxSize * (m_rating/10) ), 0.5f );
			rtTransform = m_reflection.GetComponent<RectTransform>();
			rtTransform.DOSizeDelta( new Vector2(rtTransform.sizeDelta.x, m_reflectionMaxSize * (m_rating/10) ), 0.5f );

			// The label counts up from 0 to the rating over the same half second as the bars.
			DOTween.To( value => {
				m_formValue.text = value.ToString("0.00");
			}, 0, m_rating, 0.5f );
		}
	}

	/// <summary>
	/// Selects which tabs, default tab and bottom bar Setup presents.
	/// </summary>
	public enum Mode
	{
		Default,
		TeamPlayer,
		Buy,
		InGame,
		Transfer
	}
}
