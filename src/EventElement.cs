/*
 * Fills one row from an EventInstance and reports its button click. The caller's isPrize flag,
 * then the event's joined state, choose which of three status and button texts appear. The panel
 * reads Event and IsPrize back in the click callback to pick the action, so both must be set
 * before any click.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

// One row of the events panel: an event to join or play, or an ended event's prize to claim.
public class EventElement : MonoBehaviour
{
	[SerializeField] private Text m_title;
	[SerializeField] private Image m_icon;
	[SerializeField] private Text m_status;
	[SerializeField] private Text m_buttonText;

	public EventInstance Event { get; private set; }
	public bool IsPrize { get; private set; }
	public Action<EventElement> OnClickCallback;

	public void Init(EventInstance ev, bool isPrize)
	{
		Event = ev;
		IsPrize = isPrize;
		m_title.text = ev.Title;
		m_icon.sprite = ev.Icon;

		if (isPrize)
		{
			// A prize row shows the final standing: the localized rank over the player count.
			m_status.text = string.Format("{0} / {1}", StringUtility.GetLocalizedRank(ev.Rank), ev.NumPlayers);
			m_buttonText.text = "Claim";
		}
		else if (ev.HasJoined)
		{
			// A joined event shows progress first, for example 2/5 games, then the rank over the
			// player count.
			m_status.text = string.Format("{0}/{1}  {2} / {3}", ev.GamesPlayed, ev.NumGames, StringUtility.GetLocalizedRank(ev.Rank), ev.NumPlayers);
			m_buttonText.text = "Play";
		}
		else
		{
			// Not joined yet: the entry price and the currency's enum name, for example "100
			// coins".
			m_status.text = string.Format("{0} {1}", ev.Price, ev.Currency);
			m_buttonText.text = "Join";
		}
	}

	public void OnClick()
	{
		if (OnClickCallback != null)
			OnClickCallback(this);
	}
}
