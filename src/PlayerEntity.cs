/*
 * Drives one simulated footballer in a Unity scene. It holds the player's model and bone
 * references and a finite state machine that `Awake` fills with every match state. It also offers
 * the steering, placement, animation and flocking helpers those states call each frame.
 * `Init(PlayerInstance, Color)` must run before anything that reads `PitchPosition` or `IsGKP`,
 * because both read the assigned `PlayerInstance`. `Update` ticks the state machine only while the
 * simulation is playing, or when no simulation exists. It also counts down the lifetime of the
 * effect attached through `SetEffect`. Pass and special-move events are reported outward through
 * delegates that other code subscribes to.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using TeamSimulator;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class PlayerEntity : MonoBehaviour
{
    [SerializeField]
    Renderer m_renderer;
    [SerializeField]
    PlayerDecisionData m_decisionData;
    [SerializeField]
    Animator m_animator;
    [SerializeField]
    SkinnedMeshRenderer m_skinMeshRenderer;
    [SerializeField]
    SkinnedMeshRenderer m_skinMeshHeadRenderer;
    [SerializeField]
    GameObject m_highlight;
    [SerializeField]
    Transform m_rightHand;
    [SerializeField]
    Transform m_ballNode;
    [SerializeField]
    Transform m_headNode;
    [SerializeField]
    Transform m_chestNode;
    [SerializeField]
    Transform m_rootNode;
    [SerializeField]
    GameObject m_specialMoveFX;

    [SerializeField]
    float m_speed = 1;
    [SerializeField]
    float m_acc = 0.5f;
    [SerializeField]
    float m_angularSpeed = 1.0f;

    [SerializeField]
    Ball m_ball;
    [SerializeField]
    Pitch m_pitch;

    /// <summary>
    /// Only one attached effect exists at a time; `SetEffect` replaces it and `Update` destroys it
    /// once `m_timeDestroyEffect` reaches zero.
    /// </summary>
    GameObject m_currentEffect = null;
    float m_timeDestroyEffect = 0;

    /// <summary>
    /// Current speed in world units per second, ramped up by `m_acc` in `Move`/`MoveTo`, ramped
    /// down in `LookAt` and zeroed by `Stop`.
    /// </summary>
    float m_currentSpeed = 0;
    float m_currentTurn = 0;
    PlayerEntity m_markPlayer;

    /// <summary>
    /// Filled through `AddNeighboor` and read by the flocking helpers, which average over it.
    /// </summary>
    List<PlayerEntity> m_neighboors = new List<PlayerEntity>();

    FiniteStateMachine<PlayerEntity> m_fsm = new FiniteStateMachine<PlayerEntity>();
    public Animator Animator { get { return m_animator; } }
    public Vector2 CellPosition { get { return Pitch.WorldToCellPosition(transform.position); } }

    /// <summary>
    /// Grid cell seen from this team's attacking side: when the opponent goal lies toward negative
    /// z the cell is mirrored, so cell (1,2) becomes (2,1).
    /// </summary>
    public Vector2 RelativeCellPosition
    {
        get
        {
            Vector2 gridPosition = Pitch.WorldToCellPosition(transform.position);
            if (Team.OpponentGoalDirection.z < 0)
                gridPosition = new Vector2(3f - gridPosition.x, 3f - gridPosition.y);
            return gridPosition;
        }
    }
    public PlayerEntity MarkPlayer
    {
        get
        {
            return m_markPlayer;
        }
        set
        {
            m_markPlayer = value;
        }
    }
    public TeamEntity Team { get; set; }
    public float Radius { get { return m_radius; } }
    public int PitchPosition { get { return PlayerInstance.PitchPosition; } }
    public Ball Ball { get { return m_ball; } set { m_ball = value; } }
    public FiniteStateMachine<PlayerEntity> FSM { get { return m_fsm; } }
    public Pitch Pitch { get { return m_pitch; } set { m_pitch = value; } }

    bool m_commitAttack = false;
    public bool CommitAttack { get { return m_commitAttack; } set { m_commitAttack = value; } }

    public PlayerDecisionData DecisionData { get; set; }
    
	bool m_halftimeSub = false;
	
    public bool HalftimeSub
    {
        get { return m_halftimeSub; }
		set { m_halftimeSub = value; }
    }

    Vector3 m_initialPosition= Vector3.zero;
    public Vector3 InitialPosition { get { return m_initialPosition; } }
    public float MaxSpeed { get { return m_speed; } set { m_speed = value; } }

    public PlayerInstance PlayerInstance { get; private set; }

    /// <summary>
    /// Pitch position 1 marks the goalkeeper.
    /// </summary>
    public bool IsGKP { get { return PitchPosition == 1; } }
    
    public Transform RightHand { get { return m_rightHand; } }
    
    public Transform BallNode { get { return m_ballNode; } }
    public Transform HeadNode { get { return m_headNode; } }
    public Transform ChestNode { get { return m_chestNode; } }

    public PlayerPosition PlayerPositionType { get { return Team.FormationData.GetPositionFromNumber(PitchPosition); } }
    public Renderer Base { get { return m_renderer; } }

    public string CurrentState { get { return m_fsm.CurrentState.GetType().ToString(); } }

    Vector3 m_destination;
    bool m_hasDestination = false;
    /// <summary>
    /// Reads back the player's own position until a move call has stored a destination.
    /// </summary>
    public Vector3 Destination
    {
        get
        {
            return m_hasDestination ? m_destination : transform.position;
        }
        private set
        {
            m_destination = value;
        }
    }

    /// <summary>
    /// Setting 0.5 with `m_speed` 2 gives a current speed of 1; reading divides back to the 0 to 1
    /// range.
    /// </summary>
    public float NormalizedSpeed
    {
        set { m_currentSpeed = m_speed * value; }
        get { return m_currentSpeed / m_speed; }
    }

    public bool IsPos(int minNumber, int maxNumber)
    {
        return PitchPosition >= minNumber && PitchPosition <= maxNumber;
    }
    public bool IsInOpponentHalf()
    {
        if(Team.OpponentGoalPosition.z > 0)
            return transform.position.z >= 0;
        else
            return transform.position.z < 0;
    }

    /// <summary>
    /// True only when the player is closer than the minimum shooting distance (converted from
    /// yards) and the vector to the goal lies within `MaxAngleToShoot` degrees of the goal
    /// direction.
    /// </summary>
    public bool IsInScoreZone
    {
        get
        {
            bool isRange = Vector3.Distance(transform.position, Team.OpponentGoalPosition) < Pitch.YardsToUnits(Pitch.MinimumDistanceToShoot);
            if (isRange)
            {
                Vector3 toOpponentGoal = Team.OpponentGoalPosition - transform.position;
                float angle = Vector3.Angle(toOpponentGoal, Team.OpponentGoalDirection);
                return angle < Pitch.MaxAngleToShoot;

            }
            return false;
        }
    }
    public bool ShowHighilight { get { return m_highlight.activeSelf; } set { m_highlight.SetActive(value); } }

    /// <summary>
    /// `PlayerInstance` is assigned first because `IsGKP` reads it. Outfieldders get the team
    /// outfit tint, a skin tone on the second material and one of the first three children of
    /// `HeadNode` shown as hair, coloured with the hair colour. Every player gets the skin tone on
    /// the first material.
    /// </summary>
    public void Init(PlayerInstance pi, Color color)
    {
        PlayerInstance = pi;
        if (!IsGKP)
        {
            m_skinMeshRenderer.material.SetColor("_OutfitColorMultiply2", color);
            m_skinMeshRenderer.materials[1].SetColor("_SkinColorMultiply", pi.SkinTone);

            //HEAD

            //varianti capelli
            Transform hair = HeadNode.GetChild(UnityEngine.Random.Range(0, 3));
            hair.gameObject.SetActive(true);
            var headRenderer = hair.GetComponent<Renderer>();
            headRenderer.material.SetColor("_OutfitColorMultiply", pi.HairColor);
        }

        m_skinMeshRenderer.material.SetColor("_SkinColorMultiply", pi.SkinTone);


    }

    /// <summary>
    /// Asks the team for a target cell given the ball. The cell is mirrored on a 12 by 16 unit grid
    /// when attacking toward negative z, so (3,5) becomes (9,11), and then converted to world
    /// space. Returns false, with position left at zero, when the team supplies no cell.
    /// </summary>
    public bool GetRandomPositionFromBallGridCell(out Vector3 position, bool parkTheBus = false)
    {
        position = Vector3.zero;

        bool attack;
        Vector2 res;
        if (!Team.GetPlayerPositionFromBall(this, Pitch, parkTheBus, out res, out attack))
            return false;
        if (Team.OpponentGoalDirection.z < 0)
            res = new Vector2(12f - res.x, 16f - res.y);

        debugPos = position = Pitch.CellUnitToWorldPosition(res);

        return true;

    }
    public void AddNeighboor(PlayerEntity pe)
    {
        m_neighboors.Add(pe);
    }

    /// <summary>
    /// Steps toward the destination at exactly `speed` units per second with no acceleration.
    /// Returns true once `MoveTowards` lands exactly on the flattened destination. `waitForTurn`
    /// and goalkeepers skip the turn, so the body keeps its facing while moving.
    /// </summary>
    public bool MoveForwardOverSpeed(Vector3 destination, float speed, bool waitForTurn = false)
    {
        destination.y = 0;
        m_hasDestination = true;
        m_destination = destination;

        //sync speed and animation
        float normalizedSpeed = speed / MaxSpeed;

        var dir = (destination - transform.position).normalized * normalizedSpeed;
        var lDir = transform.InverseTransformDirection(dir);

        // Heading is in radians and the turn rate grows from 180 to 360 as the target moves in
        // front. With heading 0.5 and forward component 0.88, the rate is about 338, turning
        // roughly 3.4 degrees in a 0.02 s frame.
        var heading = Mathf.Atan2(lDir.x, lDir.z);
        var movingDir = lDir.z;
        var speedMult = Mathf.Lerp(180, 360, movingDir);
        if (!waitForTurn && !IsGKP)
            transform.Rotate(0, heading * speedMult * Time.deltaTime, 0);

        //linear move
        this.transform.position = Vector3.MoveTowards(this.transform.position, destination, speed * Time.deltaTime);

        // `MoveTowards` returns the target itself when within one step, so this exact comparison
        // succeeds on arrival.
        if (transform.position.x == destination.x && transform.position.y == destination.y && transform.position.z == destination.z)
        {
            Animator.SetFloat("movement_x", 0, 0.1f, Time.deltaTime);
            Animator.SetFloat("movement_y", 0, 0.1f, Time.deltaTime);
            return true;
        }
        else
        {
            Animator.SetFloat("movement_x", 0, 0.1f, Time.deltaTime);
            Animator.SetFloat("movement_y", normalizedSpeed, 0.1f, Time.deltaTime);
            return false;

        }
    }
    

    /// <summary>
    /// Coroutine that lerps linearly from the start to the destination over `seconds` and snaps to
    /// it at the end. The walk blend parameter comes from the implied speed, for example 6 units in
    /// 2 s with `MaxSpeed` 3 gives 1.
    /// </summary>
    public IEnumerator MoveOverSeconds(Vector3 destination, float seconds)
    {
        float elapsedTime = 0;

        Vector3 startingPos = transform.position;
        float speed = Vector3.Distance(startingPos, destination) / seconds;
        float normalizedSpeed = speed / MaxSpeed;

        Animator.SetFloat("movement_y", normalizedSpeed, 0.1f, Time.deltaTime);


        while (elapsedTime < seconds)
        {
            transform.position = Vector3.Lerp(startingPos, destination, (elapsedTime / seconds));
            elapsedTime += Time.deltaTime;

            yield return new WaitForEndOfFrame();
        }
        transform.position = destination;
        Animator.SetFloat("movement_y", 0);

    }
    /// <summary>
    /// Returns true when within 0.05 units. Otherwise it accelerates `m_currentSpeed` toward
    /// `m_speed * speed`; with `m_acc` 0.5 and a 0.02 s frame, that adds 0.01 per frame. It then
    /// turns, and `MoveTowards` advances one unit per second of frame time. The animator receives
    /// the raw `speed` argument.
    /// </summary>
    public bool MoveTo(Vector3 destination, bool stop = true, float speed = 0.9f)
    {
        float dist = Vector3.Distance(destination, transform.position);
        bool dest = dist < 0.05f;
        if (!dest)
        {
            destination.y = 0;
            m_hasDestination = true;
            Destination = destination;

            m_currentSpeed = Mathf.Min(m_currentSpeed + Time.deltaTime * m_acc, m_speed * speed);

            var normalizedSpeed = m_currentSpeed / m_speed;
            var dir = (destination - transform.position).normalized * normalizedSpeed;
            var lDir = transform.InverseTransformDirection(dir);
            var heading = Mathf.Atan2(lDir.x, lDir.z);
            var movingDir = lDir.z;

            var speedMult = Mathf.Lerp(180, 360, movingDir);
            transform.Rotate(0, heading * speedMult * Time.deltaTime, 0);

            transform.transform.position = Vector3.MoveTowards(transform.transform.position, destination, Time.deltaTime);
            Animator.SetFloat("movement_y", speed, 0.1f, Time.deltaTime);
        }
        else
        {
            Animator.SetFloat("movement_y", 0, 0.1f, Time.deltaTime);
            // Resetting speed on arrival means the next move starts accelerating from zero.
            if (stop)
            {
                //avoid animation popping
                Stop();
            }
        }

        return dest;
    }
    /// <summary>
    /// Same steering as `MoveTo`, but `movement_y` receives the forward component of the local
    /// direction. It therefore drops toward zero, or goes negative, while the target is beside or
    /// behind. On arrival it leaves the animator untouched.
    /// </summary>
    public bool Move(Vector3 destination, bool stop = true, float speed = 0.9f)
    {        
        float dist = Vector3.Distance(destination, transform.position);
        bool dest = dist < 0.05f;
        if (!dest)
        {
            destination.y = 0;
            m_hasDestination = true;
            Destination = destination;

            m_currentSpeed = Mathf.Min(m_currentSpeed + Time.deltaTime * m_acc, m_speed * speed);

            var normalizedSpeed = m_currentSpeed / m_speed;
            var dir = (destination - transform.position).normalized * normalizedSpeed;
            var lDir = transform.InverseTransformDirection(dir);
            var heading = Mathf.Atan2(lDir.x, lDir.z);
            var movingDir = lDir.z;

            var speedMult = Mathf.Lerp(180, 360, movingDir);
            transform.Rotate(0, heading * speedMult * Time.deltaTime, 0);

            transform.transform.position = Vector3.MoveTowards(transform.transform.position, destination, Time.deltaTime);
            Animator.SetFloat("movement_y", movingDir, 0.1f, Time.deltaTime);
        }
        else
        {
            if (stop)
            {                
                
                Stop();
            }
        }

        
        return dest;
    }

    /// <summary>
    /// Decelerates while turning toward `direction`. Returns true once the remaining heading is
    /// within 0.5 radians, about 29 degrees.
    /// </summary>
    public bool LookAt(Vector3 direction)
    {
        m_currentSpeed = Mathf.Max(m_currentSpeed - Time.deltaTime * m_acc, 0);

        var dir = direction.normalized;
        var lDir = transform.InverseTransformDirection(dir);
        var heading = Mathf.Atan2(lDir.x, lDir.z);
        var movingDir = lDir.z;

        var speedMult = Mathf.Lerp(180, 360, movingDir);
        transform.Rotate(0, heading * speedMult * Time.deltaTime, 0);
        return Mathf.Abs(heading) <= 0.5f;

    }

    

    public void Stop()
    {
        m_currentSpeed = 0;
        m_currentTurn = 0;
    }

    /// <summary>
    /// Speed needed to cover the distance in `t` seconds, clamped between a third of `MaxSpeed` and
    /// `MaxSpeed`. For example, 10 units in 2 s with `MaxSpeed` 3 gives 5, clamped to 3.
    /// </summary>
    public float ComputePlayerSpeedToDestination(Vector3 destination, float t)
    {
        var dist = Vector3.Distance(transform.position, destination);
        var res = dist / t;
        return Mathf.Clamp(res, MaxSpeed * 0.33f, MaxSpeed);
    }

    public bool CanGetToDestinationInTime(Vector3 destination, float t)
    {
        var dist = Vector3.Distance(transform.position, destination);
        var res = dist / t;
        if (res > MaxSpeed)
            return false;
        return true;
    }

    /// <summary>
    /// Normalized time of the base layer's current state, or 0 when another state is playing.
    /// </summary>
    public float GetAnimationTime(string state)
    {
        AnimatorStateInfo animationState = m_animator.GetCurrentAnimatorStateInfo(0);
        if (animationState.IsName(state))
            return animationState.normalizedTime;
        return 0;
    }

    /// <summary>
    /// Finds the first clip whose name matches case-insensitively, then its first event whose
    /// string parameter matches, and writes that event's time in seconds. `time` is left unchanged
    /// when it returns false.
    /// </summary>
    public bool GetAnimationClipEventTime(string clipName, string stringParameter, ref float time)
    {
        AnimationClip[] clips = Animator.runtimeAnimatorController.animationClips;
        AnimationClip cClip = null;
        foreach (AnimationClip clip in clips)
        {
            if (string.Compare(clip.name, clipName, true) == 0)
            {
                cClip = clip;
                break;
            }

        }

        if (cClip != null)
        {
            foreach (AnimationEvent ev in cClip.events)
            {
                if (string.Compare(ev.stringParameter, stringParameter, true) == 0)
                {
                    time = ev.time;
                    return true;
                }
            }
        }
        
        return false;
    }

    public AnimationClip GetAnimationClip(string clipName)
    {
        AnimationClip[] clips = Animator.runtimeAnimatorController.animationClips;
        foreach (AnimationClip clip in clips)
        {
            if (string.Compare(clip.name, clipName, true) == 0)
                return clip;
        }
        return null;

    }

    /// <summary>
    /// Half the renderer depth along z, captured in `Awake`. `SetPlayerOnBall` uses it to stand the
    /// player just behind the ball.
    /// </summary>
    float m_radius = 0;
    /// <summary>
    /// With the offset, the player stands `Radius` behind the ball, opposite the attacking
    /// direction. Either overload also makes this player the ball's owner.
    /// </summary>
    public void SetPlayerOnBall(bool useOffset = true)
    {
        if (useOffset)
        {
            transform.position = Ball.transform.position - Team.OpponentGoalDirection * Radius;
        }
        else//disable offset for bicicle kick
        {
            transform.position = Ball.transform.position;
        }

        Ball.Owner = this;
    }

    public void SetPlayerOnBall(Vector3 offset)
    {
        transform.position = Ball.transform.position + offset;
        Ball.Owner = this;
    }

    public void ResetPosition()
    {
        transform.position = m_initialPosition;
    }
    
    /// <summary>
    /// Copies the animator object's pose onto this transform so that motion applied by animation
    /// becomes the player's real position.
    /// </summary>
    public void SyncAnimator()
    {
        transform.position = Animator.transform.position;
        transform.rotation = Animator.transform.rotation;
    }
    
    /// <summary>
    /// States are registered once per player here; the current state is chosen elsewhere through
    /// `FSM`.
    /// </summary>
    void Awake()
    {
        //IDLE
        m_fsm.RegisterState(new StateIdle());


        m_fsm.RegisterState(new StateMoveToGridCell());
        m_fsm.RegisterState(new StateHTcontrolBall());


        //KICK-OFF
        m_fsm.RegisterState(new StateKickoff());

        //GKP
        m_fsm.RegisterState(new StateGoalKeeper());
        m_fsm.RegisterState(new StateGoalKeeperCatch());



        //GAME END
        m_fsm.RegisterState(new StateDefeated());
        
        m_fsm.RegisterState(new StateCelebrate());
        
        //GOAL SCORED
        m_fsm.RegisterState(new StateGoalScored());


        //PASS
        m_fsm.RegisterState(new StatePass());

        m_fsm.RegisterState(new StateLineout());


        //SHOOT
        m_fsm.RegisterState(new StateShoot());
        m_fsm.RegisterState(new StateBicycleKick());
        m_fsm.RegisterState(new StateHeaderShoot());
        m_fsm.RegisterState(new StateShootInstant());

        //MOVE TO
        m_fsm.RegisterState(new StateMoveTo());

        m_fsm.RegisterState(new StateTripping());

        //GOAL KICK
        m_fsm.RegisterState(new StateGoalKick());
		
		//PENALTY KICK
		m_fsm.RegisterState(new StatePenaltyKick());


        //CATCH PASS
        m_fsm.RegisterState(new StateCatchPass());
        m_fsm.RegisterState(new StateCatchPassHeader());
        m_fsm.RegisterState(new StateCatchPassStun());
        
        //OPPONENT ACTIONS
        m_fsm.RegisterState(new StateTackle());
        m_fsm.RegisterState(new StateOffTheBall());
        m_fsm.RegisterState(new StateDribble());



        // Read after the states are registered; `m_renderer` must be assigned in the inspector.
        m_radius = m_renderer.bounds.extents.z;

    }

    /// <summary>
    /// Records the spawn point that `ResetPosition` later restores; call it after placing the
    /// player.
    /// </summary>
    public void Init()
    {
        m_initialPosition = transform.position;
    }

    void Update()
    {
        // With no simulation present, the state machine still ticks; only an existing, non-playing
        // simulation halts it.
        if (Simulation.Instance != null && !Simulation.Instance.IsPlaying)
        {
            return;
        }
        m_fsm.Update();
        // The effect lifetime is frozen while the simulation is paused.
        if (Simulation.Instance != null && !Simulation.Instance.IsPaused && m_currentEffect != null)
        {
            m_timeDestroyEffect = Mathf.Max(0, m_timeDestroyEffect - Time.deltaTime);
            if (m_timeDestroyEffect == 0)
            {
                Destroy(m_currentEffect);
            }
        }
    }

    /// <summary>
    /// Receives animation events by name and forwards them to whichever state is active.
    /// </summary>
    public void OnAnimationEvent(string ev)
    {
        if (m_fsm.CurrentState != null)
        {
            m_fsm.CurrentState.OnAnimationEvent(ev, this);
        }
    }

    /// <summary>
    /// Editor debugging: state name, neighbour links, cohesion point (blue), separation point at 5
    /// yards (red) and their midpoint (white).
    /// </summary>
    void OnDrawGizmosSelected()
    {
        if (FSM.CurrentState != null)
        {
            TextGizmo.DrawString(CurrentState, transform.position, Color.white);
            FSM.CurrentState.OnDrawGizmos();
        }

        //DEBUG

        foreach (var n in m_neighboors)
            Gizmos.DrawLine(transform.position, n.transform.position);

        //cohesion + separation
        Vector3 cohesion = ComputeCohesionPosition();


        Gizmos.color = Color.blue;
        Gizmos.DrawSphere(cohesion, 0.15f);
        Gizmos.DrawLine(transform.position, cohesion);


        Gizmos.color = Color.white;

        Vector3 separationDir = ComputeSeparationPosition();
        Vector3 separation = transform.position + separationDir * Pitch.YardsToUnits(5.0f);

        Gizmos.color = Color.red;
        Gizmos.DrawSphere(separation, 0.15f);
        Gizmos.DrawLine(transform.position, separation);

        Gizmos.color = Color.white;

        cohesion += separation;

        cohesion = new Vector3(cohesion.x / 2.0f, 0, cohesion.z / 2.0f);
        Gizmos.DrawSphere(cohesion, 0.15f);

    }

    /// <summary>
    /// Midpoint of the cohesion point and a point pushed away from neighbours by 10 yards for the
    /// home side or 7.5 for the away side. Height is flattened to 0.
    /// </summary>
    public Vector3 ComputeFlockingPosition()
    {
        //cohesion + separation
        Vector3 cohesion = ComputeCohesionPosition();

        Vector3 separationDir = ComputeSeparationPosition();
        float separationDistance = (Team.Side == TeamSide.HOME) ? 10.0f : 7.5f;
        Vector3 separation = transform.position + separationDir * Pitch.YardsToUnits(separationDistance);

        cohesion += separation;
        return new Vector3(cohesion.x / 2.0f, 0, cohesion.z / 2.0f);
    }

    /// <summary>
    /// Average of neighbour animator velocities on the ground plane.
    /// </summary>
    Vector3 ComputeAlignementPosition()
    {
        Vector3 alignment = Vector3.zero;
        foreach (var n in m_neighboors)
            alignment += n.Animator.velocity;



        return new Vector3(alignment.x / m_neighboors.Count, 0, alignment.z / m_neighboors.Count);

    }
    /// <summary>
    /// Average position of neighbours plus the player itself, hence the +1. With self at (0,0,0)
    /// and neighbours at (4,0,0) and (2,0,6), this gives (2,0,2) before clamping to the pitch
    /// bounds.
    /// </summary>
    Vector3 ComputeCohesionPosition()
    {
        int neighboorCount = m_neighboors.Count + 1;
        Vector3 cohesion = Vector3.zero;
        foreach (var n in m_neighboors)
        {
            cohesion += n.transform.position;
        }
        cohesion += transform.position;

        //keep inside the pitch
        cohesion = new Vector3(Mathf.Clamp(cohesion.x / neighboorCount, Pitch.Bounds.min.x, Pitch.Bounds.max.x), 0, Mathf.Clamp(cohesion.z / neighboorCount, Pitch.Bounds.min.z, Pitch.Bounds.max.z));
        return cohesion;

    }

    /// <summary>
    /// Sets the upper-body layer to full weight and passes the signed angle to the target in
    /// radians, capped at magnitude 1. For example, a target 90 degrees to the right gives 1.57,
    /// which is capped to 1.
    /// </summary>
    public void UpdateUpperBodyTurn(Vector3 targetPos, int layerIndex = 1)
    {
        var lookDir = transform.InverseTransformPoint(targetPos);
        var lookAngle = Mathf.Atan2(lookDir.x, lookDir.z);

        Animator.SetLayerWeight(layerIndex, 1);
        if (lookAngle > 0)
        {
            lookAngle = Mathf.Min(1.0f, Mathf.Abs(lookAngle));
            Animator.SetFloat("upperBodyTurn", lookAngle, 0, Time.deltaTime);
        }
        else
        {
            lookAngle = Mathf.Min(1.0f, Mathf.Abs(lookAngle));
            Animator.SetFloat("upperBodyTurn", -lookAngle, 0, Time.deltaTime);
        }

    }
    public void UpdateUpperBodyTurn(int layerIndex = 1)
    {
    }
    /// <summary>
    /// Unit vector pointing away from the mean offset to the neighbours, flattened to the ground
    /// plane.
    /// </summary>
    Vector3 ComputeSeparationPosition()
    {

        Vector3 separation = Vector3.zero;
        foreach (var n in m_neighboors)
        {
            separation += n.transform.position - transform.position;
        }

        return new Vector3(-separation.x / m_neighboors.Count, 0, -separation.z / m_neighboors.Count).normalized;

    }
    /// <summary>
    /// Any previous effect is destroyed first. The new one is parented at zero local offset to
    /// `attach` and lives `duration` seconds of unpaused play.
    /// </summary>
    public void SetEffect(GameObject fx, Transform attach, float duration)
    {
        if (m_currentEffect != null)
        {
            Destroy(m_currentEffect);
        }

        fx.transform.SetParent(attach);
        fx.transform.localPosition = Vector3.zero;
        fx.transform.localRotation = Quaternion.identity;
        m_currentEffect = fx;
        m_timeDestroyEffect = duration;

    }

    //----------------
    //reporting
    public System.Action<PlayerEntity, ePlayerAction, float> OnPassTriggered = null;
    public System.Action<PlayerEntity> OnSpecialMoveTriggered = null;
    public static System.Action<PlayerEntity> OnShootCallback = null;
    public static System.Action<PlayerEntity> OnGKPCatchBallCallback = null;

    public void TriggerPassEvent(PlayerEntity target, ePlayerAction nextAction, float passTime)
    {
        if (OnPassTriggered != null)
        {
            OnPassTriggered(target, nextAction, passTime);
        }
    }

    public void TriggerSpecialMove()
    {
        if (OnSpecialMoveTriggered != null)
        {
            OnSpecialMoveTriggered(this);
        }
    }
    

    /// <summary>
    /// Spawns its own copy of the special-move effect on the root node and destroys it after 2
    /// seconds, independently of `SetEffect`.
    /// </summary>
    public void PlaySpecialMoveFX()
    {
        var fx = GameObject.Instantiate(m_specialMoveFX);
        fx.transform.SetParent(m_rootNode);
        fx.transform.localPosition = Vector3.zero;
        fx.transform.localScale = Vector3.one;
        fx.transform.localRotation = Quaternion.identity;
        Destroy(fx, 2);
    }


    //----------------------
    Vector3 debugPos;
    /// <summary>
    /// Draws only for the current pass target. It shows the search box around the player, every
    /// scored grid area except the best one of each group (black), the best of each group (white)
    /// and the pass destination (red).
    /// </summary>
    private void OnDrawGizmos()
    {
        if (PlayerPassSys.PassTarget != this)
            return;
        

        var opponents = SpacialQuadTree.TeamBoundsList;
        if (opponents.Count == 0)
            return;

        TeamEntity oTeam = Simulation.Instance.GetOpponentTeam(this);

        float boundsBoxSize = Pitch.YardsToUnits(Pitch.SpacialPassQuadYards);
        Bounds playerBounds = new Bounds(transform.position, new Vector3(boundsBoxSize, 0, boundsBoxSize));


        //opponent positions within bounds (10x10)
        List<Bounds> boundsWithinVolume = SpacialQuadTree.ComputeAreaBoundsSpace(playerBounds, opponents);


        //grid and spacial safety
        var gridBoundsWithoutOpponents = SpacialQuadTree.ComputeGridBoundsSpacials(this, boundsWithinVolume, playerBounds);


        var boundsSorted = SpacialQuadTree.ScoreAreaBoundsGridSpace(oTeam, gridBoundsWithoutOpponents);

        Gizmos.color = Color.black;
        foreach (var gb in boundsSorted)
        {
            for (int i = 0; i < gb.Value.Count; i++)
            {
                var g = gb.Value.ElementAt(i);
                // Index 0 of each sorted group is the best area and is drawn in white further
                // down.
                if (i == 0)//skip the best
                    continue;

                Vector3 center = g.m_bounds.center;
                center.y = 0.1f;
                Gizmos.DrawWireCube(center, g.m_bounds.size);
            }

        }

        
        Gizmos.color = Color.black;
        Vector3 c = playerBounds.center;
        c.y = 0.1f;
        Gizmos.DrawWireCube(c, playerBounds.size);


        //sorted bounds


        Gizmos.color = Color.white;
        foreach (var gb in boundsSorted)
        {
            if (gb.Value.Count <= 0)
                continue;
            var g = gb.Value.ElementAt(0);
            Vector3 center = g.m_bounds.center;
            center.y = 0.1f;
            Gizmos.DrawWireCube(center, g.m_bounds.size);
        }

        Gizmos.color = Color.red;
        Gizmos.DrawWireSphere(PlayerPassSys.Destination, 0.1f);

    }

}
