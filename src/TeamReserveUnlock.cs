/*
 * Buy panel for a locked reserve slot: Locked switches between the lock and buy groups, SetPrice
 * writes the cost, and Buy raises OnBuy, which the reserve panel routes to its purchase flow.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class TeamReserveUnlock : MonoBehaviour
{
    [SerializeField] private GameObject m_lockGroup;
    [SerializeField] private GameObject m_buyGroup;
    [SerializeField] private Text m_price;

    /// <summary>
    /// Starts true, but the two groups change only once Locked is set.
    /// </summary>
    private bool m_isLocked = true;

    public Action OnBuy;

    public bool Locked
    {
        get { return m_isLocked; }
        set
        {
            m_isLocked = value;
            m_lockGroup.SetActive(m_isLocked);
            m_buyGroup.SetActive(!m_isLocked);
        }
    }

    public void Buy()
    {
        if (OnBuy != null)
        {
            OnBuy();
        }
    }

    public void SetPrice(int price)
    {
        m_price.text = price.ToString();
    }
}
