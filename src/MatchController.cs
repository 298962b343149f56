using System;
using System.Collections.Generic;
using MsgPack;
using Newtonsoft.Json;
using Playground;
using Playground.App;
using UnityEngine;

/// <summary>
/// The current match: the teams, the cards of both sides and the goal timeline. The server keeps
/// the match in the "session" property; every match request re-reads it, since the goal timeline
/// is the server's and changes with each card played.
/// </summary>
public class MatchController
{
	private static MatchController s_instance;
	public static MatchController Instance
	{
		get
		{
			if (s_instance == null)
				s_instance = new MatchController();

			return s_instance;
		}
	}

	private Team m_team;
	private Team m_opponent;
	private string m_opponentName;
	private EventInstance m_event;
	private List<GoalEvent> m_goals = new List<GoalEvent>();
	private List<TacticalCard> m_userCards = new List<TacticalCard>();
	private List<TacticalCard> m_aiCards = new List<TacticalCard>();

	/// <summary>
	/// The first tutorial game has no session; its teams are built on first read.
	/// </summary>
	public Team Team
	{
		get
		{
			if (m_team == null && TutorialManager.Instance.FirstGame)
				InitTutorialGame();
			return m_team;
		}
	}

	public Team Opponent
	{
		get
		{
			if (m_opponent == null && TutorialManager.Instance.FirstGame)
				InitTutorialGame();
			return m_opponent;
		}
	}

	public string OpponentName { get { return m_opponentName; } }
	/// <summary>
	/// Null for a league match.
	/// </summary>
	public EventInstance Event { get { return m_event; } }
	public List<GoalEvent> Goals { get { return m_goals; } }
	public List<TacticalCard> UserCards { get { return m_userCards; } }
	public List<TacticalCard> AICards { get { return m_aiCards; } }

	public void Init(SessionDBData session)
	{
		m_team = User.Instance.Team;
		m_event = string.IsNullOrEmpty(session.eventId) ? null : EventsManager.Instance.Events[session.eventId];
		m_opponentName = session.opponentName;
		m_opponent = new Team();
		m_opponent.SetTeamValues(session.opponentTeamData);
		m_goals = session.goals ?? new List<GoalEvent>();

		// The opponent plays the cards it used last, as its own objects (the HUD tells the sides' cards apart by
		// object); ids the inventory does not know are skipped.
		m_aiCards.Clear();
		if (session.opponentUsedCardsHistory != null)
		{
			foreach (object id in session.opponentUsedCardsHistory)
			{
				if (User.Instance.Inventory.Cards.ContainsKey(id.ToString()))
				{
					TacticalCardDBData cardDB = GameData.Instance.DBCards[id.ToString()];
					m_aiCards.Add(new TacticalCard(cardDB, GameData.Instance.CardsData.GetCard(id.ToString()), GameData.Instance.GetTacticalRarity(cardDB.rarity)));
				}
			}
		}
	}

	public void Reset()
	{
		m_team = null;
		m_opponent = null;
		m_opponentName = null;
		m_event = null;
		m_goals = new List<GoalEvent>();
		m_userCards.Clear();
		m_aiCards.Clear();
	}

	public void ClearUserCards()
	{
		m_userCards.Clear();
	}

	public void AddUserCard(TacticalCard card)
	{
		m_userCards.Add(card);
	}

	public TacticalCard GetUserCard(int index)
	{
		return index < m_userCards.Count ? m_userCards[index] : null;
	}

	public TacticalCard GetAICard(int index)
	{
		return index < m_aiCards.Count ? m_aiCards[index] : null;
	}

	/// <summary>
	/// Asks the server for an opponent, for the league or for the given event. The callback gets
	/// null or an error text.
	/// </summary>
	public void RequestChallenge(EventInstance ev, Action<string> callback)
	{
		var requestParams = new MessagePackObjectDictionary();
		if (ev != null)
			requestParams.Add("eventId", ev.ID);
		Request("requestChallenge", requestParams, (error) =>
		{
			if (error == null)
				Init(User.Instance.GetSessionData());
			callback(error);
		});
	}

	/// <summary>
	/// Kicks off with the chosen cards; the server keeps them as the recently used ones.
	/// </summary>
	public void StartChallenge(Action<string> callback)
	{
		var requestParams = new MessagePackObjectDictionary();
		requestParams.Add("cards", string.Join(",", m_userCards.ConvertAll(x => x.ID)));
		Request("startChallenge", requestParams, (error) =>
		{
			if (error == null)
				UpdateGoals();
			callback(error);
		});
	}

	public void StartSecondHalf(Action<bool> callback)
	{
		Request("startSecondHalf", new MessagePackObjectDictionary(), (error) =>
		{
			if (error == null)
				UpdateGoals();
			callback(error == null);
		});
	}

	/// <summary>
	/// teamId is 0 for the user and 1 for the opponent.
	/// </summary>
	public void PlayCard(int teamId, TacticalCard card, int minute, Action<bool> callback)
	{
		var requestParams = new MessagePackObjectDictionary();
		requestParams.Add("team", teamId);
		requestParams.Add("cardId", card.ID);
		requestParams.Add("minute", minute);
		Request("playCard", requestParams, (error) =>
		{
			if (error == null)
				UpdateGoals();
			callback(error == null);
		});
	}

	/// <summary>
	/// Ends the match on the server, which gives the rewards and the league change. The callback
	/// gets null on failure.
	/// </summary>
	public void GetMatchResult(Action<MatchResultResponse> callback)
	{
		Manager.LocalPlayer.ScriptRequest<MessagePackObjectDictionary, MessagePackObjectDictionary>("getMatchResult", new MessagePackObjectDictionary(), (type, results, err) =>
		{
			if (err == Playground.Error.NONE && results.GetSuccess())
			{
				MatchResultResponse response = JsonConvert.DeserializeObject<MatchResultResponse>(results.GetData().ToString());
				// Unlocked cards are in the card properties now.
				User.Instance.Inventory.SyncCards();
				callback(response);
			}
			else
			{
				Debug.LogError("[Playground] GetMatchResult request failed: " + (err == Playground.Error.NONE ? results.GetResponse() : err.ToString()));
				callback(null);
			}
		});
	}

	private void Request(string name, MessagePackObjectDictionary requestParams, Action<string> callback)
	{
		Manager.LocalPlayer.ScriptRequest<MessagePackObjectDictionary, MessagePackObjectDictionary>(name, requestParams, (type, results, err) =>
		{
			if (err == Playground.Error.NONE)
			{
				if (results.GetSuccess())
				{
					callback(null);
				}
				else
				{
					Debug.LogError("[Playground] " + name + " request failed: " + results.GetResponse());
					callback(results.GetResponse());
				}
			}
			else
			{
				Debug.LogError("[Playground] " + name + " request failed: " + err);
				callback(err.ToString());
			}
		});
	}

	private void UpdateGoals()
	{
		SessionDBData session = User.Instance.GetSessionData();
		if (session != null)
			m_goals = session.goals ?? new List<GoalEvent>();
	}

	private void InitTutorialGame()
	{
		m_team = TutorialManager.Instance.CreatePlayerTeam();
		m_opponent = TutorialManager.Instance.CreateOpponentTeam();
		m_goals = new List<GoalEvent>();
		m_userCards.Clear();
		m_aiCards.Clear();
		if (User.Instance.Inventory.Cards.ContainsKey("super_star1"))
			m_userCards.Add(User.Instance.Inventory.Cards["super_star1"]);
	}
}
