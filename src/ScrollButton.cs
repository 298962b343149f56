/*
 * Scrolls a ScrollRect at a fixed velocity while the button is held down and stops it on release.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class ScrollButton : MonoBehaviour, IPointerDownHandler, IPointerUpHandler
{
    [SerializeField] private ScrollRect m_scrollRect;
    [SerializeField] private Vector2 m_velocity;

    private bool m_isPressed;


    public void OnPointerDown(PointerEventData eventData)
    {
        m_isPressed = true;
    }

    public void OnPointerUp(PointerEventData eventData)
    {
        m_isPressed = false;
        m_scrollRect.velocity = Vector2.zero;
    }

    /// <summary>
    /// Velocity is rewritten every frame while pressed so it stays at m_velocity; release sets it
    /// to zero.
    /// </summary>
    private void Update()
    {
        if(!m_isPressed)
        {
            return;
        }

        m_scrollRect.velocity = m_velocity;
    }
}
