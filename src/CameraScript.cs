using UnityEngine;

/// <summary>
/// Tutorial camera. While enabled it turns off CameraController so the two never fight over the
/// transform.
/// </summary>
public class CameraScript : MonoBehaviour
{
	// The transform the camera follows
	public Transform target;
	public float distance = 40.0f; // Distance from target
	public float height = 5.0f; // Height from target
	public float heightDamping = 2.0f;
	public float rotationDamping = 3.0f;
    [SerializeField]
    CameraController m_controller;
    Vector3 m_dir;

    void OnEnable()
    {
        m_controller.enabled = false;
    }

    void OnDisable()
    {
        m_controller.enabled = true;
    }

	void LateUpdate ()
	{
		if(!target)
		    return;

        // Looks along the line to the target, so the rotation stays valid while the position lags
        // behind.
        m_dir = (target.position - transform.position).normalized;
		
        // The wanted position of our camera
		Vector3 wantedPosition = target.position - Vector3.forward * distance;
		// Height position is constant
		wantedPosition = new Vector3(wantedPosition.x, height, wantedPosition.z);
		// Interpolate between current position and wanted position by interpolant
		transform.position = Vector3.Lerp (transform.position, wantedPosition, Time.deltaTime * 0.25f);
		
		// Destination quaternion
		Quaternion wantedQuaternion = Quaternion.LookRotation (m_dir);
		// Interpolate rotation between previous and desired rotation by interpolant
		transform.rotation = Quaternion.Lerp (transform.rotation, wantedQuaternion, Time.deltaTime);		
	}

    /// <summary>
    /// Switches ends for the second half, the same way as CameraController.
    /// </summary>
    public void SecondHalfStarted()
    {
        distance *= -1f;
    }
}
