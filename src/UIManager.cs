/*
 * Scene-wide UI service found lazily through Instance. It shows a shared message popup and a
 * formation popup, wiring callers' handlers into them. As a canvas raycast filter, it can block
 * input or limit it to one target rectangle.
 */
using System;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class UIManager : MonoBehaviour, ICanvasRaycastFilter
{
    private static UIManager s_instance;
    public static UIManager Instance
    {
        get
        {
            if (s_instance == null)
                s_instance = FindObjectOfType<UIManager>();
            return s_instance;
        }
    }

    [SerializeField]
    private Popup m_popup;

    [SerializeField]
    private FormationPopup m_formationPopup;

    private bool m_enableInput = true;
    public bool EnableInput { get { return m_enableInput; } set { m_enableInput = value; } }

    private RectTransform m_target;
    public RectTransform InputTarget { get { return m_target; } set { m_target = value; } }

    public Popup ShowPopup(string title, string content, Popup.Mode mode, Action<Popup> onOk = null, Action<Popup> onCancel = null)
    {
        m_popup.Show(title, content, mode);
        // One popup object is shared, so each call replaces the previous handlers; without a
        // handler, OK and Cancel simply hide the popup.
        m_popup.OnOk = () =>{
            if (onOk != null)
                onOk(m_popup);
            else
                m_popup.Hide();
        };
        m_popup.OnCancel = () => {
            if (onCancel != null)
                onCancel(m_popup);
            else
                m_popup.Hide();
        };

        // Moving it to last sibling draws it above the other children of its parent.
        m_popup.transform.SetAsLastSibling();

        return m_popup;
    }

    public void ShowFormationPopup(Team team, Action<FormationPopup> onOk, Action<FormationPopup> onCancel)
    {
        m_formationPopup.Show(team);
        // Unlike ShowPopup there is no default hide: a null handler leaves the formation popup
        // open.
        m_formationPopup.OnOk = () =>{
            if (onOk != null)
                onOk(m_formationPopup);
        };
        m_formationPopup.OnCancel = () => {
            if (onCancel != null)
                onCancel(m_formationPopup);
        };

        m_formationPopup.transform.SetAsLastSibling();
    }

    public bool IsRaycastLocationValid(Vector2 sp, Camera eventCamera)
    {
        // With no target, EnableInput alone decides; with a target, only points inside its
        // rectangle pass and EnableInput is ignored.
        if (m_target == null)
            return EnableInput;

        return RectTransformUtility.RectangleContainsScreenPoint(m_target, sp, eventCamera); 
    }
}
