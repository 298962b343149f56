/*
 * Shows three recent form ratings with their dates. Setup stores each rating and clears its label,
 * and enabling the panel animates the label and slider from zero, at most once per Setup.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using DG.Tweening;

public class PlayerFormPanel : MonoBehaviour
{
	[SerializeField]
	private List<PlayerFormElement> m_formElements;

	public void Setup( PlayerInstance tp )
	{
		m_formElements[0].Setup( tp.Rating1, tp.Rating1Date );
		m_formElements[1].Setup( tp.Rating2, tp.Rating2Date );
		m_formElements[2].Setup( tp.Rating3, tp.Rating3Date );
	}

	private void OnEnable()
	{
		m_formElements[0].Show();
		m_formElements[1].Show();
		m_formElements[2].Show();
	}

	[System.Serializable]
	public class PlayerFormElement
	{
		[SerializeField]
		private Text m_formValue;
		[SerializeField]
		private Text m_date;
		[SerializeField]
		private Slider m_slider;

		private float m_rating;
		private bool m_isShown;

        public void Setup( float rating, string date )
		{
			m_rating = rating;
			m_date.text = date;
			m_formValue.text = "0.00";
			m_isShown = false;
		}

		public void Show()
		{
			if( m_isShown )
				return;
			
			m_isShown = true;

			DOTween.To( value => {
				m_formValue.text = value.ToString("0.00");
			}, 0, m_rating, 0.5f );
            m_slider.value = 0;
			// The slider gets the rating divided by ten, so 7.5 drives it to 0.75 over half a
			// second.
			m_slider.DOValue( m_rating / 10f, 0.5f );
		}
	}
}
