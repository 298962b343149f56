/*
 * Holds one coach skill's level and database record, and works out its price, currency and
 * learning state from that record and from the owning coach.
 */
using System;

public class CoachSkill 
{
	private string m_id;
	private int m_level;
	private Coach m_coach;
	private CoachDBData.SkillDBData m_dbData;

	public CoachSkill(string id, Coach coach, int level, CoachDBData.SkillDBData dbData)
	{
		m_id = id;
		m_coach = coach;
		m_level = level;
		m_dbData = dbData;
	}

	public string ID { get { return m_id; } }
	public string Name { get { return SmartLocalization.LanguageManager.Instance.GetTextValue( m_id); } }
	public Coach Coach { get { return m_coach; } }
	public int Level { get { return m_level; } }
	/// <summary>
	/// Coach points come first: a positive coach_points value is the price in points, otherwise the
	/// coin amount is used, which matches Currency.
	/// </summary>
	public int Price { get { return m_dbData.coach_points > 0 ? m_dbData.coach_points : m_dbData.coins; } }
	public Currency Currency { get { return m_dbData.coach_points > 0 ? Currency.POINT : Currency.COIN; } }
	public float Boost { get { return m_dbData.boost; } }
	/// <summary>
	/// The check compares references, so the coach must hold this same instance.
	/// </summary>
	public bool IsLearning { get { return m_coach.CurrentSkill == this; } }
	public bool IsLearned { get { return m_coach.SkillsLearned.Contains(this); } }
	public int TimeLeft { get { return IsLearning ? m_coach.CurrentSkillTimeLeft : 0; } }
	public float LearningTime { get { return m_dbData.time; } }

}
