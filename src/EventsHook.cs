/*
 * Limits UI raycasts on this object to points inside m_target's rectangle, and accepts every point
 * when no target is set.
 */
using UnityEngine;
using UnityEngine.UI;

public class EventsHook : MonoBehaviour, ICanvasRaycastFilter
{
    [SerializeField] private RectTransform m_target;

    public bool IsRaycastLocationValid(Vector2 sp, Camera eventCamera)
    {
        if (m_target == null)
            return true;

        return RectTransformUtility.RectangleContainsScreenPoint(m_target, sp, eventCamera);
    }
}
