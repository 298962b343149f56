/*
 * Fills one overlay row with a player's position, name and rating text. It shades even pitch
 * positions so rows alternate, and picks an up or down arrow from the rating sign.
 */
using UnityEngine;
using UnityEngine.UI;

public class PrematchOverlayListElement : MonoBehaviour
{
    [SerializeField] private Text m_pos;
    [SerializeField] private Text m_name;
    [SerializeField] private Text m_score;
    [SerializeField] private Sprite m_positiveArrow;
    [SerializeField] private Sprite m_negativeArrow;
    [SerializeField] private Image m_ratingArrow;

    public void Init(int pitchPosition, string pos, string name, string score, Color nameColor, bool positiveRating)
    {
        m_pos.text = pos;
        m_name.text = name;

        // Only even pitch positions show the background image. Positions 0, 2 and 4 get it and 1,
        // 3 and 5 do not, which gives alternating bands.
        GetComponent<Image>().enabled = pitchPosition % 2 == 0;

        m_score.text = score;

        m_ratingArrow.sprite = positiveRating ? m_positiveArrow : m_negativeArrow;
    }
}
