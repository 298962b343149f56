/*
 * Keeps the camera behind the ball at a set distance and height, clamping the ball's x and z to
 * the panning limits and easing position and rotation each frame toward that offset and a fixed
 * downward look; SecondHalfStarted flips the side.
 */
using UnityEngine;

public class CameraController : MonoBehaviour
{
    [SerializeField]
    private float m_distanceFromBall;

    [SerializeField]
    private float m_heightFromBall;

    [SerializeField]
    private float m_damping;

    [SerializeField]
    private float m_horizonalPanning;

    [SerializeField]
    private float m_verticalPanning;

    [SerializeField]
    private Ball m_ball;

    [SerializeField]
    private float m_angularDamping = 1f;

    private void Start()
    {
        // Starts at twice the height and twice the offset z, then Update eases in: with the ball
        // at z 0, distance 10 and height 8, it starts at y 16, z −20 and settles at y 8, z −10.
        transform.position = new Vector3(
                Mathf.Clamp(m_ball.transform.position.x, -m_horizonalPanning, m_horizonalPanning), m_heightFromBall * 2f,
                (Mathf.Clamp(m_ball.transform.position.z, -m_verticalPanning, m_verticalPanning) - m_distanceFromBall) * 2f
            );
    }

    private void Update()
    {
        Vector3 newPosition = 
            new Vector3(
                Mathf.Clamp(m_ball.transform.position.x, -m_horizonalPanning, m_horizonalPanning), m_heightFromBall,
                Mathf.Clamp(m_ball.transform.position.z, -m_verticalPanning, m_verticalPanning) - m_distanceFromBall
            );
        // Covers a fraction dt·damping of the remaining gap each frame, so the approach is
        // exponential.
        transform.position = Vector3.Lerp(transform.position, newPosition, Time.deltaTime * m_damping);

        PlayerEntity player = Simulation.Instance.PlayerBall;

        // The look direction depends only on distance and height, not on the ball.
        transform.rotation = Quaternion.Lerp(
            transform.rotation, 
            Quaternion.LookRotation(new Vector3(0,-m_heightFromBall,m_distanceFromBall).normalized), 
            Time.deltaTime * m_angularDamping
        );
    }

    public void SecondHalfStarted()
    {
        // Negating the distance puts the camera on the other z side and reverses its look
        // direction.
        m_distanceFromBall *= -1f;
    }
}
