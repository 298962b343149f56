/*
 * Builds and drives a horizontal slide-out panel listing both teams' starting players. Init sorts
 * each team by pitch position and creates one row per main player. It keeps the home rows so
 * UpdateHomePlayers can refill them in place after lineup changes. The open or closed state comes
 * only from the content's x position. Button clicks and drag release push the ScrollRect with a
 * fixed velocity in one direction or the other, and Update darkens a shade as the panel slides.
 */
using DG.Tweening;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

public class PrematchOverlayPanel : MonoBehaviour
{
    [SerializeField] private Transform m_homeTeamContainer;
    [SerializeField] private Transform m_awayTeamContainer;
    [SerializeField] private PrematchOverlayListElement m_listElementPrefab;
    [SerializeField] private ScrollRect m_scrollRect;
    /// <summary>
    /// The sign of this vector picks the direction: OnExpandClicked applies it negated when Opened
    /// is true and as-is when it is false.
    /// </summary>
    [SerializeField] private Vector2 m_scrollVelocity;
    [SerializeField] private Image m_shade;
    [SerializeField] private Text m_homeTeamText;
    [SerializeField] private Text m_awayTeamText;

    /// <summary>
    /// Captured in OnDragStart so OnDragEnd can judge a release against the state the drag began
    /// from.
    /// </summary>
    private bool m_openedBeforeDrag;
    /// <summary>
    /// Holds the home rows in creation order, meaning main players sorted by pitch position.
    /// UpdateHomePlayers relies on this order.
    /// </summary>
    List<PrematchOverlayListElement> m_homePlayers = new List<PrematchOverlayListElement>();

    public bool Opened
    {
        get
        {
            // Open means the content has moved left past -800. For example, x = -900 counts as
            // open and x = -700 as closed.
            return m_scrollRect.content.anchoredPosition.x < -800;
        }
    }

    public void Init(List<PlayerInstance> homePlayers, List<PlayerInstance> awayPlayers, string homeTeamName, string awayTeamName, float homeRating, float awayRating)
    {
        // Sorting first keeps m_homePlayers in pitch order. SetSiblingIndex then places each row
        // by its pitch position within the container.
        homePlayers = homePlayers.OrderBy(x => x.PitchPosition).ToList();
        awayPlayers = awayPlayers.OrderBy(x => x.PitchPosition).ToList();

        for (int i = 0; i < homePlayers.Count; i++)
        {
            PlayerInstance player = homePlayers[i];

            // Only main players get a row; others are left out of the overlay entirely.
            if(player.IsMain == true)
            {
                PrematchOverlayListElement newListElement = Instantiate(m_listElementPrefab);
                newListElement.transform.SetParent(m_homeTeamContainer, false);
                newListElement.transform.localScale = Vector3.one;
                newListElement.transform.SetSiblingIndex(player.PitchPosition);
                newListElement.gameObject.SetActive(true);

                newListElement.Init(player.PitchPosition, 
                    player.Position.ToString(), 
                    player.Name, 
                    player.TeamRating.ToString("0.00"), 
                    GameData.Instance.m_playersRarityData.Find(x => (x.Rarity == player.Category)).Color, player.RatingPositive);

                m_homePlayers.Add(newListElement);
            }
        }

        m_homeTeamText.text = homeTeamName;
        m_awayTeamText.text = awayTeamName;

        for (int i = 0; i < awayPlayers.Count; i++)
        {
            PlayerInstance player = awayPlayers[i];
            if (player.IsMain == true)
            {
		        PrematchOverlayListElement newListElement = Instantiate(m_listElementPrefab);
		        newListElement.transform.SetParent(m_awayTeamContainer, false);
		        newListElement.transform.localScale = Vector3.one;
		        newListElement.transform.SetSiblingIndex(player.PitchPosition);
		        newListElement.gameObject.SetActive(true);
		        newListElement.Init(player.PitchPosition,
		            player.Position.ToString(),
		            player.Name,
		            player.TeamRating.ToString("0.00"),
		            GameData.Instance.m_playersRarityData.Find(x => (x.Rarity == player.Category)).Color, player.RatingPositive);
			}
        }
    }

    /// <summary>
    /// The list must be sorted by pitch position, and it must not have more main players than rows
    /// made in Init, because rows are reused by a running counter.
    /// </summary>
    public void UpdateHomePlayers(List<PlayerInstance> homePlayers)
    {
        int count = 0;
        for (int i = 0; i < homePlayers.Count; i++)
        {
            PlayerInstance player = homePlayers[i];

            if (player.IsMain == true)
            {
                PrematchOverlayListElement listElement = m_homePlayers[count++];
                listElement.Init(player.PitchPosition,
                    player.Position.ToString(),
                    player.Name,
                    player.TeamRating.ToString("0.00"),
                    GameData.Instance.m_playersRarityData.Find(x => (x.Rarity == player.Category)).Color, player.RatingPositive);
            }
        }
    }

    public void OnExpandClicked()
    {
        if(Opened)
        {
            // Opened is true, so the panel gets the push opposite to the one that opens it, and
            // each click toggles the panel.
            m_scrollRect.velocity = -m_scrollVelocity;
        }
        else
        {
            m_scrollRect.velocity = m_scrollVelocity;
        }
    }

    public void OnDragEnd()
    {
        // The thresholds differ by starting state, so a short drag is enough to switch. An open
        // panel released at x = -1100 takes the closing push, while a closed panel released at x =
        // -600 takes the opening push.
        if(m_openedBeforeDrag)
        {
            if(m_scrollRect.content.anchoredPosition.x >= -1200)
            {
                m_scrollRect.velocity = -m_scrollVelocity;
            }
            else
            {
                m_scrollRect.velocity = m_scrollVelocity;
            }
        }
        else
        {
            if (m_scrollRect.content.anchoredPosition.x >= -550)
            {
                m_scrollRect.velocity = -m_scrollVelocity;
            }
            else
            {
                m_scrollRect.velocity = m_scrollVelocity;
            }
        }
    }

    public void OnDragStart()
    {
        m_openedBeforeDrag = Opened;
    }

    private void Update()
    {
        if (m_shade == null) return;

        // Shade alpha follows the horizontal normalized position, capped at 0.75. At 0.5 the alpha
        // is 0.5 and the shade is shown. At 0.2 the shade is hidden because the alpha is not above
        // 0.25.
        m_shade.color = new Color(0, 0, 0, Mathf.Clamp(m_scrollRect.normalizedPosition.x, 0, 0.75f));
        m_shade.enabled = m_shade.color.a > 0.25f;
    }
}
