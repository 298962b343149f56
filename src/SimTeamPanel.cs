/*
 * Halftime panel that shows the opponent's name and stats beside the home team panel, all read
 * from MatchController in Awake. When a simulation exists, Continue flags home players with
 * HalftimeSub and then invokes OnContinueCallback, which must be set beforehand.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class SimTeamPanel : MonoBehaviour
{
    [SerializeField]
    private TeamPanel m_teamPanel;

    [SerializeField]
    private Text m_opponentName;

    [SerializeField]
    private TeamElementStats m_opponentStats;

    public List<PlayerInstance> m_teamPlayers;
    public Action OnContinueCallback;

    private List<PlayerEntity> m_players;

    void Awake()
    {
        m_opponentName.text = MatchController.Instance.OpponentName;
        Team opponentTeam = MatchController.Instance.Opponent;
        // The opponent's own player dictionary is passed, so condition is averaged over its
        // players rather than the local user's.
        m_opponentStats.SetTeamValues(opponentTeam.Formation.Name, opponentTeam.TeamRating, opponentTeam.TeamLinksRating, opponentTeam.Attack, opponentTeam.Defense, opponentTeam.Players);
        m_teamPanel.Init(MatchController.Instance.Team, TeamPanel.EMode.Ingame);
        m_teamPanel.UpdateTeamValues();

        // m_players keeps the list reference read here; without a Simulation it stays null and the
        // Continue loop is skipped.
        if (Simulation.Instance != null)
            m_players = Simulation.Instance.HomeTeam.Players;
    }

    public void OnContinueClick()
    {
        if (Simulation.Instance != null)
        {
            foreach (PlayerEntity player in Simulation.Instance.HomeTeam.Players)
            {
                if (m_players.Contains(player))
                {
                    player.HalftimeSub = true;
                }
            }
        }
        OnContinueCallback();
    }
}
