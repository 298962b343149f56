/*
 * Wraps a player card panel as a popup that pops in and out with DOTween scale tweens. Awake
 * relays the panel's button events to this class's actions, skipping any with no listener. Show
 * with a player fills the panel first, plain Show reuses its contents, and Hide shrinks it and
 * deactivates the object afterwards.
 */
using System.Linq;
using UnityEngine;
using DG.Tweening;
using UnityEngine.UI;
using System;

public class PlayerCardPopup : MonoBehaviour
{
    //References
    [SerializeField] PlayerCardPanel m_playerCardPanel;

    //Actions
    public Action OnSub;
    public Action<PlayerInstance> OnTransfer;
    public Action<PlayerInstance> OnSell;
    public Action<PlayerInstance> OnUpgrade;
    public Action OnShow;

    //Settings
    [SerializeField] float m_popInTime = 0.25f;
    [SerializeField] Ease m_popInScaleEase = Ease.InQuint;
    [SerializeField] Ease m_popOutScaleEase = Ease.OutQuint;

    public PlayerCardPanel CardPanel
    {
        get
        {
            return m_playerCardPanel;
        }
    }

    void Awake()
    {
        m_playerCardPanel.OnSubstitute += OnSubClicked;
        m_playerCardPanel.OnTransfer += OnTransferClicked;
        m_playerCardPanel.OnSell += p => { if (OnSell != null) OnSell(p); };
        m_playerCardPanel.OnUpgrade += p => { if (OnUpgrade != null) OnUpgrade(p); };
    }

    public void Show(PlayerInstance tp, PlayerCardPanel.Mode mode=PlayerCardPanel.Mode.TeamPlayer)
    {
        m_playerCardPanel.Setup(tp, mode);

        //Cancel the waiting Disable call
        if (IsInvoking("Disable"))
            CancelInvoke("Disable");

        // Runs after the pending Disable is cancelled, so a quick Hide then Show does not switch
        // the popup off once Hide's delay ends.
        Show();
    }


    /// <summary>
    /// Displays the player card popup panel using the inforrmation already
    /// set from a previous Show() call. Use this when you dont want to refresh
    /// the popup
    /// </summary>
    public void Show()
    {
        // Starting from zero makes every Show grow from nothing; OnShow fires only when scale
        // reaches one.
        m_playerCardPanel.transform.localScale = Vector3.zero;
        m_playerCardPanel.transform.DOScale(new Vector3(1f, 1f, 1f), m_popInTime).SetEase(m_popInScaleEase).OnComplete(() =>
        {
            if (OnShow != null)
            {
                OnShow();
            }
        });
        gameObject.SetActive(true);
    }

    private void OnSubClicked()
    {
        if (OnSub != null)
        {
            OnSub();
        }
    }

    public void OnTransferClicked(PlayerInstance player)
    {
        if (OnTransfer != null)
        {
            OnTransfer(player);
        }
    }

    public void RefreshData()
    {
        m_playerCardPanel.UpdateValues();
    }

    public void Hide()
    {
        m_playerCardPanel.transform.DOScale(0f, m_popInTime).SetEase(m_popOutScaleEase);
        // Disable is found by name here and in Show's cancel check, so renaming the method breaks
        // both.
        Invoke("Disable", m_popInTime);
    }

    public void UpdatePlayerPanel()
    {
        m_playerCardPanel.UpdateValues();
    }

    private void Disable()
    {
        gameObject.SetActive(false);
    }
}
