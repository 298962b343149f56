/*
 * Draws a player's jersey card: name, level and rarity icon, rating with trend arrow, nation flag,
 * energy and upgrade state, plus highlight and warning markers. Init places and activates the card
 * and stores its click callback; SetData stores a player and RefreshData redraws every field from
 * it. SwitchToPlayer plays a flip that swaps in the new player's data halfway through. Update
 * plays the upgrade animation every frame while the player is upgrading.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;

public class TeamElementPlayer : MonoBehaviour {

    [SerializeField] Text m_playerName;
    [SerializeField] Text m_playerScore;
    [SerializeField] GameObject m_jerseyHighlight;
    [SerializeField] DOTweenAnimation m_highlightAnimation;

    [SerializeField] Image m_upgradeArrow;
    [SerializeField] Sprite m_positiveArrow;
    [SerializeField] Sprite m_negativeArrow;
    [SerializeField] Image m_ratingArrow;

    [SerializeField] GameObject m_warning;
    [SerializeField] Image m_energyBar;
    [SerializeField] Slider m_energySlider;
    [SerializeField] Sprite[] m_warningSprites;

    [SerializeField] DOTweenAnimation m_upgradeAnimation;
    [SerializeField] Image m_levelIcon;
    [SerializeField] Text m_levelText;

    [SerializeField] Image m_jersey;
    [SerializeField] RawImage m_flag;

    PlayerInstance m_player;
    PlayerInstance m_newPlayerData;

    public Action<TeamElementPlayer> m_onClick;

    public PlayerInstance PlayerInstance {
        get { return m_player; }
        set { m_player = value; }
    }
    public Color Color {
        get { return m_jersey.color; }
        set {
            m_jersey.color = value;
        }
    }
    public bool ShowHighlight
    {
        get { return m_jerseyHighlight.activeSelf; }
        set
        {
            m_jerseyHighlight.SetActive(value);
        }
    }

    /// <summary>
    /// Shares the jersey highlight with ShowHighlight but also drives its animation; switching off
    /// rewinds it to the first frame and pauses it.
    /// </summary>
    public bool ShowSubstituteHighlight
    {
        get { return ShowHighlight; }
        set
        {
            ShowHighlight = value;
            if (value)
            {
                m_highlightAnimation.DOPlayById(m_highlightAnimation.id);
            }
            else
            {
                m_highlightAnimation.DORewind();
                m_highlightAnimation.DOPause();
            }
        }
    }

    public void Init(PlayerInstance playerData, RectTransform parent = null, Action<TeamElementPlayer> onClick = null)
    {
        m_onClick = onClick;

        // Without a parent the card keeps its current parent and position; only scale is reset.
        if(parent != null )
        {
            transform.SetParent(parent, false);
            transform.localPosition = Vector3.zero;
        }

        transform.localScale = Vector3.one;
        gameObject.SetActive(true);

        SetData(playerData);
    }

    public void SetData(PlayerInstance playerData)
    {
        m_player = playerData;
        RefreshData();
    }

    public void RefreshData()
    {
        m_playerName.text = m_player.Name;
        m_levelText.text = m_player.Level.ToString();
        m_levelIcon.sprite = m_player.RarityLevelIcon;

        m_ratingArrow.sprite = m_player.RatingPositive ? m_positiveArrow : m_negativeArrow;
        m_flag.texture = GameData.Instance.GetFlag(m_player.Nation);

        // The slider is used when assigned, otherwise the image fill; m_energyBar is still
        // required in both cases because its colour is always set from the condition.
        if (m_energySlider != null)
        {
            m_energySlider.value = m_player.Condition;
        }
        else
        {
            m_energyBar.fillAmount = m_player.Condition;
        }
        m_energyBar.color = GameData.Instance.GetPlayerEnergyData( m_player.Condition).Color;

        // The arrow shows when the player can upgrade or is upgrading, and is green only while
        // upgrading.
        m_upgradeArrow.gameObject.SetActive(m_player.IsUpgradable || m_player.IsUpgrading);
        m_upgradeArrow.color = m_player.IsUpgrading ? Color.green : Color.white;
        // When not upgrading the animation is rewound and paused; while upgrading it is only
        // rewound, so Update's DOPlayById can start it again.
        if (!m_player.IsUpgrading)
        {
            m_upgradeAnimation.DORewind();
            m_upgradeAnimation.DOPause();
        }
        else
        {
            m_upgradeAnimation.DORewind();
        }
        RefreshRating();
    }

    public void ShowWarning(int warningLevel)
    {
        // Levels of 1 or less hide the warning; level n from 2 up uses sprite n-2, e.g. level 3
        // uses m_warningSprites[1].
        if(warningLevel > 1)
        {
            m_warning.SetActive(true);
            m_warning.GetComponent<Image>().sprite = m_warningSprites[warningLevel - 2];
        }
        else
        {
            m_warning.SetActive(false);
        }
    }

    public void RefreshRating()
    {
        // Shown with two decimals: 7.456 becomes "7.46".
        m_playerScore.text = PlayerInstance.TeamRating.ToString("0.00");
    }

    public void OnClicked()
    {
        if (m_onClick != null)
        {
            m_onClick(this);
        }
    }

    public void SwitchToPlayer(PlayerInstance playerData, Action<bool> onFinished = null)
    {
        m_newPlayerData = playerData;
        // Two 0.5-second tweens on Y: the first turns the card edge-on to 90 degrees and then
        // calls ProcessSwitch to swap the data; the second waits 0.5 seconds, turns back to 0 and
        // then reports onFinished(true), one second after the call.
        transform.DORotate(new Vector3(0, 90, 0), 0.5f).SetEase(Ease.InSine).OnComplete(ProcessSwitch);
        transform.DORotate(new Vector3(0, 0, 0), 0.5f).SetEase(Ease.OutSine).SetDelay(0.5f).OnComplete(()=> {
            if (onFinished != null)
            {
                onFinished(true);
            }
        });
    }

    public void ProcessSwitch()
    {
        // The pending player is cleared once applied, so a second ProcessSwitch does nothing.
        if(m_newPlayerData != null)
        {
            SetData(m_newPlayerData);
            m_newPlayerData = null;
        }
    }

    void Update()
    {
        if(m_player.IsUpgrading)
        {
            // At exactly zero time left the "finishUpgrade" animation is played; otherwise
            // "upgrading" is played, again on each frame.
            if (m_player.UpgradeTimeLeft == 0)
            {
                m_upgradeAnimation.DOPlayById("finishUpgrade");
            }
            else
            {
                m_upgradeAnimation.DOPlayById("upgrading");
            }
        }
    }
}
