/*
 * Shows one server leaderboard, named by Init, and queries it afresh on every enable. A successful
 * reply replaces every row, and a row click requests that manager's profile before MainMenu opens
 * it.
 */
using System.Collections.Generic;
using Playground;
using Playground.App;
using UnityEngine;

// Lists the top of a server leaderboard each time it opens; tapping a row opens that manager's
// profile scene.
public class LeaderboardPanel : MonoBehaviour
{
	[SerializeField] private LeaderboardElement m_elementTemplate;
	[SerializeField] private Transform m_content;
	[SerializeField] private int m_numEntries = 50;

	private string m_leaderboard;
	private List<LeaderboardElement> m_elements = new List<LeaderboardElement>();

	public void Init(string leaderboard)
	{
		// Must be called before the panel is enabled, since OnEnable sends m_leaderboard with the
		// query.
		m_leaderboard = leaderboard;
	}

	// Ranks 1 to m_numEntries, the best first.
	void OnEnable()
	{
		Manager.Instance.ProtoLeaderboard.RequestLeaderboardQueryRank(m_leaderboard, false, false, 1, m_numEntries, OnEntitiesReceived);
	}

	private void OnEntitiesReceived(List<LeaderboardEntity> entities, Error err)
	{
		// On an error the old rows stay in place and only a popup is shown.
		if (err != Error.OK)
		{
			UIManager.Instance.ShowPopup("Error", err.ToString(), Popup.Mode.Ok);
			return;
		}

		foreach (LeaderboardElement element in m_elements)
			Destroy(element.gameObject);
		m_elements.Clear();

		foreach (LeaderboardEntity entity in entities)
		{
			LeaderboardElement element = Instantiate(m_elementTemplate);
			element.transform.SetParent(m_content, false);
			element.gameObject.SetActive(true);
			element.Init(entity);
			element.OnClickCallback = VisitProfile;
			m_elements.Add(element);
		}
	}

	private void VisitProfile(LeaderboardElement element)
	{
		// The entry's IKey identifies the manager for the profile request; the profile opens only
		// on success.
		User.Instance.RequestPlayerProfile(element.Entity.IKey, (error, profile) =>
		{
			if (error == null)
				MainMenu.Instance.VisitUserProfile(profile);
			else
				UIManager.Instance.ShowPopup("Error", error, Popup.Mode.Ok);
		});
	}
}
