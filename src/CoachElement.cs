/*
 * One row of the coach list, showing a coach's name, level, skill progress and boost, a hire
 * marker, and up to three skill entries that appear when the row expands. Init builds the three
 * skill entries once and fills the row. While enabled, the row redraws itself when its coach
 * learns a skill. UnlockCoach forwards the row to OnUnlockCoach only when the coach is locked and
 * a slot is free.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using System;

public class CoachElement : MonoBehaviour, IPointerClickHandler
{
	[SerializeField] private Text m_name = null;
	[SerializeField] private GameObject m_coachLevel = null;
	[SerializeField] private Text m_coachLevelText = null;

	[SerializeField] private Text m_coachBoostText = null;
	[SerializeField] private Toggle m_toggle = null;
	[SerializeField] private Slider m_overallProgress = null;
	[SerializeField] private Image m_progressImg = null;
	
	[SerializeField] private LayoutElement m_layoutElement = null;
	[SerializeField] private LayoutElement m_skillsLayoutElement = null;
	[SerializeField] private RectTransform m_header = null;

	[SerializeField] private SkillElement m_skillTemplate = null;
	[SerializeField] private Transform m_skillsContainer = null;
	[SerializeField] private Color[] m_colors = null;

	[SerializeField] private GameObject m_hireImage = null;
	
	[SerializeField] private AudioSource m_toggleAudio = null;

	private Coach m_coach;
	private List<SkillElement> m_skillElements = new List<SkillElement>();

	public Action<CoachElement> OnUnlockCoach = null;
	public Action<CoachElement> OnExpand = null;

	public Coach Coach
	{
		get
		{
			return m_coach;
		}
	}

	public Toggle ToggleExpand
	{
		get
		{
			return m_toggle;
		}
	}

	public List<SkillElement> Skills
	{
		get
		{
			return m_skillElements;
		}
	}

	public void Init(Coach coach, bool hireAv)
	{
		// Skill entries are created only on the first Init, so a later Init for another coach
		// reuses them.
		if (m_skillElements.Count == 0)
		{
			for (int i = 0; i < 3; i++)
			{
				var skillElement = Instantiate(m_skillTemplate);
				skillElement.transform.SetParent(m_skillsContainer);
				skillElement.transform.localScale = Vector3.one;
				skillElement.transform.localPosition = Vector3.zero;
				m_skillElements.Add(skillElement);
			}
		}

		m_coach = coach;
		m_name.text = coach.Name;
		RefreshValues(hireAv);

		// The row starts expanded when the coach has a current skill.
		m_toggle.isOn = m_coach.CurrentSkill != null;
	}

	private void OnEnable()
	{
		if (m_coach != null)
		{
			// The subscription follows the enabled state; the panel enables a row after its Init.
			m_coach.OnSkillLearned += OnSkillLearned;
		}
	}

	private void OnDisable()
	{
		if (m_coach != null)
		{
			m_coach.OnSkillLearned -= OnSkillLearned;
		}
	}

	private void OnSkillLearned()
	{
		// Hire availability is passed as false here, so a skill update hides the hire marker.
		RefreshValues(false);
	}

	public void RefreshValues(bool hireAvailable = false)
	{
		m_hireImage.SetActive(hireAvailable && !m_coach.IsUnlocked);

		m_coachLevel.gameObject.SetActive(m_coach.IsUnlocked);

		// The fraction learned picks the color: 0 gives gray, 2 of 9 (0.22) uses m_colors[0], 4 of
		// 9 (0.44) uses m_colors[1], and 6 of 9 (0.67) uses m_colors[2]. m_colors needs three
		// entries.
		m_overallProgress.value = (float)m_coach.SkillsLearned.Count / m_coach.TotalSkillsCount;
		if (m_overallProgress.value <= Mathf.Epsilon)
		{
			m_progressImg.color = Color.gray;
			m_coachBoostText.color = Color.gray;
		}
		else if (m_overallProgress.value < 0.33f)
		{
			m_progressImg.color = m_colors[0];
			m_coachBoostText.color = m_colors[0];
		}
		else if (m_overallProgress.value < 0.66f)
		{
			m_progressImg.color = m_colors[1];
			m_coachBoostText.color = m_colors[1];
		}
		else
		{
			m_progressImg.color = m_colors[2];
			m_coachBoostText.color = m_colors[2];
		}

		m_coachLevelText.text = m_coach.Level.ToString();
		// Boost is a fraction shown as a percent, so 0.125 becomes +12.50%.
		m_coachBoostText.text = string.Format("+{0}%", (m_coach.Boost * 100).ToString("0.00"));

		// Locked coaches cannot be expanded. Unlocked ones fill one skill entry per level skill
		// and hide the rest of the three.
		if (m_coach.IsUnlocked)
		{
			m_toggle.enabled = true;
			for (int i = 0; i < 3; ++i)
			{
				SkillElement se = m_skillElements[i];
				if (i < m_coach.LevelSkills.Count)
				{
					se.Init(m_coach.LevelSkills[i]);
					se.gameObject.SetActive(true);
                }
				else
				{
					se.gameObject.SetActive(false);
				}
			}
		}
		else
		{
			m_toggle.enabled = false;
		}
	}

	public void Toggle(bool on)
	{
		RectTransform rt = GetComponent<RectTransform>();
		m_toggleAudio.Play();
		if (on)
		{
			// The expanded height is the header plus the skills' preferred height; the layout
			// element gets the same height so the parent layout keeps it.
			rt.sizeDelta = new Vector2(rt.sizeDelta.x, m_header.sizeDelta.y + m_skillsLayoutElement.preferredHeight);

			if (OnExpand != null)
			{
				OnExpand(this);
			}
		}
		else
		{
			rt.sizeDelta = new Vector2(rt.sizeDelta.x, m_header.sizeDelta.y);
        }

		m_layoutElement.preferredHeight = rt.sizeDelta.y;
	}

	public void OnPointerClick(PointerEventData eventData)
	{
	}

	public void UnlockCoach()
	{
		if (!m_coach.IsUnlocked && User.Instance.CoachBuilding.HasAvailableCoaches)
		{
			if (OnUnlockCoach != null)
			{
				OnUnlockCoach(this);
			}
		}
	}
}
