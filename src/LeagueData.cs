/*
 * Inspector-set presentation data for a league, found by LeagueID through GameData.GetLeagueData;
 * Name uses m_name as a localization key on every read.
 */
using System;
using SmartLocalization;
using UnityEngine;

[Serializable]
public class LeagueData {
    [SerializeField]
    private string m_leagueId;
    [SerializeField]
    private string m_name;
    [SerializeField]
    private string m_shortName;
    [SerializeField]
    private Sprite m_icon;
    [SerializeField]
    private Sprite m_iconBackground;

    public string LeagueID { get { return m_leagueId; } }
    public string Name { get { return LanguageManager.Instance.GetTextValue(m_name); } }
    public string ShortName { get { return m_shortName; } }
    public Sprite Icon { get { return m_icon; } }
    public Sprite IconBG { get { return m_iconBackground; } }
}
