/*
 * Runs a cinematic camera sequence around a player's special move. Begin arms it and subscribes to
 * the player's trigger. Update counts down on unscaled time, eases into slow motion, and then
 * fades to black and cuts to a shot placed on the goal side of the player, looking back at them.
 * Once the move fires, the camera turns toward the goal while time eases back to normal. Stop
 * fades, restores the saved camera pose and disables this component, which re-enables the regular
 * controller.
 */
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;

public class CameraSpecialMove : MonoBehaviour {

    [SerializeField]
    CameraController m_controller;
    [SerializeField]
    float m_targetDistance;
    [SerializeField]
    float m_targetHeight;
    [SerializeField]
    Vector3 m_targetLookAtOffset;
    [SerializeField]
    float m_slowTimeDuration = 1.5f;
    [SerializeField]
    float m_slowTimeScale = 0.3f;
    [SerializeField]
    AnimationCurve m_slowCurve;
    [SerializeField]
    float m_moveSpeed = 5;
    [SerializeField]
    float m_rotationSpeed = 5;
    [SerializeField]
    float m_startTriggerTime = 0.5f;
    [SerializeField]
    Image m_blackScreen;

    PlayerEntity m_target;
    bool m_slowDownTime = true;
    bool m_startTransition = true;
    bool m_restoreTime = false;
    Vector3 m_camPos = Vector3.zero;
    Quaternion m_camRot = Quaternion.identity;
    float m_startSlowTime;
    float m_startTime;
    float m_actionTriggerTime;
    bool m_lookAtGoal = false;

    void OnEnable()
    {
        
    }

    void OnDisable()
    {
        m_controller.enabled = true;
    }

    public void Begin(PlayerEntity target, float actionTriggerTime)
    {
        m_target = target;
        enabled = true;
        m_startTransition = true;
        m_restoreTime = false;
        m_slowDownTime = true;
        m_lookAtGoal = false;
        m_startTime = Time.time;
        m_startSlowTime = -1;
        // The countdown ends m_startTriggerTime early so the cut lands before the move. For
        // example, 2.0 with the default 0.5 gives 1.5 seconds.
        m_actionTriggerTime = actionTriggerTime - m_startTriggerTime;

        target.OnSpecialMoveTriggered += OnSpecialMoveTriggered;
        Debug.Log(m_actionTriggerTime + " ----- " + actionTriggerTime);
    }

    void OnSpecialMoveTriggered(PlayerEntity pe)
    {
        // Unsubscribes on any trigger, but only the current target switches on the goal-facing,
        // time-restoring phase.
        pe.OnSpecialMoveTriggered -= OnSpecialMoveTriggered;
        if (pe == m_target)
        {
            m_lookAtGoal = true;
            m_restoreTime = true;
        }
    }

    public void Stop()
    {
        if (!enabled)
        {
            return;
        }
        Time.timeScale = 1;
        CancelInvoke("Stop");
        // The fade and pose restore run only after the cut has disabled the regular controller.
        if (!m_controller.enabled)
        {
            m_blackScreen.enabled = true;
            // SetUpdate(true) runs the tween on unscaled time, so it plays at normal speed
            // whatever the time scale is.
            m_blackScreen.DOColor(new Color(0, 0, 0, 1.0f), 0.25f).SetUpdate(true).OnComplete(()=>
            {
                transform.position = m_camPos;
                transform.rotation = m_camRot;

                // Disabling runs OnDisable, which hands control back to the regular controller.
                enabled = false;
                m_blackScreen.DOColor(new Color(0, 0, 0, 0.0f), 0.25f).SetUpdate(true).OnComplete(()=>
                {
                    m_blackScreen.enabled = false;
                });
            });
            
        }
    }

    void Update()
    {
        // Counts down on unscaled time so slow motion doesn't stretch the countdown.
        m_actionTriggerTime -= Time.unscaledDeltaTime;
        if (m_actionTriggerTime <= 0.25f && m_slowDownTime)
        {
            if (m_startSlowTime < 0)
            {
                m_startSlowTime -= Time.unscaledDeltaTime;
            }
            m_startSlowTime -= Time.unscaledDeltaTime;
            float t = 1.0f - m_startSlowTime / m_slowTimeDuration;
            if (t > 1f)
            {
                t = 1;
                m_slowDownTime = false;
                m_startSlowTime = Time.time;
            }
            // A curve output of 0 keeps normal speed and 1 gives m_slowTimeScale. For example, 0.5
            // with the default 0.3 gives 0.65.
            Time.timeScale = Mathf.Lerp(1, m_slowTimeScale, m_slowCurve.Evaluate(t));
        }

        if (m_actionTriggerTime <= 0)
        {

            // On the first frame past the countdown, fades to black, saves the camera pose for
            // Stop, disables the regular controller and cuts to the close shot, then fades back
            // in.
            if (m_startTransition)
            {
                m_startTransition = false;
                m_blackScreen.enabled = true;
                m_blackScreen.DOColor(new Color(0, 0, 0, 1.0f), 0.25f).SetUpdate(true).OnComplete(()=>
                {
                    m_target.PlaySpecialMoveFX();
                    m_camPos = transform.position;
                    m_camRot = transform.rotation;
                    m_controller.enabled = false;
                    Vector3 targetDirection = m_target.Team.OpponentGoalPosition - m_target.transform.position;
                    targetDirection.y = 0;
                    targetDirection.Normalize();
                    // Starts three times farther out than the tracking distance used below, so the
                    // camera then drifts in.
                    transform.position = m_target.transform.position + targetDirection * m_targetDistance*3 + Vector3.up * m_targetHeight;
                    transform.rotation = Quaternion.LookRotation(m_target.transform.position + Vector3.up * m_targetHeight - transform.position, Vector3.up);
                    m_blackScreen.DOColor(new Color(0, 0, 0, 0.0f), 0.25f).SetUpdate(true).OnComplete(()=>
                    {
                        m_blackScreen.enabled = false;
                    });
                });
                
            }
            else if (m_restoreTime)
            {
                // Eases time back from slow motion over m_slowTimeDuration, measured from when
                // full slow motion was reached. When the ease ends, it schedules Stop two seconds
                // later and ends the restore phase.
                float dt = Time.time - m_startSlowTime;
                float t = dt / m_slowTimeDuration;
                if (t > 1)
                {
                    
                    t = 1;
                    Invoke("Stop", 2);
                    m_restoreTime = false;
                }
                Time.timeScale = Mathf.Lerp(m_slowTimeScale, 1, m_slowCurve.Evaluate(t));
            }

            // Before the trigger the camera looks at the player at m_targetHeight, and afterwards
            // it turns toward the opponent goal.
            if (m_lookAtGoal)
            {
                Vector3 dd = m_target.Team.OpponentGoalPosition - transform.position;
                transform.rotation = Quaternion.Slerp(transform.rotation, Quaternion.LookRotation(dd, Vector3.up), m_rotationSpeed * Time.unscaledDeltaTime);
            }
            else
            {
                transform.rotation = Quaternion.Slerp(transform.rotation, Quaternion.LookRotation(m_target.transform.position + Vector3.up * m_targetHeight - transform.position, Vector3.up), m_rotationSpeed * Time.unscaledDeltaTime);
            }
            Vector3 targetDirection1 = m_target.Team.OpponentGoalPosition - m_target.transform.position;
            targetDirection1.y = 0;
            targetDirection1.Normalize();
            Vector3 targetPosition = m_target.transform.position + targetDirection1 * m_targetDistance + Vector3.up * m_targetHeight; ;
            // Position follows with scaled delta time, so it moves slower in slow motion, while
            // rotation uses unscaled time.
            transform.position = Vector3.Lerp(transform.position, targetPosition, Time.deltaTime);
        }
    }
}
