/*
 * Drives a 3D island view drawn by its own camera and shown through this UI element. A click on
 * the element is mapped into that camera's viewport and raycast to detect the stadium or coach
 * building. Dragging orbits the camera around a pivot, and a pinch or the mouse wheel zooms
 * between set distances. SetCameraMode moves the camera to a preset and swaps its render target.
 * Mouse-wheel zoom is read in Update only while the pointer is over the element, tracked by the
 * enter and exit handlers.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using UnityEngine.Rendering;
using Playground;

using MsgPack;
using DG.Tweening;

public class IslandController : MonoBehaviour, IPointerClickHandler, IDragHandler, IPointerEnterHandler, IPointerExitHandler
{

    public Camera Camera
    {
        get { return m_islandCamera; }
    }

    /// <summary>
    /// When true, clicks on the coach building are ignored.
    /// </summary>
    public bool EnableOnlyStadium { get; set; }
    /// <summary>
    /// When true, clicks on the stadium are ignored.
    /// </summary>
    public bool EnableOnlyCoach { get; set; }

    public enum ECameraMode
    {
        Island = 1,
        Stadium = 10,
        CoachBuilding = 20
    }

    [Serializable]
    public class CameraMode
    {
        public ECameraMode m_mode;
        public Vector3 m_position;
        /// <summary>
        /// Assigned as the camera's target texture; null makes Unity render that camera to the
        /// screen.
        /// </summary>
        public RenderTexture m_rt;
        public Vector3 m_lookAt = Vector3.zero;
    }

    [SerializeField]
    private Camera m_islandCamera;

    [SerializeField]
    private Vector3 m_pivot = Vector3.zero;

    [SerializeField]
    private float m_rotationSpeed = 5.0f;

    [SerializeField]
    private float m_minZoom = 50.0f;

    [SerializeField]
    private float m_maxZoom = 100.0f;

    [SerializeField]
    private List<CameraMode> m_modes;

    [SerializeField]
    private AudioSource m_buildingClickAudio;

    private bool m_pointerIn = false;

	private void Awake()
	{
        // The maximum zoom is replaced by the camera's starting distance from the pivot, so
        // zooming out never goes past where the camera starts.
        m_maxZoom = Vector3.Distance(m_islandCamera.transform.position, m_pivot);
    }

	public void OnPointerClick(PointerEventData eventData)
    {
        // A click that ends a drag is ignored so orbiting does not select a building.
        if(eventData.dragging)
        {
            return;
        }

        RectTransform rt = GetComponent<RectTransform>();

        Vector2 localPoint;
        RectTransformUtility.ScreenPointToLocalPointInRectangle(rt, eventData.position, Camera.main, out localPoint);

        // Maps the local point to 0..1 across the rect, taking the rect as centred on its pivot;
        // for a width of 400, a local x of -200 gives 0 and 100 gives 0.75. The result is used as
        // a viewport point of the island camera.
        float x = (localPoint.x + rt.rect.width / 2f) / rt.rect.width;
        float y = (localPoint.y + rt.rect.height / 2f) / rt.rect.height;
        localPoint = new Vector2(x, y);

        Debug.Log(localPoint);

        Ray ray = m_islandCamera.ViewportPointToRay(localPoint);
        RaycastHit hit;
        if (Physics.Raycast(ray, out hit, 10000.0f))
        {
            Debug.Log(hit.transform.name);

            // Check what we clicked
            if (!EnableOnlyCoach && hit.transform.CompareTag("Stadium"))
            {
                // This branch is checked first and runs only when EnableOnlyCoach is off;
                // EnableOnlyStadium blocks the coach branch the same way.
                if (m_buildingClickAudio != null)
                {
                    m_buildingClickAudio.Play();
                }

                if (OnStadiumClicked != null)
                {
                    OnStadiumClicked();
                }
            }
            else if (!EnableOnlyStadium && hit.transform.CompareTag("CoachBuilding"))
            {
                if (m_buildingClickAudio != null)
                {
                    m_buildingClickAudio.Play();
                }

                if (OnCoachBuildingClicked != null)
                {
                    OnCoachBuildingClicked();
                }
            }
        }
    }

    

    public void SetCameraMode(ECameraMode mode)
    {
        if (m_islandCamera == null) return;

        // Picks the first preset whose mode matches; the camera takes its position, faces the
        // preset's look-at point and renders into its texture.
        CameraMode cameraMode = m_modes.Find(x => x.m_mode == mode);
        m_islandCamera.transform.position = cameraMode.m_position;
        m_islandCamera.transform.LookAt(cameraMode.m_lookAt);
        m_islandCamera.gameObject.GetComponent<Camera>().targetTexture = cameraMode.m_rt;

    }

    public void OnDrag(PointerEventData eventData)
    {
        // Two or more touches count as a pinch; only the first two are used.
        if(Input.touchCount > 1)
        {
            // Get touch infos
            Touch t1 = Input.GetTouch(0);
            Touch t2 = Input.GetTouch(1);

            // Determine touches' previous positions
            Vector2 t1PreviousPos = t1.position - t1.deltaPosition;
            Vector2 t2PreviousPos = t2.position - t2.deltaPosition;

            // Find the magnitude of the vector between touches
            float prevMagnitude = (t1PreviousPos - t2PreviousPos).magnitude;
            // Spreading the fingers makes the current distance larger than the previous one, so
            // the difference is negative and the sign flip below turns it into a positive value,
            // which zooms in.
            float currMagnitude = (t1.position - t2.position).magnitude;

            // Find difference between touches
            float magnitudeDiff = prevMagnitude - currMagnitude;

            // Zoom
            Zoom(magnitudeDiff * Time.deltaTime * 10.0f * -1.0f);
        }
        else
        {
            // Horizontal drag always turns the camera around the vertical axis through the pivot,
            // before the pitch check below.
            m_islandCamera.transform.RotateAround(m_pivot, Vector3.up, (eventData.delta.x * Time.deltaTime * m_rotationSpeed));

            float currentAngleX = m_islandCamera.transform.eulerAngles.x;
            float newAngleDelta = eventData.delta.y * Time.deltaTime * m_rotationSpeed;

            // The tilt step is skipped when it would leave the 25 to 70 degree band. For example,
            // at 68 degrees a delta of -3 would give 71, so only the turn applies.
            if (currentAngleX - newAngleDelta >= 70.0f || currentAngleX - newAngleDelta <= 25.0f) return;

            m_islandCamera.transform.RotateAround(m_pivot, -m_islandCamera.transform.right, newAngleDelta);
        }
    }

    /// <summary>
    /// A positive value moves the camera forward, toward the pivot. The step is clipped so the
    /// distance stays between m_minZoom and m_maxZoom. For example, at distance 60 with a minimum
    /// of 50, a value of 15 is cut to 10.
    /// </summary>
    private void Zoom(float value)
    {
        float distance = Vector3.Distance(m_islandCamera.transform.position, m_pivot);
        if (distance - value < m_minZoom)
        {
            value = distance - m_minZoom;
        }
        else if (distance - value > m_maxZoom)
        {
            value = distance - m_maxZoom;
        }

        Debug.Log(distance);

        m_islandCamera.transform.position += m_islandCamera.transform.forward * value;

    }

    void Update()
    {
        if (m_pointerIn)
        {
            // Zoom using scrolling
            if (Input.mouseScrollDelta.y != 0.0f)
            {
                // Scroll input is scaled by frame time, so the zoom speed stays similar at
                // different frame rates.
                Zoom(Input.mouseScrollDelta.y * Time.deltaTime * 100.0f);
            }
        }
    }

    public void OnPointerEnter(PointerEventData eventData)
    {
        m_pointerIn = true;
    }

    public void OnPointerExit(PointerEventData eventData)
    {
        m_pointerIn = false;
    }

	public GameObject Island
	{
		get;
		set;
	}

	/// <summary>
	/// Raised after a click on a building tagged "Stadium", following the click sound when one is
	/// set; OnCoachBuildingClicked does the same for "CoachBuilding".
	/// </summary>
	public Action OnStadiumClicked;
    public Action OnCoachBuildingClicked;
}
