/*
 * Holds the jersey card shown while adding a player to the team. Awake creates a TeamElementPlayer
 * under the jersey anchor; Init shows the incoming player with confirm and reset disabled;
 * SetPlayer flips the card to another player and enables both buttons. CurrentPlayer is whichever
 * player Init or SetPlayer received last.
 */
using UnityEngine;
using UnityEngine.UI;

public class TeamElementAddPlayer : MonoBehaviour {

    [SerializeField] Button m_confirmButton;
    [SerializeField] Button m_reset;
    [SerializeField] TeamElementPlayer m_playerElement;
    [SerializeField] Button m_backButton;
    [SerializeField] RectTransform m_playerJerseyAnchor;
    [SerializeField] TeamElementPlayer m_playerElementPrefab;

    PlayerInstance m_playerToAdd;
    PlayerInstance m_currentPlayer;

    public PlayerInstance CurrentPlayer { get { return m_currentPlayer; } }

    public Button BackButton
    {
        get { return m_backButton; }
    }

    public Button ConfirmButton
    {
        get { return m_confirmButton; }
    }

    void Awake()
    {
        // The serialized element is replaced by a fresh instance from the prefab, which stays
        // hidden until TeamElementPlayer.Init activates it.
        m_playerElement = Instantiate(m_playerElementPrefab);
        m_playerElement.gameObject.SetActive(false);
        // Passing false keeps local transform values, which are then set to zero position and unit
        // scale under the anchor.
        m_playerElement.transform.SetParent(m_playerJerseyAnchor, false);
        m_playerElement.transform.localPosition = Vector3.zero;
        m_playerElement.transform.localScale = Vector3.one;
    }

    public void Init(PlayerInstance playerData)
    {
        m_playerToAdd = playerData;
        m_confirmButton.interactable = false;
        m_reset.interactable = false;
        m_playerElement.Init(m_playerToAdd);
        m_currentPlayer = playerData;
    }

    public void SetPlayer( PlayerInstance player)
    {
        m_currentPlayer = player;
        m_playerElement.SwitchToPlayer(player);
        m_confirmButton.interactable = true;
        m_reset.interactable = true;
    }

    /// <summary>
    /// Only disables both buttons; CurrentPlayer and the shown jersey are left as they are.
    /// </summary>
    public void Reset()
    {
        m_confirmButton.interactable = false;
        m_reset.interactable = false;
    }

}
