/*
 * Init stores the card and team, sets the end at the current game minute plus the card's Duration
 * and calls OnStart, so it must run before the first Update. Each frame then calls OnUpdate until
 * GameMinutes reaches the end, when IsFinished is set and OnFinish runs once. Subclasses hook in
 * through these methods and GetAffectedPlayers.
 */
using UnityEngine;
using System.Collections.Generic;

// Runs a played tactical card for its minutes of match time; the affected players are highlighted meanwhile.
public class TacticalCardLogic : MonoBehaviour
{
	protected TeamEntity m_team;
	private TacticalCard m_tacticalCard;
	private float m_endMinutes;

	public TeamEntity Team { get { return m_team; } }
	public TacticalCard TacticalCard { get { return m_tacticalCard; } }
	public bool IsFinished { get; private set; }

	public void Init(TacticalCard card, TeamEntity team)
	{
		m_tacticalCard = card;
		m_team = team;
		// Example: a card with Duration 10 played at minute 60 ends on the first frame at which
		// GameMinutes is 70 or more.
		m_endMinutes = Simulation.Instance.GameMinutes + card.Duration;
		OnStart();
	}

	void Update()
	{
		if (IsFinished)
			return;

		if (Simulation.Instance.GameMinutes >= m_endMinutes)
		{
			IsFinished = true;
			OnFinish();
		}
		else
		{
			OnUpdate();
		}
	}

	protected virtual List<PlayerEntity> GetAffectedPlayers()
	{
		return m_team.Players;
	}

	protected virtual void OnStart()
	{
		foreach (PlayerEntity player in GetAffectedPlayers())
			player.ShowHighilight = true;
	}

	protected virtual void OnUpdate()
	{
	}

	protected virtual void OnFinish()
	{
		foreach (PlayerEntity player in GetAffectedPlayers())
			player.ShowHighilight = false;
	}
}
