/*
 * Keeps the panel in step with EventsManager through two hooks: the manager-wide update event and
 * each event's own values callback. Each hook calls Refresh, which rebuilds every row. A click is
 * routed by the row's state: prize rows claim, unjoined rows join after a currency check and a
 * confirm popup, and joined rows request a challenge and then load the Prematch scene. Each server
 * reply, success or error, ends in another Refresh or in a scene change.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;

// Lists the prizes to claim and the events that have not ended: join an event (paying its entry),
// play its matches once it has started, claim a prize.
public class EventsPanel : MonoBehaviour
{
	[SerializeField] private EventElement m_elementTemplate;
	[SerializeField] private Transform m_content;

	private List<EventElement> m_elements = new List<EventElement>();

	void OnEnable()
	{
		// Subscribed here and removed in OnDisable, so a hidden panel gets no rebuilds.
		EventsManager.Instance.OnEventsUpdated += Refresh;
		// Joined or not, games played, rank and size as the server has them now.
		foreach (EventInstance ev in EventsManager.Instance.Events.Values)
		{
			// Assigned rather than added, so it replaces any handler another screen set on the
			// event; OnDisable sets it back to null.
			ev.OnValuesUpdated = Refresh;
			ev.RefreshValues();
		}
		Refresh();
	}

	void OnDisable()
	{
		// With no EventsManager instance left there is nothing to unsubscribe from, and reading
		// Instance.Events would throw.
		if (EventsManager.Instance == null)
			return;
		EventsManager.Instance.OnEventsUpdated -= Refresh;
		foreach (EventInstance ev in EventsManager.Instance.Events.Values)
			ev.OnValuesUpdated = null;
	}

	public void Close()
	{
		gameObject.SetActive(false);
	}

	/// <summary>
	/// Destroys every old row before building new ones, so repeated updates never duplicate rows.
	/// Prizes come first, then only events that have not ended.
	/// </summary>
	private void Refresh()
	{
		foreach (EventElement element in m_elements)
			Destroy(element.gameObject);
		m_elements.Clear();

		foreach (EventInstance prize in EventsManager.Instance.Prizes.Values)
			AddElement(prize, true);

		foreach (EventInstance ev in EventsManager.Instance.Events.Values)
		{
			if (!ev.HasEnded)
				AddElement(ev, false);
		}
	}

	private void AddElement(EventInstance ev, bool isPrize)
	{
		// Each row is a clone of the template, switched on and parented without keeping world
		// position.
		EventElement element = Instantiate(m_elementTemplate);
		element.transform.SetParent(m_content, false);
		element.gameObject.SetActive(true);
		element.Init(ev, isPrize);
		element.OnClickCallback = OnElementClicked;
		m_elements.Add(element);
	}

	private void OnElementClicked(EventElement element)
	{
		EventInstance ev = element.Event;
		// The prize flag wins over the joined state; a joined event goes to Play, which makes its
		// own checks.
		if (element.IsPrize)
			ClaimPrize(ev);
		else if (!ev.HasJoined)
			Join(ev);
		else
			Play(ev);
	}

	private void ClaimPrize(EventInstance ev)
	{
		EventsManager.Instance.ClaimPrize(ev, (error) =>
		{
			if (error != null)
				UIManager.Instance.ShowPopup("Error", error, Popup.Mode.Ok);
			Refresh();
		});
	}

	private void Join(EventInstance ev)
	{
		if (!ev.CanJoin)
		{
			UIManager.Instance.ShowPopup(ev.Title, "This event is not open yet", Popup.Mode.Ok);
			return;
		}

		// Checked on the client before the popup, so a user short of currency never sees the
		// confirm step.
		if (!User.Instance.Inventory.HasEnoughCurrency(ev.Currency, ev.Price))
		{
			UIManager.Instance.ShowPopup("Not enough currency", "You don't have enough currency to join this event", Popup.Mode.Ok);
			return;
		}

		UIManager.Instance.ShowPopup(ev.Title, string.Format("Join this event for {0} {1}?", ev.Price, ev.Currency), Popup.Mode.ConfirmCancel, (popup) =>
		{
			// The confirm popup closes before the request, so errors show in a fresh popup.
			popup.Hide();
			ev.Join((error) =>
			{
				if (error != null)
					UIManager.Instance.ShowPopup("Error", error, Popup.Mode.Ok);
				Refresh();
			});
		});
	}

	private void Play(EventInstance ev)
	{
		// Playing needs a started event with games left: 5 of 5 played is refused, while 4 of 5
		// goes on.
		if (!ev.HasStarted || ev.GamesPlayed >= ev.NumGames)
		{
			UIManager.Instance.ShowPopup(ev.Title, ev.HasStarted ? "All the matches of this event are played" : "This event has not started yet", Popup.Mode.Ok);
			return;
		}

		// Input stays off until the challenge request answers, as for a league match.
		UIManager.Instance.EnableInput = false;
		MatchController.Instance.RequestChallenge(ev, (error) =>
		{
			// Input is restored before either branch, so a failed request leaves the screen
			// usable.
			UIManager.Instance.EnableInput = true;
			if (error == null)
			{
				SceneManager.LoadScene("Prematch");
				return;
			}
			UIManager.Instance.ShowPopup("Error", error, Popup.Mode.Ok);
		});
	}
}
