/*
 * Fills the opponent's name and stats and sets up the user's team panel in Ingame mode on wake.
 * The continue button forwards to a callback that another object must assign.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class PrematchTeamPanel : MonoBehaviour
{
    [SerializeField] private TeamPanel m_teamPanel;
    [SerializeField] private Text m_opponentName;
    [SerializeField] private TeamElementStats m_opponentStats;

    public Action OnContinueCallback;

    void Awake()
    {
        m_opponentName.text = MatchController.Instance.OpponentName;
        Team opponent = MatchController.Instance.Opponent;
        m_opponentStats.SetTeamValues(opponent.Formation.Name, opponent.TeamRating, opponent.TeamLinksRating, opponent.Attack, opponent.Defense, opponent.Players);

        m_teamPanel.Init(MatchController.Instance.Team, TeamPanel.EMode.Ingame);
        m_teamPanel.UpdateTeamValues();
    }

    public void OnContinueClick()
    {
        // OnContinueCallback must be set before the button fires, since Invoke is called on it
        // directly.
        OnContinueCallback.Invoke();
    }
}
