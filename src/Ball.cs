/*
 * Moves and animates a match ball two ways: ExecutePass tweens it along a straight line,
 * optionally bent by a curve, while the SetVelocity family loads horizontal and vertical speeds
 * that LateUpdate integrates as a decelerating roll or a gravity arc with bounces. Awake registers
 * idle, pass and shoot states on a state machine that LateUpdate ticks after moving the ball;
 * PassToPlayer and Shoot switch its state with dictionary arguments. Pass fields (direction,
 * source, destination, speeds, total time, lerp) are shared through properties. Pitch must be set
 * before Init, which places the ball and zeroes motion. Per-team pass effects are toggled, then
 * destroyed by countdown.
 */
using UnityEngine;
using DG.Tweening;
using System.Collections.Generic;
using ss.quadrant;

[RequireComponent(typeof(AudioSource))]
public class Ball : MonoBehaviour
{
    public Quadrant TargetShootQuad { get; set; }
    public float Deceleration { get { return m_dec; } }
    /// <summary>
    /// Must be assigned before Init or unpaused play, since Init, MaxSpeedDistance and LateUpdate
    /// all read it.
    /// </summary>
    public Pitch Pitch { get; set; }

    [SerializeField]
    private SpriteRenderer m_renderer;
    [SerializeField]
    private float m_maxScale;

    /// <summary>
    /// Upper end of the ExecutePass speed range and the reference for ApplyRotation: at this speed
    /// the graphic turns one revolution per second.
    /// </summary>
    [SerializeField]
    private float m_speed = 8.0f;
    /// <summary>
    /// Lower end of the ExecutePass speed range, and the speed a ground pass from
    /// SetVelocityWithDestination still has after covering its distance, which is capped at
    /// MaxSpeedDistance.
    /// </summary>
    [SerializeField]
    private float m_minSpeed = 2f;

    /// <summary>
    /// Linear deceleration in units per second squared, taken off m_hVelocity each frame only while
    /// the ball rolls on the ground; airborne balls lose horizontal speed only through bounces.
    /// </summary>
    [SerializeField]
    private float m_dec = 2.5f;

    [SerializeField]
    private AnimationCurve m_scaleCurve;

    [SerializeField]
    private AnimationCurve m_throwCurve;

    [SerializeField]
    private TrailRenderer m_trail;

    /// <summary>
    /// Visual child: its first child is spun by ApplyRotation and carries the pass effects, and its
    /// local height holds the offset set by SetGraphicHeight.
    /// </summary>
    [SerializeField]
    private GameObject m_graphic;

    [SerializeField]
    private AnimationCurve m_dribblingCurve;

    /// <summary>
    /// Only its radius is used, as the height above which a pass is treated as a long ball.
    /// </summary>
    [SerializeField]
    private SphereCollider m_collider;

    public float Radius { get { return m_collider.radius; } }

    /// <summary>
    /// Last zone reported by the pitch, refreshed in LateUpdate only during unpaused play.
    /// </summary>
    private PitchPosition m_pos;
    /// <summary>
    /// Expected pass duration in seconds; the ExecutePass tween sets it to -1 on completion.
    /// </summary>
    private float m_totalPassTime;

    /// <summary>
    /// Init sets both cell positions to the same value, so HasBallChangedCell is false right after
    /// Init.
    /// </summary>
    Vector2 m_previousCellPos = new Vector2(-1, 0);
    Vector2 m_currentCellPos;    

    private bool m_kickSuccess;
    private PlayerEntity m_lastKicker;

    /// <summary>
    /// Set in Init from the goal size and the pitch height as the range that UpdateScale normalises
    /// against.
    /// </summary>
    private float m_minDistanceToScale;
    private float m_maxDistanceToScale;

    public float MaxSpeed { get { return m_speed; } }
    public float MinSpeed { get { return m_minSpeed; } }
    /// <summary>
    /// Extents are half sizes, so this is half the pitch's z depth; longer passes are clamped to it
    /// when computing speed and time.
    /// </summary>
    public float MaxSpeedDistance { get { return Pitch.Bounds.extents.z; } }
    public float Velocity { get { return m_hVelocity; } }
    public Tweener PassTween { get { return m_passTween; } set { m_passTween = value; } }
    public bool IsLongBall { get { return m_useVerticalVelocity; } }
    public float VVelocity { get { return m_vVelocity; } }
    public Vector3 Direction { get { return m_direction; } }
    public Vector3 Destination { get { return m_destination; } }
    public Vector3 SourcePosition { get { return m_sourcePosition; } }
    /// <summary>
    /// Eased tween progress from 0 to 1, or -1 once the tween has completed.
    /// </summary>
    public float CurrentPassLerp { get { return m_currentPassLerp; } }
    public float SimulationSpeed { get { return m_simualtionSpeed; } set { m_simualtionSpeed = value; } }

    public bool HasBallChangedCell
    {
        get
        {
            return m_previousCellPos != m_currentCellPos;
        }
    }

    public PlayerEntity Owner { get; set; }

    public PitchPosition Pos { get { return m_pos; } }

    public PlayerEntity LastKicker { get { return m_lastKicker; } set { m_lastKicker = value; } }
    public float TotalPassTime { get { return m_totalPassTime; } }
    public Ease PassEaseType { get{return m_passEaseType;} }

    /// <summary>
    /// Init passes it in the omitList of the kickoff state.
    /// </summary>
    public static PlayerEntity KickOffReceiver { get; set; }
    public FiniteStateMachine<Ball> FSM { get { return m_fsm; } }

    public bool KickSuccess { get { return m_kickSuccess; } set { m_kickSuccess = value; } }

    public bool EnableTrail
    {
        get { return m_trail.gameObject.activeSelf; }
        set { m_trail.gameObject.SetActive(value); }
    }

    bool m_isShot;

    FiniteStateMachine<Ball> m_fsm = new FiniteStateMachine<Ball>();

    private float m_simualtionSpeed = 1.0f;

    #region Pass Variables
    /// <summary>
    /// m_hVelocity is the speed along m_direction in the ground plane, m_vVelocity the upward
    /// speed, and m_useVerticalVelocity selects the gravity branch of LateUpdate.
    /// </summary>
    float m_hVelocity = 0f;
    float m_vVelocity = 0f;
    float m_currentPassLerp = 0f;
    Vector3 m_destination;
    Vector3 m_sourcePosition;
    Vector3 m_direction;
    bool m_useVerticalVelocity = false;
    enum ePassType
    { 
        eSmoothCurveDamp,
        eVerticalVelocity,
        eVerticalHorzontalVelocity
    }
    Ease m_passEaseType = Ease.OutCubic;
    #endregion
    #region PassFX Variables
    /// <summary>
    /// Slot for team 0's effect; m_ballPassFX2 holds any other team's. Each timer counts down in
    /// LateUpdate and its object is destroyed at zero.
    /// </summary>
    GameObject m_ballPassFX;
    float m_timeDestroyEffect = 0.0f;
    GameObject m_ballPassFX2;
    float m_timeDestroyEffect2 = 0.0f;
    #endregion

    private Tweener m_passTween;

    public System.Action OnBallOutside;
    public System.Action OnPassComplete;

    #region Member Methods

    void Awake ()
    {
        // The ball is moved by tweens and by LateUpdate writing its position directly, so the
        // rigidbody takes no part in contacts.
        GetComponent<Rigidbody>().detectCollisions = false;
        this.m_fsm.RegisterState (new BallStateIdle ());
        this.m_fsm.RegisterState (new BallStatePass ());
        this.m_fsm.RegisterState (new BallStateShoot ());
        this.m_fsm.Configure<BallStateIdle>(this);

        // Hidden until PassToPlayer is called with showTrail.
        m_trail.gameObject.SetActive (false);
    }

    public void Init(bool kickoff = true)
    {
        // The ball starts at the pitch transform's origin.
        transform.position = Pitch.transform.position;
        m_previousCellPos = m_currentCellPos = Pitch.WorldToCellPosition(transform.position);

        if (kickoff)
        {
            // Owner must be set when kickoff is true; the kickoff state receives KickOffReceiver
            // in its omit list.
            this.Owner.FSM.ChangeState<StateKickoff> (new Dictionary<string, object> {
                { "omitList", new List<PlayerEntity> { KickOffReceiver } }
            });
        }

        m_minDistanceToScale = Pitch.GoalSize * 1.0f;
        m_maxDistanceToScale = Pitch.Height;

        // Zero horizontal speed makes LateUpdate skip movement and hide pass effects until a new
        // velocity or tween is set.
        m_vVelocity = m_hVelocity = 0f;
        m_destination = transform.position;
        m_sourcePosition = transform.position;
    }

    /// <summary>
    /// dict must hold a PlayerEntity under playerEntity and a bool under success, or the lookups or
    /// casts throw; the same dictionary, possibly with throwBall added, is handed to BallStatePass.
    /// </summary>
    public void PassToPlayer(Dictionary<string, object> dict, PlayerEntity sender,
                                  bool playSound, bool showTrail)
    {

        Debug.Log (string.Format (
            "Ball:BallStatePass:PassToPlayer {0}->{1}", 
            sender.PitchPosition, 
            ((PlayerEntity)dict ["playerEntity"]).PitchPosition
            )
        );

        this.m_lastKicker = sender;
        m_kickSuccess = (bool)dict ["success"];

        if (showTrail)
        {
            EnableTrail = true;
        }

        if (playSound)
        {
            // pick a random sound
            float val = UnityEngine.Random.Range (0f, 1f);

            // One of three clips with roughly equal odds: for example 0.5 is not below 0.33 but is
            // below 0.66, so the second clip plays.
            if (val < 0.33f)
                AudioSource.PlayClipAtPoint (sender.Pitch.m_pass1AudioClip, sender.transform.position);
            else if (val < 0.66f)
                AudioSource.PlayClipAtPoint (sender.Pitch.m_pass2AudioClip, sender.transform.position);
            else
                AudioSource.PlayClipAtPoint (sender.Pitch.m_pass3AudioClip, sender.transform.position);
        }

        // An existing throwBall value is kept; otherwise it is true when the visual sits above
        // ground.
        if (!dict.ContainsKey ("throwBall"))
        {
            dict.Add ("throwBall", m_graphic.transform.position.y > 0);
        }

        m_fsm.ChangeState<BallStatePass> (dict);
    }

    public void SetVelocityWithDestination(Vector3 destination, int team)
    {
        // Either end above the collider radius routes to the ballistic solver instead of a ground
        // roll.
        if (destination.y > this.Radius || transform.position.y > this.Radius) // Actually this condition is to arrange a long ball
        {
            SetLongBallVelocity(destination, team);
        }
        else
        {
            m_currentPassLerp = 0f;
            m_direction = destination - transform.position;
            // Despite its name this is the pass distance, capped at MaxSpeedDistance.
            float time = Mathf.Clamp(m_direction.magnitude, 0f, MaxSpeedDistance);

            m_direction.y = 0f;
            m_direction = m_direction.normalized;

            m_sourcePosition = transform.position;
            m_destination = destination;
            transform.rotation = Quaternion.LookRotation(m_direction);

            float minVelocity = MinSpeed;
            // Solves v² = vmin² + 2·d·s so the ball still has MinSpeed after covering s at
            // constant deceleration d; with d 2.5, s 10 and vmin 2, v is √54 ≈ 7.35 and the total
            // time (7.35 − 2) / 2.5 ≈ 2.14 s. LateUpdate keeps decelerating past MinSpeed, so the
            // ball rolls on until it stops.
            float speed = Mathf.Sqrt(2f * Deceleration * time + minVelocity*minVelocity);
            m_totalPassTime = (speed - minVelocity) / Deceleration;

            SetVelocity(speed, m_direction);
        }
    }

    /// <summary>
    /// Speed is lerped from MinSpeed to MaxSpeed by distance over MaxSpeedDistance and the duration
    /// is distance over speed; with MaxSpeedDistance 20, distance 10 and speeds 2 and 8, speed is 5
    /// and the time 2 s. A t other than -1 overrides the duration, and clamp then enforces
    /// PlayerPassSys.MinimumPassTime.
    /// </summary>
    public void ExecutePass(Vector3 destination, int team, float t = -1f, bool clamp = true, Ease easeOutType = Ease.OutCubic, AnimationCurve curve = null, float curveWeight = 0.2f, float curveAngle = 0f)
    {
        m_currentPassLerp = 0f;
        m_direction = destination - transform.position;
        float time = Mathf.Clamp(m_direction.magnitude, 0f, MaxSpeedDistance);
        m_direction = m_direction.normalized;
        
        float t100 = time / MaxSpeedDistance;
        float speed = Mathf.Lerp(MinSpeed, MaxSpeed, t100);
        float finalTime = time / speed;

        if (t != -1)
        {
            finalTime = t;
        }

        if (clamp)
        {
            finalTime = Mathf.Max(PlayerPassSys.MinimumPassTime, finalTime);
        }
        
        m_totalPassTime = finalTime;
        m_passEaseType = easeOutType;

        m_sourcePosition = transform.position;
        m_destination = destination;
        Vector3 direction2 = Vector3.Cross(Vector3.up, m_direction).normalized;
        Vector3 directionUp = Vector3.Cross(m_direction, direction2).normalized;

        transform.rotation = Quaternion.LookRotation(m_direction);

        // Team 0 shows the first effect and hides the second, team 1 the reverse, and any other
        // team value hides both.
        if (m_ballPassFX != null)
        {
            m_ballPassFX.SetActive(team == 0);

            if (m_ballPassFX2 && team == 0)
            {
                m_ballPassFX2.SetActive(false);
            }
        }

        if (m_ballPassFX2 != null)
        {
            m_ballPassFX2.SetActive(team == 1);

            if (m_ballPassFX && team == 1)
            {
                m_ballPassFX.SetActive(false);
            }
        }

        // The tween only drives m_currentPassLerp; the OnUpdate callback places the ball from it
        // each frame.
        m_passTween = DOTween.To (
            value => {
                m_currentPassLerp = value;
            }, 0f, 1f, finalTime
        ).SetEase (easeOutType).OnUpdate (
            () => {
                // Position is recomputed from the straight line on every update, so the curve
                // offset added below does not accumulate.
                transform.position = Vector3.Lerp(m_sourcePosition, destination, m_currentPassLerp);

                if (curve != null)
                {
                    Vector3 directionUp2 = Vector3.Cross(m_direction, Vector3.up).normalized;

                    Vector3 direction;

                    if (curveAngle > 0)
                    {
                        // curveAngle is capped at 90 degrees and blends world up toward the
                        // sideways axis; 45 degrees gives t1 0.5, a direction halfway between them
                        // with length about 0.71, since Lerp does not renormalise. Negative angles
                        // lean to the opposite side.
                        float t1 = Mathf.Min(curveAngle, 90) / 90f;
                        direction = Vector3.Lerp(Vector3.up, directionUp2, t1);
                    }
                    else if (curveAngle == 0)
                    {
                        direction = Vector3.up;
                    }
                    else
                    {
                        float t1 = Mathf.Min(Mathf.Abs(curveAngle), 90) / 90f;
                        direction = Vector3.Lerp(Vector3.up, -directionUp2, t1);
                    }
                    // The curve is evaluated at the eased progress, so its shape follows the
                    // tween's ease rather than elapsed time.
                    Vector3 offset = direction * (curve.Evaluate(m_currentPassLerp) * curveWeight);

                    transform.position += offset;
                }
                ApplyRotation();
            }
        ).OnComplete (
            () => {
                // -1 in both fields marks that no tweened pass is in progress.
                m_totalPassTime = -1;
                m_currentPassLerp = -1;

                if (m_ballPassFX != null)
                {
                    m_ballPassFX.SetActive(false);
                }
                else if (m_ballPassFX2 != null)
                {
                    m_ballPassFX2.SetActive(false);
                }

                // Send Ball Pass Message
                if (OnPassComplete != null)
                {
                    OnPassComplete();
                }
            }
        );
    }

    public void SetBallYPivot(float value)
    {
        // Does nothing unless a child named Sphere with its own Sphere child exists.
        Transform rot = transform.Find("Sphere");

        if (rot)
        {
            Transform sphere = rot.Find("Sphere");

            if (sphere)
            {
                sphere.localPosition = new Vector3(sphere.localPosition.x, value, sphere.localPosition.z);
            }
        }
    }

    public void SetVelocity(float velocity, Vector3 direction, int team = -1)
    {
        // Ballistic mode is chosen only when the ball is already above ground at the time of the
        // call, and the fall starts with no vertical speed because m_vVelocity is zeroed.
        m_useVerticalVelocity = this.transform.position.y > Mathf.Epsilon;

        m_hVelocity = velocity;
        m_direction = direction;
        // Direction is flattened but not renormalised, so a tilted direction covers less ground
        // per second than the given velocity.
        m_direction.y = 0f;
        m_vVelocity = 0f;

        // Skips LookRotation for a zero direction.
        if (m_direction.sqrMagnitude > Mathf.Epsilon)
        {
            transform.rotation = Quaternion.LookRotation(m_direction);
        }

        if (m_ballPassFX != null)
        {
            // Effects show only while moving and only for team 0 or 1; the default team -1 hides
            // both.
            m_ballPassFX.SetActive(velocity > 0 && team == 0);

            if (m_ballPassFX2 && team == 0)
            {
                m_ballPassFX2.SetActive(false);
            }
        }

        if (m_ballPassFX2 != null)
        {
            m_ballPassFX2.SetActive(velocity > 0 && team == 1);

            if (m_ballPassFX && team == 1)
            {
                m_ballPassFX.SetActive(false);
            }
        }
    }

    public void SetLongBallVelocityWithBounce(Vector3 destination, int team = -1)
    {
        // A ball already in the air or a raised target uses the fixed-angle solver instead.
        if (destination.y > this.Radius || transform.position.y > this.Radius)
        {
            SetLongBallVelocity(destination, team);
        }
        else
        {
            m_useVerticalVelocity = true;

            Vector3 distance = destination - transform.position;
            float halfDistance = distance.magnitude * 0.76f;
            // Range formula R = v²·sin(2θ)/g with θ = 35° (2π·3.5/36), aimed at 0.76 of the
            // distance so that bounces cover the rest. For 20 units and g 9.81, R is 15.2 and v ≈
            // 12.6, giving m_hVelocity ≈ 10.3 and m_vVelocity ≈ 7.2.
            float speed = Mathf.Sqrt(halfDistance * -Physics.gravity.y / Mathf.Sin(2f * Mathf.PI * 7f / 36f));

            m_vVelocity = speed * Mathf.Sin(2f * Mathf.PI * 3.5f / 36f);
            m_hVelocity = speed * Mathf.Cos(2f * Mathf.PI * 3.5f / 36f);
            m_direction = distance.normalized;
            m_direction.y = 0f;

            m_totalPassTime = Vector3.Distance(transform.position, destination) / m_hVelocity;
            // Padded by 1.24 for the bounces: 20 / 10.3 × 1.24 ≈ 2.4 s in the example above.
            m_totalPassTime *= 1.24f;
            transform.rotation = Quaternion.LookRotation(m_direction);

            if (m_ballPassFX != null)
            {
                m_ballPassFX.SetActive(team == 0);

                if (m_ballPassFX2 && team == 0)
                {
                    m_ballPassFX2.SetActive(false);
                }
            }

            if (m_ballPassFX2 != null)
            {
                m_ballPassFX2.SetActive(team == 1);

                if (m_ballPassFX && team == 1)
                {
                    m_ballPassFX.SetActive(false);
                }
            }
        }
    }

    /// <summary>
    /// Launches at 50° (2π·5/36) and solves y = x·tanθ − g·x²/(2v²cos²θ) for the speed that lands
    /// at the destination's horizontal distance and height. For 20 units at height 0, v·cosθ ≈ 9.07
    /// and v ≈ 14.1, so the flight takes about 2.2 s. The square root is real only while
    /// destination.y stays below horzDist·tan 50°.
    /// </summary>
    public void SetLongBallVelocity(Vector3 destination, int team = -1)
    {
        m_useVerticalVelocity = true;
        m_destination = destination;

        // The target height becomes a drop h, so the formula can work with the target flattened to
        // the ground.
        float h = -destination.y;
        destination.y = 0;
        Vector3 distance = destination - transform.position;
        m_direction = distance.normalized;
        float horzDist = Vector3.Distance(transform.position, destination);

        float angle = 2f * Mathf.PI * 5f / 36f;

        float speed = (1f / Mathf.Cos(angle)) * Mathf.Sqrt(
            0.5f * -Physics.gravity.y * horzDist * horzDist / (horzDist * Mathf.Tan(angle) + h));

        m_vVelocity = speed * Mathf.Sin(angle);
        m_hVelocity = speed * Mathf.Cos(angle);
        m_totalPassTime = horzDist / m_hVelocity;
    }

    void Update ()
    {
    }

    void LateUpdate()
    {        
        // Motion runs only while horizontal speed is positive; with zero horizontal speed the ball
        // neither rolls nor falls.
        if (m_hVelocity > Mathf.Epsilon)
        {
            if (!m_useVerticalVelocity)
            {
                // A ground roll loses m_dec per second down to zero and is pinned to the ground
                // plane.
                m_hVelocity = Mathf.Max(0f, m_hVelocity - m_dec * Time.deltaTime);
                transform.position = new Vector3(transform.position.x, 0f, transform.position.z);
            }
            else
            {
                // gravity
                m_vVelocity += Physics.gravity.y * Time.deltaTime;
                // Gravity is added to the speed before the position step (semi-implicit Euler).
                float height = (transform.position.y + m_vVelocity * Time.deltaTime);

                // On touching ground, a vertical speed under 0.1 ends the flight; otherwise the
                // ball bounces up at half speed and its horizontal speed halves, so −6 and 10
                // become 3 and 5.
                if (height <= 0)
                {
                    height = 0;
                    if (Mathf.Abs(m_vVelocity) < 0.1f)
                    {
                        m_useVerticalVelocity = false;
                        m_vVelocity = 0f;
                    }
                    else
                    {
                        m_vVelocity *= -0.5f;
                        m_hVelocity *= 0.5f;
                    }
                }

                transform.position = new Vector3(transform.position.x, height, transform.position.z);
            }

            transform.position += m_direction * m_hVelocity * Time.deltaTime;

            // Spin scales with speed: at a quarter of MaxSpeed the graphic turns once per second.
            ApplyRotation(m_hVelocity * 4f);
        }
        else
        {
            if (m_ballPassFX != null)
            {
                m_ballPassFX.SetActive(false);
            }
            else if (m_ballPassFX2 != null)
            {
                m_ballPassFX2.SetActive(false);
            }
        }

        // The state machine runs after this frame's move, so the states read the updated position.
        m_fsm.Update ();

        if (!Simulation.Instance.IsPaused)
        {
            // Effect timers advance only while unpaused; once destroyed, the object compares equal
            // to null, which stops the countdown.
            if (m_ballPassFX != null)
            {
                m_timeDestroyEffect = Mathf.Max(0f, m_timeDestroyEffect - Time.deltaTime);
                if (m_timeDestroyEffect == 0)
                {
                    Destroy(m_ballPassFX);
                }
            }
            else if (m_ballPassFX2 != null)
            {
                m_timeDestroyEffect2 = Mathf.Max(0f, m_timeDestroyEffect2 - Time.deltaTime);
                if (m_timeDestroyEffect2 == 0)
                {
                    Destroy(m_ballPassFX2);
                }
            }
        }
        
        // The pitch-zone tracking below needs the match to be playing and unpaused.
        if (!Simulation.Instance.IsPlaying || Simulation.Instance.IsPaused)
        {
            return;
        }

        // m_pos is refreshed only during unpaused play. OnBallOutside fires on the frame the ball
        // goes from the pitch (Outside) onto a line, and only while the ball is unparented.
        PitchPosition old = m_pos;
        m_pos = this.Pitch.GetPitchPosition(transform.position, 0f);

        if (this.transform.parent == null && !Simulation.Instance.IsPaused)
        {
            if (old != m_pos && m_pos != PitchPosition.Outside && old == PitchPosition.Outside)
            {
                if (OnBallOutside != null)
                {
                    OnBallOutside();
                }
            }
        }
    }

    /// <summary>
    /// Records kick outcome and kicker, plays one of three shot clips at the shooter with the same
    /// thirds as passes, and hands speed and destination to BallStateShoot.
    /// </summary>
    public void Shoot(PlayerEntity shooter, Vector3 destination, float speed, bool success)
    {
        m_kickSuccess = success;
        m_lastKicker = shooter;

        // pick a random sound
        float val = UnityEngine.Random.Range (0f, 1f);

        if (val < 0.33f)
            AudioSource.PlayClipAtPoint (this.Pitch.m_shoot1AudioClip, shooter.transform.position);
        else if (val < 0.66f)
            AudioSource.PlayClipAtPoint (this.Pitch.m_shoot2AudioClip, shooter.transform.position);
        else
            AudioSource.PlayClipAtPoint (this.Pitch.m_shoot3AudioClip, shooter.transform.position);

        Dictionary<string, object> dict = new Dictionary<string, object>
        {
            { "speed", speed },
            { "destination", destination }
        };
        m_fsm.ChangeState<BallStateShoot>(dict);
        m_isShot = true;
    }

    public void ApplyRotation()
    {
        // Spins only while the ball has no parent.
        if (this.transform.parent == null)
        {
            ApplyRotation(this.MaxSpeed);
        }
    }

    /// <summary>
    /// Turns the graphic's first child about the ball's world right axis by 360 · dt · speed /
    /// MaxSpeed degrees, so at MaxSpeed it makes one revolution per second.
    /// </summary>
    public void ApplyRotation(float speed)
    {
        // Apply rotation effect
        m_graphic.transform.GetChild(0).Rotate(transform.right, 360.0f * Time.deltaTime * (speed / (this.MaxSpeed)), Space.World);
    }

    public void UpdateScale(float initialDistance, float currentDistance)
    {
        float currentDistance100 = 1 - Mathf.Clamp01(currentDistance / initialDistance);
        float t = Mathf.Clamp01((initialDistance - m_minDistanceToScale) / (m_maxDistanceToScale - m_minDistanceToScale));
        float value = t * 5;
    }

    public void ResetHeight()
    {
        // Drops the visual offset without restoring the root height, so Height falls back to the
        // root's y.
        m_graphic.transform.localPosition = Vector3.zero;
    }

    /// <summary>
    /// Moves the ball's height onto the graphic so the root stays at y 0 while the visual keeps its
    /// height; Height reads the graphic's world y.
    /// </summary>
    public void SetGraphicHeight()
    {
        m_graphic.transform.localPosition = Vector3.up * transform.position.y;
        transform.position = new Vector3(transform.position.x, 0, transform.position.z);
    }

    void OnDrawGizmos()
    {
        Gizmos.color = Color.magenta;

        // The ray's length is the horizontal speed; the sphere marks m_destination.
        Gizmos.DrawRay(transform.position, transform.forward * Velocity);

        Gizmos.DrawSphere(m_destination, 0.1f);

        Gizmos.color = Color.white;
    }

    public float Height
    {
        get { return m_graphic.transform.position.y; }
    }

    public GameObject Graphic { get { return m_graphic; } }

    /// <summary>
    /// Team 0 fills the first slot and any other team the second, destroying any effect already
    /// there. The new effect sits at the spinning child's origin so it turns with the ball, and
    /// duration starts its countdown.
    /// </summary>
    public void SetBallPassFX(GameObject fx, float duration, int team = 0)
    {
        if (team == 0)
        {
            if (m_ballPassFX != null)
                Destroy(m_ballPassFX);
            m_ballPassFX = fx;
            m_ballPassFX.transform.SetParent(m_graphic.transform.GetChild(0));
            m_ballPassFX.transform.localPosition = Vector3.zero;
            m_timeDestroyEffect = duration;
        }
        else
        {
            if (m_ballPassFX2 != null)
                Destroy(m_ballPassFX2);
            m_ballPassFX2 = fx;
            m_ballPassFX2.transform.SetParent(m_graphic.transform.GetChild(0));
            m_ballPassFX2.transform.localPosition = Vector3.zero;
            m_timeDestroyEffect2 = duration;
        }
    }

    #endregion
}
