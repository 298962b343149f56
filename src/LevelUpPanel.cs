/*
 * Shows the reached level number and scales the panel in. After the pop-in it waits two seconds
 * and hides itself.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using SmartLocalization;
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;

public class LevelUpPanel : MonoBehaviour 
{
    [SerializeField] private Transform m_panel = null;

    [SerializeField] private Text m_level = null;

    [SerializeField] private float m_popInTime = 0.25f;
    [SerializeField] private Ease m_popInScaleEase = Ease.InQuint;
    [SerializeField] private Ease m_popOutScaleEase = Ease.OutQuint;
    [SerializeField] private float m_showRewardTextDelay = 1f;

    public Action OnClose;

    void OnEnable()
    {
    }
        
    public void Show(
        int level)
    {
        m_level.text = level.ToString();

        m_panel.transform.localScale = Vector3.zero;

        m_panel.transform.DOScale(1f, m_popInTime).SetEase(m_popInScaleEase).OnComplete(() =>
        {
            StartCoroutine(PlayAnimation());
        });
    }

    IEnumerator PlayAnimation()
    {
        yield return new WaitForSeconds(2f);

        Hide();
    }

    /// <summary>
    /// Scales the panel out, fires OnClose right away, and calls Disable by name after m_popInTime,
    /// so renaming Disable breaks the deactivation.
    /// </summary>
    public void Hide()
    {
        m_panel.transform.DOScale(0f, m_popInTime).SetEase(m_popOutScaleEase);
        Invoke("Disable", m_popInTime);

        if (OnClose != null)
        {
            OnClose();
        }
    }

    private void Disable()
    {
        gameObject.SetActive(false);
    }
}
