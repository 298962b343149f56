/*
 * Shows a building upgrade confirmation. Show fills in the localized title, time and price, spawns
 * a preview model under m_root and moves the preview camera to the stadium or coach-building
 * anchor. Close hides the popup and turns the island camera back on. Confirm runs the action
 * passed to the last Show.
 */
using UnityEngine;
using System;
using UnityEngine.UI;
using SmartLocalization;

public class BuildingUpgradePopup : MonoBehaviour
{
    [SerializeField]
    private Text m_title;

    [SerializeField]
    private Text m_timeLeftUpgrade;

    [SerializeField]
    private Text m_costUpgrade;

    [SerializeField]
    private GameObject m_root;

    [SerializeField]
    private Camera m_camera;

    [SerializeField]
    private Camera m_islandCamera;

    [SerializeField]
    private Transform m_camStadiumAnchor;

    [SerializeField]
    private Transform m_camCoachBuildingAnchor;

    [SerializeField]
    private Button m_confirmButton;

    private bool m_isStadium;

    private GameObject m_go;

    public Action m_onConfirm;

    public Button ConfirmButton
    {
        get
        {
            return m_confirmButton;
        }
    }

    public void Show(bool stadium, int level, TimeSpan time, int price, GameObject prefab, Action onConfirm)
    {
        string body = LanguageManager.Instance.GetTextValue("ID_UPGRADE_LEVEL");
        // The localized text is used as a format string, with the level as argument {0}.
        m_title.text = string.Format(body, level);
        // Only one preview exists at a time, because the previous instance is destroyed before the
        // new prefab is instantiated.
        if (m_go != null) Destroy(m_go);
        m_onConfirm = onConfirm;
        m_islandCamera.enabled = false;
        gameObject.SetActive(true);
        m_root.SetActive(true);
        m_go = Instantiate(prefab) as GameObject;       
        // Passing false for worldPositionStays keeps the prefab's local transform relative to
        // m_root.
        m_go.transform.SetParent(m_root.transform, false);     
        m_isStadium = stadium;
        
        m_timeLeftUpgrade.text = StringUtility.ConvertTime(time);
        m_costUpgrade.text = price.ToString();

        if (m_isStadium)
        {
            m_camera.transform.localRotation = m_camStadiumAnchor.transform.localRotation;
            m_camera.transform.localPosition = m_camStadiumAnchor.transform.localPosition;
        }
        else
        {
            m_camera.transform.localRotation = m_camCoachBuildingAnchor.transform.localRotation;
            m_camera.transform.localPosition = m_camCoachBuildingAnchor.transform.localPosition;
        }
    }

    public void Close()
    {
        gameObject.SetActive(false);
        m_root.SetActive(false);
        m_islandCamera.enabled = true;
    }

    public void Confirm()
    {
        m_onConfirm();
    }
}
