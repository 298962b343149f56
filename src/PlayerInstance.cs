using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// One player of a team: the catalogue entry, the team state sent by the server and the rarity
/// display data. TeamData is replaced in place when the server sends the player again.
/// </summary>
public class PlayerInstance
{
	private PlayerDBData m_dbData;
	private PlayerTeamData m_teamData;
	private PlayerRarityData m_rarityData;

	public PlayerInstance(PlayerDBData dbData, PlayerTeamData teamData, PlayerRarityData rarityData)
	{
		m_dbData = dbData;
		m_teamData = teamData;
		m_rarityData = rarityData;
	}

	public PlayerTeamData TeamData { get { return m_teamData; } set { m_teamData = value; } }

	public long ID { get { return m_teamData.playerID; } }
	public long DatabaseID { get { return m_dbData.playerID; } }

	public string Name { get { return m_dbData.name; } }
	public string FullName { get { return m_dbData.fullName; } }
	public string Nation { get { return m_dbData.nation; } }
	public string Club { get { return m_dbData.club; } }
	public PlayerPosition Position { get { return m_dbData.position; } }
	public PlayerRarity Category { get { return m_dbData.category; } }
	public List<int> BestPositionsList { get { return m_dbData.BestPositionsList; } }
	public string FormattedBestPositions { get { return m_dbData.FormattedBestPositions; } }
	public float Attack { get { return m_dbData.attack_power; } }
	public float Defense { get { return m_dbData.defense_power; } }
	public int FP { get { return m_dbData.fp_price; } }

	/// <summary>
	/// Rating1 is the latest form; the form is rising when it is not below the one before.
	/// </summary>
	public float Rating1 { get { return m_dbData.rating_1; } }
	public float Rating2 { get { return m_dbData.rating_2; } }
	public float Rating3 { get { return m_dbData.rating_3; } }
	public string Rating1Date { get { return m_dbData.rating_1_date; } }
	public string Rating2Date { get { return m_dbData.rating_2_date; } }
	public string Rating3Date { get { return m_dbData.rating_3_date; } }
	public bool RatingPositive { get { return Rating1 >= Rating2; } }

	public Color SkinTone { get { return GameData.Instance.GetSkintone(m_dbData.skin_color); } }
	public Color HairColor { get { return GameData.Instance.GetHairColour(m_dbData.skin_color); } }
	public Sprite RarityLevelIcon { get { return m_rarityData.LevelIcon; } }

	public float TeamRating { get { return m_teamData.teamRating; } }
	public int PositionBoost { get { return m_teamData.positionBoost; } }
	public List<int> Links { get { return m_teamData.links; } }
	public float Condition { get { return m_teamData.condition; } }
	public int GamesLeft { get { return m_teamData.gamesLeft; } }
	public int GamesPlayed { get { return m_teamData.gamesPlayed; } }
	public int GoalsScored { get { return m_teamData.goalsScored; } }
	public int CoinsSellValue { get { return m_teamData.coinsSellValue; } }
	public int Level { get { return m_teamData.level; } }

	/// <summary>
	/// 1 to 11 on the pitch, 0 on the bench, -1 in the reserves.
	/// </summary>
	public int PitchPosition { get { return m_teamData.pitchPosition; } }
	public bool IsMain { get { return PitchPosition > 0; } }
	public bool IsSub { get { return PitchPosition == 0; } }
	public bool IsReserve { get { return PitchPosition < 0; } }

	/// <summary>
	/// upgrade_bt is the end of the upgrade in server milliseconds; it stays set until the upgrade is
	/// finished, so UpgradeTimeLeft is 0 once it is ready.
	/// </summary>
	public bool IsUpgrading { get { return m_teamData.upgrade_bt > 0; } }
	public int UpgradeTimeLeft { get { return Mathf.Max(0, (int)((m_teamData.upgrade_bt - Playground.App.Manager.ServerNowUtc) / 1000)); } }
	public bool IsUpgradable { get; set; }
	public int NotificationId { get; set; }
}
