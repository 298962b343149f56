/*
 * Animates one navigation toggle between a resting look and a raised look. Raised moves the icon
 * up by m_offsetY and scales it to m_scale with a bounce, and grows and lifts the label. Resting
 * returns the icon to the origin at unit scale and shrinks the label almost to nothing. Every new
 * animation first completes the four stored tweens, so two never run on the same property.
 */
using System;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

public class NavBarToggle : MonoBehaviour 
{
	[SerializeField]
	private NavBarTab m_tab;
	[SerializeField]
	private Toggle			m_toggle;
	[SerializeField]
	private RectTransform	m_icon;
	[SerializeField]
	private RectTransform	m_text;
	[SerializeField]
	private float 			m_offsetY;
	[SerializeField]
	private float			m_scale;
	[SerializeField]
	private float 			m_textOffsetY;

	private DG.Tweening.Tweener m_tweenerPosition;
	private DG.Tweening.Tweener m_tweenerScale;
	private DG.Tweening.Tweener m_tweenerText;
	private DG.Tweening.Tweener m_tweenerTextPosition;

	public System.Action<NavBarToggle> OnToggled;

	public NavBarTab Tab{ get{ return m_tab; } }
	public bool IsOn{ get{ return m_toggle.isOn; } set{ m_toggle.isOn = value; } }


	/// <summary>
	/// Starts each instance in the resting look unless its Toggle is already on.
	/// </summary>
	private void Awake()
	{
		Toggle( false );	
	}

	private void Update()
	{
	}

	/// <summary>
	/// Places the icon in the raised pose at once, with no tween.
	/// </summary>
	public void Init()
	{
		m_icon.localScale = new Vector3( m_scale, m_scale, 1 );
		m_icon.anchoredPosition = new Vector2( 0, m_offsetY );
	}

	/// <summary>
	/// The argument is not read: only the Toggle's own state decides whether to animate to rest,
	/// and OnToggled is raised either way.
	/// </summary>
	public void Toggle( bool toggled )
	{
		if( !IsOn )
		{
			CompleteTweener();

			var iconPosition = Vector2.zero;
			var iconScale = Vector3.one;

			m_tweenerPosition = m_icon.DOAnchorPos( iconPosition, 0.5f ).SetEase( DG.Tweening.Ease.OutBounce );
			m_tweenerScale = m_icon.DOScale( iconScale, 0.5f ).SetEase( DG.Tweening.Ease.OutBounce );

			m_tweenerText = m_text.DOScale( new Vector3( 0.01f, 0.01f, 1 ), 0.5f ).SetEase( DG.Tweening.Ease.OutQuint );
			m_tweenerTextPosition = m_text.DOAnchorPos( new Vector2( 0f, 0f ), 0.5f ).SetEase( DG.Tweening.Ease.OutQuint );
		}

		if( OnToggled != null )
			OnToggled( this );
	}

	public void DoTransitionOn()
	{
		CompleteTweener();

		m_tweenerPosition = m_icon.DOAnchorPos( new Vector2( 0, m_offsetY ) , 0.5f ).SetEase( DG.Tweening.Ease.OutBounce );
		m_tweenerScale = m_icon.DOScale( new Vector3( m_scale, m_scale, 1 ), 0.5f ).SetEase( DG.Tweening.Ease.OutBounce );

		// The label takes a full second to grow, twice as long as the other tweens.
		m_tweenerText = m_text.DOScale( Vector3.one, 1f ).SetEase( DG.Tweening.Ease.OutQuint );
		m_tweenerTextPosition = m_text.DOAnchorPos( new Vector2( 0f, m_textOffsetY ), 0.5f );
	}

	private void CompleteTweener()
	{
		if( m_tweenerPosition != null )
			m_tweenerPosition.Complete();
		
		if( m_tweenerScale != null )
			m_tweenerScale.Complete();

		if( m_tweenerText != null )
			m_tweenerText.Complete();

		if( m_tweenerTextPosition != null )
			m_tweenerTextPosition.Complete();
	}
}
