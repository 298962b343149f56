/*
 * Shows a team's reserve players in a grid of slots plus a bottom row of up to four extra slots
 * and buy panels for locked slots. Init stores the team and mode and calls UpdateSlots: in the
 * default mode the slot counts come from the user's PlayerSlots and RefreshSlots fills them, while
 * visitor mode builds one slot per reserve player. Clicks on slots and buy panels come back
 * through AddPlayer and BuyPlayerSlot, which may open popups, the player market or a purchase; a
 * finished purchase or reserve change refreshes the slots.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Runs in edit mode as well, which is why Awake returns early unless the game is playing.
/// </summary>
[ExecuteInEditMode]
public class TeamReservePanel : MonoBehaviour
{
    public enum EMode
    {
        Default,
        Visitor
    }

    [SerializeField] private LayoutElement m_layoutElement;
    [SerializeField] private RectTransform m_header;
    [SerializeField] private RectTransform m_content;
    [SerializeField] private Text m_unlockStadium;
    [SerializeField] private TeamReserveSlot m_slotTemplate;
    [SerializeField] private Transform m_slotContainer;
    [SerializeField] private TeamReserveUnlock[] m_unlockSlots;
    [SerializeField] private Transform m_unlockSlotContainer;
    [SerializeField] private GameObject m_unlockSlotGroup;

    /// <summary>
    /// Set by the first OnEnable so that only later enables rebuild the slots.
    /// </summary>
    private bool m_initialized = false;
    private Team m_team = null;
    private EMode m_mode;

    public Action OnPlayerAddedToReserve;
    public Action<TeamReserveSlot> OnPlayerReserveSelected;

    /// <summary>
    /// Four slots under the grid, one per unlock panel position, used for purchased slots that do
    /// not fill a whole grid row.
    /// </summary>
    private List<TeamReserveSlot> m_bottomSlots = new List<TeamReserveSlot>();
    private List<TeamReserveSlot> m_slots = new List<TeamReserveSlot>();

    private void Awake()
    {
        if (!Application.isPlaying)
        {
            return;
        }

        // Creates exactly four bottom slots, hidden until RefreshSlots shows them; m_unlockSlots
        // is indexed alongside them, so it must not have more than four entries.
        for (int i = 0; i < 4; ++i)
        {
            var slot = Instantiate(m_slotTemplate);
            slot.gameObject.SetActive(false);
            slot.transform.SetParent(m_unlockSlotContainer);
            slot.transform.localScale = Vector3.one;
            slot.transform.localPosition = Vector3.zero;
            slot.OnAddCallback += AddPlayer;
            m_bottomSlots.Add(slot);
        }
        for (int i = 0; i < m_unlockSlots.Length; ++i)
        {
            m_unlockSlots[i].OnBuy += BuyPlayerSlot;
        }
    }
    public void Init(Team team, EMode mode = EMode.Default)
    {
        m_mode = mode;
        m_team = team;

        UpdateSlots();
    }

    public void UpdateSlots()
    {
        foreach (var slot in m_slots)
        {
            slot.Init(null);
        }

        if (m_mode == EMode.Default)
        {
            // Rounds purchased slots down to whole rows of four: 10 slots give 8 grid slots, and
            // the remaining 2 go to the bottom row in RefreshSlots.
            int maxMaxSlots = (User.Instance.PlayerSlots / 4) * 4;

            // Only adds slots; in this mode grid slots are never removed.
            for (var i = m_slots.Count; i < maxMaxSlots; ++i)
            {
                var slot = Instantiate(m_slotTemplate);
                slot.gameObject.SetActive(true);
                slot.transform.SetParent(m_slotContainer);
                slot.transform.localScale = Vector3.one;
                slot.transform.localPosition = Vector3.zero;
                slot.OnAddCallback += AddPlayer;
                slot.name = "Slot" + i;
                m_slots.Add(slot);
            }

            RefreshSlots(User.Instance.PlayerSlots);
        }
        else
        {
            m_unlockSlotGroup.SetActive(false);
            // Visitor mode rebuilds one slot per reserve player on every call, removing the slots
            // from the previous call first.
            foreach (var oldSlot in m_slots)
            {
                Destroy(oldSlot.gameObject);
            }
            m_slots.Clear();
            List<PlayerInstance> reservePlayers = m_team.Players.Values.Where(p => p.IsReserve).ToList();

            foreach (var item in reservePlayers)
            {
                var slot = Instantiate(m_slotTemplate);
                slot.gameObject.SetActive(true);
                slot.transform.SetParent(m_slotContainer);
                slot.transform.localScale = Vector3.one;
                slot.transform.localPosition = Vector3.zero;
                slot.Init(item);
                m_slots.Add(slot);
            }
        }

        // Queued so the panel height is recomputed after the layout has updated for the new slots.
        StartCoroutine(CalculateSize());
    }

    /// <summary>
    /// Returns the first grid slot without a player, or null when the grid is full; bottom slots
    /// are not searched.
    /// </summary>
    public TeamReserveSlot GetFreeSlot()
    {
        return m_slots.Find(x => x.Player == null);
    }

    public void RefreshData()
    {
        foreach (var slot in m_slots)
        {
            if (slot.PlayerElement != null)
            {
                slot.PlayerElement.RefreshData();
            }
        }
        foreach (var slot in m_bottomSlots)
        {
            if (slot.PlayerElement != null)
            {
                slot.PlayerElement.RefreshData();
            }
        }
    }

    /// <summary>
    /// The first enable only marks the panel as initialized; later enables rebuild the slots from
    /// the team and mode given to Init.
    /// </summary>
    private void OnEnable()
    {
        if (m_initialized)
        {
            UpdateSlots();
        }

        m_initialized = true;
    }

    private void RefreshSlots(int totalSlots)
    {
        foreach (var slot in m_slots)
        {
            slot.Init(null);
        }

        foreach (var slot in m_bottomSlots)
        {
            slot.Init(null);
        }

        // The remainder is how many bottom slots are shown: totalSlots 10 gives 2, so bottom slots
        // 0 and 1 are shown and unlock panels 2 and 3 appear in their places.
        int rowsScrollView = totalSlots / 4;
        int rowsGridView = totalSlots % 4;

        // When the total lands on a whole row and the grid holds fewer slots than the user's
        // PlayerSlots, a row of four is added to the grid: with 8 grid slots and 12 PlayerSlots,
        // the grid grows to 12.
        if (rowsGridView == 0 && m_slots.Count < User.Instance.PlayerSlots)
        {
            for (int i = 0; i < 4; ++i)
            {
                TeamReserveSlot slot = Instantiate(m_slotTemplate);
                slot.gameObject.SetActive(true);
                slot.transform.SetParent(m_slotContainer);
                slot.transform.localScale = Vector3.one;
                slot.transform.localPosition = Vector3.zero;
                slot.OnAddCallback += AddPlayer;
                m_slots.Add(slot);
            }
            StartCoroutine(CalculateSize());
        }

        // Only the first unlock panel after the shown bottom slots is buyable and the rest show as
        // locked, all with GetPlayerSlotPrice for the current total; once every slot is owned, the
        // whole unlock group is hidden.
        bool firstTimeSlotUnlock = true;
        if (User.Instance.PlayerSlots < GameData.Instance.NumPlayerSlots())
        {
            for (int i = 0; i < m_unlockSlots.Length; ++i)
            {
                if (i >= rowsGridView)
                {

                    int price = GameData.Instance.GetPlayerSlotPrice(totalSlots);
                    m_bottomSlots[i].gameObject.SetActive(false);
                    m_unlockSlots[i].gameObject.SetActive(true);
                    m_unlockSlots[i].Locked = !firstTimeSlotUnlock;
                    m_unlockSlots[i].SetPrice(price);
                    firstTimeSlotUnlock = false;
                }
                else
                {
                    m_unlockSlots[i].gameObject.SetActive(false);
                    m_bottomSlots[i].gameObject.SetActive(true);
                }
            }
        }
        else
        {
            m_unlockSlotGroup.SetActive(false);
        }

        int j = 0;
        List<PlayerInstance> reservePlayers = m_team.Players.Values.Where(p => p.IsReserve).ToList();

        // Reserve players fill the grid slots in order; any overflow goes into the first empty
        // bottom slot.
        foreach (var item in reservePlayers)
        {
            if (j < m_slots.Count)
            {
                m_slots[j++].Init(item);
            }
            else
            {
                m_bottomSlots.Find(x => x.Player == null).Init(item);
            }
        }

        m_unlockStadium.text = string.Format(SmartLocalization.LanguageManager.Instance.GetTextValue("ID_SLOTS_MIN_STADIUM"), GameData.Instance.GetStadiumLevelForSlots(totalSlots));
    }

    /// <summary>
    /// Waits for the end of the frame so that the header and content sizes reflect the latest
    /// layout before they are summed into the preferred height.
    /// </summary>
    private IEnumerator CalculateSize()
    {
        yield return new WaitForEndOfFrame();
        m_layoutElement.preferredHeight = m_header.sizeDelta.y + m_content.sizeDelta.y;
    }

    private void BuyPlayerSlot()
    {
        // Asks for confirmation, then buys through the shop; numSlots is the new slot count, used
        // to price the analytics event and, on success, to rebuild the slots.
        UIManager.Instance.ShowPopup(SmartLocalization.LanguageManager.Instance.GetTextValue("ID_POPUP_SLOT_TITLE"), SmartLocalization.LanguageManager.Instance.GetTextValue("ID_POPUP_SLOT_DESC"), Popup.Mode.ConfirmCancel, (popup) =>
        {
            popup.Hide();
            ShopController.Instance.BuyPlayerSlot((error, numSlots) =>
            {
                int price = GameData.Instance.GetPlayerSlotPrice(numSlots);
                GameAnalyticsSDK.Events.GA_Resource.NewEvent(GameAnalyticsSDK.GAResourceFlowType.Sink, "fp", price, "squadSlot", "squadSlot");
                GameAnalyticsSDK.Events.GA_Design.NewEvent("SquadSlotPurchase:squad_slot");

                if (error != null)
                {
                    UIManager.Instance.ShowPopup("Error", error, Popup.Mode.Ok);
                }
                else
                {
                    RefreshSlots(numSlots);
                }
            });
        });
    }

    private void AddPlayer(TeamReserveSlot slot)
    {
        // The target is the first empty grid slot, then the first empty visible bottom slot, and
        // finally the clicked slot itself, whose current player then becomes the one replaced.
        var availableSlot = m_slots.Find(x => x.Player == null);

        if (availableSlot == null)
        {
            availableSlot = m_bottomSlots.Find(x => x.Player == null && x.gameObject.activeInHierarchy);
        }

        if (availableSlot == null)
        {
            availableSlot = slot;
        }

        var other = availableSlot.Player;

        // With a player picked in the selector, that player goes into the target slot, after a
        // confirmation when the slot is occupied. Without one, a filled slot is reported through
        // OnPlayerReserveSelected and an empty slot opens the player market.
        if (MainMenu.Instance.PlayerSelectorPopup.HasElements && availableSlot != null)
        {
            var pi = MainMenu.Instance.PlayerSelectorPopup.CurrentPlayer;

            if (other != null)
            {
                var text = string.Format("Are you sure you want to replace {0} with {1} ?", other.FullName, pi.FullName);
                MainMenu.Instance.ShowPopup("Player Replacement", text, Popup.Mode.ConfirmCancel,
                    (popup) =>
                    {
                        popup.Hide();
                        AddPlayerToReserve(pi, other, availableSlot);
                    });
            }
            else
            {
                AddPlayerToReserve(pi, other, availableSlot);
            }
        }
        else
        {
            if (slot.Player != null)
            {
                if (OnPlayerReserveSelected != null)
                {
                    OnPlayerReserveSelected(slot);
                }
            }
            else
            {
                MainMenu.Instance.OpenPlayerMarker();
            }
        }
    }

    private void AddPlayerToReserve(PlayerInstance pi, PlayerInstance other, TeamReserveSlot availableSlot)
    {
        // The slot shows the new player only after the team update reports success.
        User.Instance.Team.AddPlayerToReserve(pi, other, (error) =>
        {
            if (error != null)
            {
                UIManager.Instance.ShowPopup("Error", error, Popup.Mode.Ok);
            }
            else
            {
                availableSlot.Init(pi);
                OnPlayerAddedToReserve();
            }
        });
    }

    public void RemovePlayer(PlayerInstance player)
    {
        // Looks in the grid first, then the bottom row, and matches by ID; a player found in no
        // slot is ignored.
        var slot = m_slots.Find(x => x.Player != null && x.Player.ID == player.ID);
        if (slot == null)
        {
            slot = m_bottomSlots.Find(x => x.Player != null && x.Player.ID == player.ID);
        }

        if (slot != null)
        {
            slot.Init(null);
        }
    }
}
