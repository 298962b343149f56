using System;
using Playground;
using UnityEngine;
using UnityEngine.UI;

// One leaderboard row: rank, manager name and score; a click asks to visit that manager.
public class LeaderboardElement : MonoBehaviour
{
	[SerializeField] private Text m_rank;
	[SerializeField] private Text m_name;
	[SerializeField] private Text m_score;

	public LeaderboardEntity Entity { get; private set; }
	public Action<LeaderboardElement> OnClickCallback;

	public void Init(LeaderboardEntity entity)
	{
		Entity = entity;
		m_rank.text = entity.Rank.ToString();
		m_name.text = entity.Name;
		m_score.text = entity.Score.ToString();
	}

	public void OnClick()
	{
		if (OnClickCallback != null)
			OnClickCallback(this);
	}
}
