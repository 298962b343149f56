/*
 * Debug helper: whenever the target transform moves, it calls the entity's Move with the new
 * position, true and 0.9f.
 */
using UnityEngine;

public class DebugEntity : MonoBehaviour
{

    #region fields

    [SerializeField]
    private PlayerEntity entity;

    [SerializeField]
    private Vector3 destination;

    [SerializeField]
    private Transform m_target;

    private Vector3 prev;

    #endregion

    private void Start()
    {
    }

    private void Update()
    {
        // Comparing with the last position sent means Move is called only on frames where the
        // target actually moved.
        if (m_target.position != prev)
        {
            prev = m_target.position;
            entity.Move(m_target.position, true,0.9f);
        }
    }
}
