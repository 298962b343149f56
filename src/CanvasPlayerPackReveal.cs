/*
 * Assigns the camera tagged MainCamera to this object's Canvas at start, so the canvas renders
 * through that camera.
 */
using System;
using UnityEngine;

[Serializable]
public class CanvasPlayerPackReveal : UnityEngine.MonoBehaviour
{
    public virtual void Start()
    {
        AnimationCanvas = (Canvas) gameObject.GetComponent(typeof(Canvas));
        // Needs an active object tagged MainCamera that carries a Camera.
        RenderCam = (Camera) GameObject.FindWithTag("MainCamera").GetComponent(typeof(Camera));
        AnimationCanvas.worldCamera = RenderCam;
    }

    public virtual void Main()
    {
    }

    public Camera RenderCam;

    private Canvas AnimationCanvas;
}
