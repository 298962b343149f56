/*
 * Shows the tutorial overlay: a text box placed at the top, centre or bottom, a pointer arrow, a
 * looping swipe hint and a name-entry popup. Tutorial steps call ShowDialog, ShowArrow and
 * ShowSwipeAnim to guide the player, and Hide to reset everything. The arrow either sits at a
 * fixed point or follows a Transform that Update re-reads each frame. Update also fires the
 * ShowDialog callback on a left mouse press while one is set.
 */
using System;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

public class TutorialDialog : MonoBehaviour
{
    [SerializeField] Text m_text;
    [SerializeField] GameObject m_dialog;
    [SerializeField] GameObject m_setNamePopup;
    [SerializeField] InputField m_nameInput;
    [SerializeField] GraphicRaycaster m_graphicRayCaster;

    [SerializeField] Transform m_arrow;
    [SerializeField] GameObject m_swipeAnim;

    Tweener m_swipeTweener;

    Transform m_arrowTarget;

    System.Action OnClick;
    System.Action<string> OnNameClick;

    /// <summary>
    /// Cached in Awake from the dialog's scene position. Top uses it and Bottom mirrors it, so a
    /// top value of 300 puts Bottom at -300; the dialog must therefore start at its top position.
    /// </summary>
    float m_topY;

    void Awake()
    {
        m_topY = m_dialog.transform.localPosition.y;
    }

    public void ShowDialog(string text, System.Action onClick = null, DialogPos pos = DialogPos.Top)
    {
        // Replaces any earlier callback; passing null means mouse presses trigger nothing.
        OnClick = onClick;
        m_text.text = text;
        gameObject.SetActive(true);
        m_dialog.SetActive(true);
        switch (pos)
        {
            case DialogPos.Top:
                m_dialog.transform.localPosition = new Vector3(m_dialog.transform.localPosition.x, m_topY, m_dialog.transform.localPosition.z);
                break;
            case DialogPos.Center:
                m_dialog.transform.localPosition = new Vector3(m_dialog.transform.localPosition.x, 0, m_dialog.transform.localPosition.z);
                break;
            case DialogPos.Bottom:
                m_dialog.transform.localPosition = new Vector3(m_dialog.transform.localPosition.x, -m_topY, m_dialog.transform.localPosition.z);
                break;

        }
    }

    public void ShowArrow(Transform target, Quaternion rotation)
    {
        m_arrowTarget = target;

        gameObject.SetActive(true);
        m_arrow.gameObject.SetActive(true);
        // Placed at once so the arrow does not show at its old spot for a frame before Update
        // moves it.
        m_arrow.position = m_arrowTarget.transform.position;
        m_arrow.rotation = rotation;
    }

    /// <summary>
    /// Leaves m_arrowTarget unchanged: if one is still set from the Transform overload, Update
    /// moves the arrow back to it on the next frame.
    /// </summary>
    public void ShowArrow(Vector2 pos, Quaternion rotation)
    {
        gameObject.SetActive(true);
        m_arrow.gameObject.SetActive(true);
        m_arrow.position = pos;
        m_arrow.rotation = rotation;
    }

    public void HideArrow()
    {
        m_arrow.gameObject.SetActive(false);
        m_arrowTarget = null;
    }

    public void Hide()
    {
        HideDialog();
        m_swipeAnim.SetActive(false);
        HideArrow();
        gameObject.SetActive(false);
        m_graphicRayCaster.enabled = false;
        m_setNamePopup.SetActive(false);
        // Clearing the callback means a later mouse press does nothing until ShowDialog sets a new
        // one.
        OnClick = null;
    }

    public void HideDialog()
    {
        m_dialog.SetActive(false);
    }

    public void ShowNameSelection(string text, System.Action<string> onClick)
    {
        m_dialog.SetActive(true);
        // The raycaster is enabled for name entry so the popup can receive clicks; Hide disables
        // it again.
        m_graphicRayCaster.enabled = true;
        OnNameClick = onClick;
        m_text.text = text;
        gameObject.SetActive(true);
        m_setNamePopup.SetActive(true);
    }

    public void ConfirmNameSelection()
    {
        // Empty input is ignored and the popup stays open.
        if(!string.IsNullOrEmpty(m_nameInput.text))
        {
            OnNameClick(m_nameInput.text);
        }
    }

    public void ShowSwipeAnim(Vector2 startPos, Vector2 endPos)
    {
        gameObject.SetActive(true);
        m_swipeAnim.SetActive(true);
        m_swipeAnim.transform.position = startPos;
        // Moves from start to end in 2 seconds, restarting with no end (-1 loops), and runs
        // independently of Time.timeScale.
        m_swipeTweener = m_swipeAnim.transform.DOMove(endPos, 2).SetLoops(-1).SetUpdate(true);
    }

    public void StopSwipeAnim()
    {
        m_swipeTweener.Kill();
        m_swipeAnim.SetActive(false);
    }

    void Update()
    {
        if(Input.GetMouseButtonDown(0) && OnClick != null)
        {
            OnClick();
        }

        if (m_arrowTarget != null)
            m_arrow.position = m_arrowTarget.transform.position;
    }

    public enum DialogPos
    {
        Top,
        Center,
        Bottom
    }
}
