/*
 * Wraps a bag's Animator and quantity label. Callers poll the state properties and call
 * TriggerNextItem or Close to start clips. Calls to OnRevealItem and OnClosed are passed on to the
 * two callbacks.
 */
using UnityEngine;
using UnityEngine.UI;
using System;

public class BagElement : MonoBehaviour
{
    [SerializeField]
    private Animator m_animator;

    [SerializeField]
    private Text m_quantityText;

    public System.Action OnRevealItemCallback;
    public System.Action OnCloseCallback;

    /// <summary>
    /// Each state check reads layer 0 only and compares the current state's name, so during a
    /// transition it still reports the state being left.
    /// </summary>
    public bool IsIdle
    {
        get
        {
            return(m_animator.GetCurrentAnimatorStateInfo(0).IsName("idle"));
        }
    }

    public bool IsDropping
    {
        get
        {
            return(m_animator.GetCurrentAnimatorStateInfo(0).IsName("drop"));
        }
    }

    public bool IsClosing
    {
        get
        {
            return(m_animator.GetCurrentAnimatorStateInfo(0).IsName("close"));
        }
    }

    public void SetQuantity(int quantity)
    {
        m_quantityText.text = quantity.ToString ();
    }

	public void OnRevealItem()
    {
		if (OnRevealItemCallback != null) 
        {
			OnRevealItemCallback ();
		}
	}

    public void TriggerNextItem()
    {
        // Passing normalized time 0 restarts the clip from its start even when it is already
        // playing.
        m_animator.Play("item", 0, 0.0f);
    }

    public void Close()
    {
        // The guard keeps repeated Close calls from restarting the close clip.
        if (!IsClosing)
        {
            m_animator.Play("close", 0, 0.0f);
        }
    }

    public void OnClosed()
    {
        if (OnCloseCallback != null)
        {
            OnCloseCallback ();
        }
    }
}
