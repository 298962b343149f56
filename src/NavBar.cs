/*
 * Slides a cursor along a row of toggles to whichever toggle in the group turns on, then starts
 * that toggle's own raise animation once the moving cursor enters its rectangle.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;

public class NavBar : MonoBehaviour 
{
	[SerializeField]
	private RectTransform m_cursor;
	[SerializeField]
	private ToggleGroup m_toggleGroup;
	[SerializeField]
	private List<NavBarToggle> m_toggles;

	private Tweener 		m_tweener;
	private Toggle			m_currentToggle;

	public List<NavBarToggle> Toggles{ get{ return m_toggles; } }


	public void OnElementToggled( bool on )
	{
		if( on )
		{
			var it = m_toggleGroup.ActiveToggles().GetEnumerator();
			// Only the first active toggle is read, and picking the toggle that is already current
			// does nothing.
			if( it.MoveNext() && it.Current != m_currentToggle )
			{
				m_currentToggle = it.Current;
				var rectTransform = it.Current.GetComponent<RectTransform>();
				var toggledPosition = rectTransform.position;
				if( m_tweener != null )
					m_tweener.Complete();
				
				// Each tween captures its own flag, so the toggle's DoTransitionOn fires only on
				// the first frame the cursor lies inside its rect while it is still on.
				bool doTransition = true;
				m_tweener = m_cursor.DOMoveX( toggledPosition.x, 0.5f );
				m_tweener.OnUpdate( () => {
					if( doTransition && rectTransform.GetComponent<Toggle>().isOn )
					{
						if( RectTransformUtility.RectangleContainsScreenPoint( rectTransform, new Vector2( m_cursor.position.x, m_cursor.position.y ) ) )
						{
							doTransition = false;
							rectTransform.GetComponent<NavBarToggle>().DoTransitionOn();
						}
					}
				});
			}
		}
	}
}
