/*
 * Places a jersey for each main player of a team on the pitch layout that matches the team's
 * formation, and fills the team stats panel. Init creates the jerseys once and keeps them in
 * m_dots; UpdateValues reuses them in the same order, moving each to its player's current
 * position. Init must therefore run first, and the number of main players must not grow between
 * calls.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class PrematchFormation : MonoBehaviour
{
    [SerializeField] private PrematchDot m_dotPrefab;
    [SerializeField] private TeamElementPlayer m_jerseyPrefab;
    [SerializeField] private Text m_teamName;
    [SerializeField] private TeamElementStats m_teamStats;
    [SerializeField] private Transform m_formationsContainer;
    [SerializeField] private Color m_color;
    [SerializeField] private PlayerCardPopup m_playerCardPopup;
    
    private Team m_team;
    private List<TeamElementPlayer> m_dots = new List<TeamElementPlayer>();

    public void Init(string name, Team team)
    {
        m_team = team;
        m_teamName.text = name;
        // The formation's layout is the container child whose name equals the formation ID; each
        // of its children is one pitch position.
        var formationTrasform = m_formationsContainer.Find(team.Formation.ID);

        foreach (var player in m_team.Players.Values)
        {
            if (!player.IsMain) continue;

            TeamElementPlayer dot = Instantiate(m_jerseyPrefab);

            // PitchPosition is 1-based: position 1 maps to child index 0.
            var formationChild = formationTrasform.GetChild(player.PitchPosition - 1);
            dot.transform.SetParent(formationChild);
            dot.transform.localPosition = Vector3.zero;
            dot.transform.rotation = Quaternion.identity;
            dot.Init(player, null, null);
            dot.transform.localScale = Vector3.one;

            dot.Color = m_color;
            m_dots.Add(dot);
        }

        m_teamStats.SetTeamValues(team.Formation.Name, team.TeamRating, team.TeamLinksRating, team.Attack, team.Defense, team.Players);
    }

    private void OnPlayerClicked(PlayerInstance player)
    {
        m_playerCardPopup.Show(player, PlayerCardPanel.Mode.InGame);
    }

    public void UpdateValues()
    {
        var formationTrasform = m_formationsContainer.Find(m_team.Formation.ID);
        float att = 0;
        float def = 0;
        int counter = 0;

        foreach (var player in m_team.Players.Values)
        {
            if (!player.IsMain) continue;

            att += player.Attack;
            def += player.Defense;

            // Jerseys are paired with players by counting main players in the same dictionary
            // order Init used, so the n-th main player reuses the n-th jersey Init created.
            TeamElementPlayer dot = m_dots[counter++];
            var formationChild = formationTrasform.GetChild(player.PitchPosition - 1);

            dot.transform.SetParent(formationChild);
            dot.transform.localPosition = Vector3.zero;
            dot.transform.rotation = Quaternion.identity;
            dot.Init(player, null, null);
            dot.transform.localScale = Vector3.one;
        }

        m_teamStats.SetTeamValues(m_team.Formation.Name, m_team.TeamRating, m_team.TeamLinksRating, m_team.Attack, m_team.Defense, m_team.Players);
    }
}
