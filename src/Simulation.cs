/*
 * Runs one simulated football match in a Unity scene. Awake builds both sides' player entities
 * from MatchController's squads, places them on formation anchors and schedules StartGame. Update
 * then advances a clock in which m_gameTime real seconds stand for 90 match minutes, and that
 * clock drives AI tactical cards, the halftime switch and the full-time whistle. Ball and player
 * callbacks (OnBallOutside, OnFowl, OnGoalScored) start coroutines for throw-ins, goal kicks, free
 * kicks and goal restarts; these share IsPaused and m_simulationState with Update, and while
 * IsPaused is set the clock and AI cards do not move. Scheduled goals come from MatchController as
 * GoalScoreEvent entries, exposed through NextScoreEvent, consulted by Penalty and the full-time
 * check, and stepped past after every goal.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Assets.Scripts.Simulation;
using AssemblyCSharp;
using DG.Tweening;
using GameAnalyticsSDK.Events;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Debug = UnityEngine.Debug;

/// <summary>
/// MonoBehaviour that owns the match; teams, ball, clock and set pieces are all coordinated through
/// the single scene instance returned by Instance.
/// </summary>
public class Simulation : MonoBehaviour {
    /// <summary>
    /// Playback speed chosen from outside; the SimulationSpeed setter maps the three values to
    /// multipliers 1, 2 and 4.
    /// </summary>
    public enum ESimulationSpeed {
        eSimulationSpeedx1,
        eSimulationSpeedx2,
        eSimulationSpeedx4
    }

    /// <summary>
    /// Phase of the match exposed through SimulationState. It is set alongside IsPaused but does
    /// not stop Update by itself; OnBallOutside ignores every exit once it is eFulltime, and
    /// OnPlayerPassTrigger acts only in ePlaying.
    /// </summary>
    public enum eSimulationState {
        eStart,
        ePlaying,
        ePaused,
        eHalftime,
        eGoalScored,
        eFulltime
    }

    /// <summary>
    /// Cached by the Instance getter and filled lazily by a scene search the first time it is read.
    /// </summary>
    private static Simulation s_instance;

    /// <summary>
    /// Replaced in Awake by entities built from the user's squad, so serialized contents are
    /// discarded; HalfTimeCoroutine later re-initialises these same entities in place.
    /// </summary>
    [SerializeField] List<PlayerEntity> m_blueTeamPlayers;
    [SerializeField] List<PlayerEntity> m_redTeamPlayers;
    [SerializeField] private Ball m_ball;
    [SerializeField] private Pitch m_pitch;
    [SerializeField] private List<WallPlayerPositions> m_wallPlayerPositions;
    [SerializeField] private PlayerIndicator m_playerBallIndicator;
    /// <summary>
    /// Real time, in units of m_currentGameTime, that stands for 90 match minutes; every minute
    /// conversion divides by it. With 180, one match minute lasts 2 seconds at x1 speed.
    /// </summary>
    [SerializeField] private float m_gameTime;
    [SerializeField] private Transform m_pitchArrow;
    [SerializeField] private Transform m_pitchOutPosition;
    [SerializeField] private Transform m_formations;
    [SerializeField] private GameObject m_loadingOverlay;
    [SerializeField] private CameraScript m_cameraZoom;
    [SerializeField] private CameraController m_simCamera;
    [SerializeField] private CameraSpecialMove m_cameraSpecialMove;
    [SerializeField] private GameObject m_goalFX;
    [SerializeField] private GameObject m_passFX;
    [SerializeField] private GameObject m_shotFX;
    [SerializeField] private PlayerEntity m_entityPrefab;
    [SerializeField] private PlayerEntity m_entityGKPPrefab;
    [SerializeField] private Color m_homeColor;
    [SerializeField] private Color m_awayColor;
    [SerializeField] private Transform m_islandTransform;
    [SerializeField] private SimulationData m_simData;

    [SerializeField] private DOTweenAnimation m_interstitial;
    [SerializeField] private Text m_interstitialText;
    [SerializeField] private DOTweenAnimation m_goalInterstitial;
    [SerializeField] private Text m_goalInterstitialText;

    [SerializeField] private GameObject m_screenFadeAnim;
    [SerializeField] private List<FoulTimeOdds> m_foulTimeOdds = new List<FoulTimeOdds>();

    /// <summary>
    /// Match minute of the last card AutoPlayTacticalCards played, or -1 before any has been
    /// played; it enforces a three-minute gap between automatic cards.
    /// </summary>
    int m_lastCardPlayedMinutes = -1;

    /// <summary>
    /// Clock in real seconds scaled by m_gameSpeed: 0 at kick-off, m_gameTime at minute 90, and it
    /// runs past m_gameTime during added time.
    /// </summary>
    float m_currentGameTime;
    /// <summary>
    /// Derived from m_currentGameTime in Update; seconds are rounded, not floored, so a value such
    /// as 59.6 shows as 60.
    /// </summary>
    float m_gameSeconds;
    float m_gameMinutes;
    /// <summary>
    /// Index into m_goalScoreEvents of the next scheduled goal; advanced by KickOffFromGoal after
    /// every goal and not reset when GenerateGoals rebuilds the list.
    /// </summary>
    int m_nextScoreEventIndex;

    private TeamEntity m_homeTeam;
    private TeamEntity m_awayTeam;

    public System.Action OnGoalScoredCallback;
    public System.Action OnKickoffCallback;
    public System.Action<TacticalCard> OnCardPlayed;
    public static System.Action<Simulation> OnSimulationEntered;

    /// <summary>
    /// If no Simulation exists in the scene, the cache stays null and the scene is searched again
    /// on the next read.
    /// </summary>
    public static Simulation Instance {
        get {
            if (s_instance == null) {
                s_instance = GameObject.FindObjectOfType<Simulation>();
            }

            return s_instance;
        }
    }

    public eSimulationState SimulationState {
        get { return m_simulationState; }
    }

    public ESimulationSpeed SimulationSpeed {
        get { return m_eSimulationSpeed; }
        // Converts the enum to m_gameSpeed and pushes it to the ball and to every player's
        // MaxSpeed, so it may only be set after Awake has created both teams. Enumerable.All
        // serves as a loop here: the lambda always returns true, so no player is skipped.
        set {
            m_eSimulationSpeed = value;
            if (m_eSimulationSpeed == ESimulationSpeed.eSimulationSpeedx1) {
                m_gameSpeed = 1f;
            } else if (m_eSimulationSpeed == ESimulationSpeed.eSimulationSpeedx2) {
                m_gameSpeed = 2f;
            } else if (m_eSimulationSpeed == ESimulationSpeed.eSimulationSpeedx4) {
                m_gameSpeed = 4f;
            }

            m_ball.SimulationSpeed = m_gameSpeed;

            m_awayTeam.Players.All(x => {
                x.MaxSpeed = m_gameSpeed;
                return true;
            });
            m_homeTeam.Players.All(x => {
                x.MaxSpeed = m_gameSpeed;
                return true;
            });
        }
    }

    /// <summary>
    /// Multiplier on the clock step in Update; only changed through SimulationSpeed.
    /// </summary>
    private float m_gameSpeed = 1f;

    /// <summary>
    /// Card logic objects created by PlayCard; Update removes and destroys them once they report
    /// IsFinished.
    /// </summary>
    private List<TacticalCardLogic> m_cards = new List<TacticalCardLogic>();

    public Ball Ball {
        get { return m_ball; }
    }

    private bool m_autoPlay;

    private bool AutoPlay {
        get { return m_autoPlay; }
        set { m_autoPlay = value; }
    }

    public SimulationData Data {
        get { return m_simData; }
    }

    private PlayerEntity m_playerBall;

    public PlayerEntity PlayerBall {
        get { return m_playerBall; }
        // Only the current holder's Base object is active: the previous holder's is hidden before
        // the new one is shown, and assigning null hides it without showing another.
        set {
            if (m_playerBall != null) {
                m_playerBall.Base.gameObject.SetActive(false);
            }

            m_playerBall = value;

            if (m_playerBall != null) {
                m_playerBall.Base.gameObject.SetActive(true);
            }
        }
    }
    public float GameSeconds {
        get { return m_gameSeconds; }
    }
    public float GameMinutes {
        get { return m_gameMinutes; }
    }
    public TeamEntity AwayTeam {
        get { return m_awayTeam; }
    }
    public TeamEntity HomeTeam {
        get { return m_homeTeam; }
    }
    /// <summary>
    /// Team with Id 1. Awake gives the away team Id 1 and the home team Id 0, so this is the away
    /// team and UserTeam is the home team.
    /// </summary>
    public TeamEntity TeamAI {
        get { return m_awayTeam.Id == 1 ? m_awayTeam : m_homeTeam; }
    }
    public TeamEntity UserTeam {
        get { return m_awayTeam.Id == 0 ? m_awayTeam : m_homeTeam; }
    }

    /// <summary>
    /// Added time in the same real-second units as m_currentGameTime, not in match minutes; each
    /// fergie_time card adds 2–5 and the first frame at minute 90 adds 1–3 more.
    /// </summary>
    private float m_extraTime;
    private bool m_extraTimeStarted;

    public Pitch Pitch {
        get { return m_pitch; }
    }
    public bool IsPlaying { get; private set; }

    private bool m_firstHalf = true;

    public bool IsFirstHalf {
        get { return m_firstHalf; }
    }

    /// <summary>
    /// Checked by Update, AutoPlayTacticalCards, OnPlayerPassTrigger and the halftime wait loop;
    /// the set-piece coroutines here set it, and it is also publicly writable.
    /// </summary>
    public bool IsPaused { get; set; }
    public bool AllowAICardsPlay { get; set; }

    /// <summary>
    /// True while HalfTimeCoroutine waits for a quiet moment; OnBallOutside and OnFowl then only
    /// unpause instead of starting a set piece.
    /// </summary>
    private bool m_waitingForHalftime;
    /// <summary>
    /// Set once added time has run out; Update then divides the clock step by 60 so the minute
    /// display nearly stops while a pending scheduled goal is awaited.
    /// </summary>
    private bool m_slowDownTimer;


    private eSimulationState m_simulationState;
    private ESimulationSpeed m_eSimulationSpeed;


    /// <summary>
    /// Scheduled goals, rebuilt from MatchController by GenerateGoals.
    /// </summary>
    List<GoalScoreEvent> m_goalScoreEvents = new List<GoalScoreEvent>();

    /// <summary>
    /// Both this and IsAwayTeamLosing are false on a draw.
    /// </summary>
    public bool IsAwayTeamWinning {
        get { return AwayTeam.Score > HomeTeam.Score; }
    }

    public bool IsAwayTeamLosing {
        get { return AwayTeam.Score < HomeTeam.Score; }
    }

    public bool IsPenalty { get; set; }

    public List<FoulTimeOdds> FoulTimeOdds {
        get { return m_foulTimeOdds; }
    }

    public Vector3 PitchOutPosition {
        get { return m_pitchOutPosition.transform.position; }
    }

    public CameraSpecialMove CameraSpecialMove {
        get { return m_cameraSpecialMove; }
    }

    /// <summary>
    /// Null once the index has passed the end of the list, which also makes
    /// GetNextEventTimeRemaining return -1.
    /// </summary>
    public GoalScoreEvent NextScoreEvent {
        get { return m_nextScoreEventIndex < m_goalScoreEvents.Count ? m_goalScoreEvents[m_nextScoreEventIndex] : null; }
    }

    public List<GoalScoreEvent> GoalEvents{
        get { return m_goalScoreEvents; }
    }
    public int NextGoalIndex {
        get { return m_nextScoreEventIndex; }
    }

    public float GetNextEventTimeRemaining {
        get {
            // Real seconds until the next scheduled goal: its minute converted with minutes ×
            // m_gameTime / 90, minus the clock. With m_gameTime 180, a goal at minute 30 is due at
            // 60, so at clock 58.5 this gives 1.5; it turns negative once that minute has passed.
            return NextScoreEvent != null ? NextScoreEvent.m_minutes * m_gameTime / 90 - m_currentGameTime : -1f;
        }
    }

    /// <summary>
    /// Any entity not on the home team gets the home team as its opponent.
    /// </summary>
    public TeamEntity GetOpponentTeam(PlayerEntity entity){
        return entity.Team == m_homeTeam ? m_awayTeam : m_homeTeam;
    }

    public bool IsCardBeingPlayed(string cardId, TeamEntity team){
        return false;
    }

    public bool IsCardBeingPlayed(TeamEntity team, CardType type){
        return false;
    }

    /// <summary>
    /// Same conversion used for goal timing: with m_gameTime 180, minute 45 becomes 90 real
    /// seconds.
    /// </summary>
    public float ConvertGameMinutesToRealTime(float minutes) {
        return minutes * m_gameTime / 90f;
    }

    public PlayerIndicator AddPlayerIndicator(PlayerEntity entity) {
        return null;
    }

    /// <summary>
    /// Builds the match before StartGame runs: one entity per IsMain player of each squad, the
    /// keeper prefab for the GKP position, pass-trigger handlers wired, then the two teams (home Id
    /// 0, away Id 1) configured, given AI card data and placed on their anchors.
    /// </summary>
    void Awake(){
        AppController.Instance.googleAnalyticsV4.LogScreen("SimulationScreen");
        TutorialManager.Instance.OnSceneEnter(SceneManager.GetActiveScene().name);

        AnimationHashController.Init();

        QualitySettings.shadowDistance = 30f;

        AllowAICardsPlay = true;
        IsPenalty = false;
        // The ball reports leaving the pitch to this scene's handler; BallStateShoot's goal hook
        // is static, so it points at whichever Simulation ran Awake last.
        m_ball.Pitch = m_pitch;
        m_ball.OnBallOutside = OnBallOutside;
        m_ball.transform.position = m_pitch.KickOffPosition;

        BallStateShoot.OnGoalScored = OnGoalScored;

        m_blueTeamPlayers = new List<PlayerEntity>();

        foreach (PlayerInstance playerInstance in MatchController.Instance.Team.Players.Values)
        {
            if (playerInstance.IsMain){
                PlayerEntity playerEntity = playerInstance.PitchPosition == (int) PlayerPostition.GKP ? Instantiate(m_entityGKPPrefab) : Instantiate(m_entityPrefab);
                m_blueTeamPlayers.Add(playerEntity);
                playerEntity.Init(playerInstance, m_homeColor);
                playerEntity.OnPassTriggered += OnPlayerPassTrigger;
            }
        }

        m_redTeamPlayers = new List<PlayerEntity>();

        foreach (PlayerInstance playerInstance in MatchController.Instance.Opponent.Players.Values)
        {
            if (playerInstance.IsMain){
                PlayerEntity playerEntity = playerInstance.PitchPosition == (int) PlayerPostition.GKP ? Instantiate(m_entityGKPPrefab) : Instantiate(m_entityPrefab);
                m_redTeamPlayers.Add(playerEntity);
                playerEntity.Init(playerInstance, m_awayColor);
                playerEntity.OnPassTriggered += OnPlayerPassTrigger;
            }
        }

        // In the first tutorial game the home team starts defending and the away team attacking;
        // otherwise the home side attacks and its strikers are put on the ball.
        m_homeTeam = new TeamEntity(0, TutorialManager.Instance.FirstGame ? "Fury90 XI" : User.Instance.Name, m_blueTeamPlayers, MatchController.Instance.UserCards, m_pitch.BottomGoalTransform, m_pitch.TopGoalTransform, m_ball, m_pitch,
            TutorialManager.Instance.FirstGame ? TeamSide.DEF : TeamSide.ATT, MatchController.Instance.Team.Formation);

        m_awayTeam = new TeamEntity(1, TutorialManager.Instance.FirstGame ? "Savages": MatchController.Instance.OpponentName, m_redTeamPlayers, MatchController.Instance.AICards, m_pitch.TopGoalTransform, m_pitch.BottomGoalTransform, m_ball, m_pitch,
            TutorialManager.Instance.FirstGame ? TeamSide.ATT : TeamSide.DEF, MatchController.Instance.Opponent.Formation);


        m_homeTeam.FSM.Configure<StateTeamCore>(m_homeTeam);
        m_awayTeam.FSM.Configure<StateTeamCore>(m_awayTeam);

        TeamAI.GenerateAICardPlayData();
        m_lastCardPlayedMinutes = -1;

        GameObject stadiumPrefabInstance = null;

        // The first tutorial game starts as a second half: ends are swapped through HalfTime,
        // m_firstHalf is cleared, the formation anchors are flipped, and a stadium fetched from
        // GameData by a fixed id is loaded instead of the user's own.
        if(TutorialManager.Instance.FirstGame){
            m_pitchArrow.rotation = Quaternion.identity;

            m_homeTeam.HalfTime(m_pitch.TopGoalTransform, m_pitch.BottomGoalTransform);
            m_awayTeam.HalfTime(m_pitch.BottomGoalTransform, m_pitch.TopGoalTransform);

            m_firstHalf = false;

            // Formation anchors are children of this object named "<formation ID> Top" or
            // "<formation ID> Bottom"; the home side uses Bottom in the first half and Top in the
            // second, the away side the reverse.
            m_homeTeam.PositionPlayers(transform.Find(MatchController.Instance.Team.Formation.ID + " Top"));
            m_awayTeam.PositionPlayers(transform.Find(MatchController.Instance.Opponent.Formation.ID + " Bottom"));


            stadiumPrefabInstance = Instantiate(GameData.Instance.GetStadiumData(10).Prefab);
        } else {
            m_homeTeam.PositionPlayers(transform.Find(MatchController.Instance.Team.Formation.ID + " Bottom"));
            m_awayTeam.PositionPlayers(transform.Find(MatchController.Instance.Opponent.Formation.ID + " Top"));

            stadiumPrefabInstance = Instantiate(User.Instance.Stadium.Prefab);
            m_homeTeam.PositionStrikersOnBall();
        }

        // The stadium is attached to the island with an identity local transform, so the prefab
        // root's own position, rotation and scale are overridden.
        stadiumPrefabInstance.transform.SetParent(m_islandTransform);
        stadiumPrefabInstance.transform.localPosition = Vector3.zero;
        stadiumPrefabInstance.transform.localScale = Vector3.one;
        stadiumPrefabInstance.transform.localRotation = Quaternion.identity;

        // Both calls count scaled time, so they are delayed further, or never fire, while
        // Time.timeScale is reduced or zero.
        Invoke("StartGame", 0.1f);
        Invoke("HideKickoffAnim", 1f);

    }

    /// <summary>
    /// Notifies static listeners once; Unity runs Start after the Awake calls of the scene's
    /// objects, so the teams already exist when they are called.
    /// </summary>
    void Start() {
        if (OnSimulationEntered != null) {
            OnSimulationEntered(this);
        }
    }

    void ShowCornerEvent(){
        Invoke("HideCornerEvent", 1f);
    }

    /// <summary>
    /// Plays the banner tween with the given text and waits 1.75 s. With showFade it also turns on
    /// the screen fade, waits 0.55 s more and schedules HideEvent 1 s later without waiting for it,
    /// so callers resume after 2.3 s with a fade or 1.75 s without. All waits use scaled time.
    /// </summary>
    IEnumerator ShowEvent(string eventName, bool showFade = true){
        m_interstitial.DORewind();
        m_interstitial.DOPlay();

        m_interstitialText.text = eventName;

        yield return new WaitForSeconds(1.75f);

        if (showFade) {
            m_screenFadeAnim.SetActive(true);

            yield return new WaitForSeconds(0.55f);

            Debug.Log("EVENT ------- " + eventName);
            Invoke("HideEvent", 1f);
        }
    }

    /// <summary>
    /// Shows the goal banner as "scorer minute'" and keeps it up until 5 s of Time.time have passed
    /// or the left mouse button is pressed, whichever comes first.
    /// </summary>
    IEnumerator ShowGoalEvent(string scorer, int time){
        m_goalInterstitial.gameObject.SetActive(true);
        m_goalInterstitial.DORewind();
        m_goalInterstitial.DOPlay();

        m_goalInterstitialText.text = string.Format("{0} {1}'", scorer, time);

        float t = Time.time;
        while (Time.time - t < 5f && !Input.GetMouseButtonDown(0)){
            yield return null;
        }

        m_goalInterstitial.gameObject.SetActive(false);
    }

    void HideEvent(){
        m_screenFadeAnim.SetActive(false);
    }

    void HideCornerEvent(){
    }

    void HideKickoffAnim(){
    }

    /// <summary>
    /// Gives every player its first state (keepers StateGoalKeeper; outfield StateOffTheBall in the
    /// first tutorial game, otherwise StateIdle), marks the match as playing and unpaused, and
    /// builds the goal schedule.
    /// </summary>
    void StartGame() {
        foreach (var entity in m_blueTeamPlayers) {
            if (!entity.IsGKP) {
                if(TutorialManager.Instance.FirstGame){
                    entity.FSM.Configure<StateOffTheBall>(entity);
                } else {
                    entity.FSM.Configure<StateIdle>(entity);
                }
            } else {
                entity.FSM.Configure<StateGoalKeeper>(entity);
            }
        }
        foreach (var entity in m_redTeamPlayers) {
            if (!entity.IsGKP) {
                if(TutorialManager.Instance.FirstGame){
                    entity.FSM.Configure<StateOffTheBall>(entity);
                } else {
                    entity.FSM.Configure<StateIdle>(entity);
                }
            } else {
                entity.FSM.Configure<StateGoalKeeper>(entity);
            }
        }

        IsPlaying = true;
        m_simulationState = eSimulationState.ePlaying;
        IsPaused = false;

        GenerateGoals();

        // The tutorial opens mid-play: time is frozen with timeScale 0, and the clock is set to
        // 0.5222222 of m_gameTime, which Update turns into 0.5222222 × 5400 ≈ 2820 match seconds,
        // a hair under minute 47, so the floor there can yield minute 46.
        if (TutorialManager.Instance.FirstGame){
            m_firstHalf = false;

            m_ball.Init(false);

            Time.timeScale = 0f;

            m_currentGameTime = 0.5222222f * m_gameTime;
            // m_gameMinutes has not been recomputed from the new clock yet, so the teams receive
            // its current value here; the new minute appears on the next Update.
            HomeTeam.Update((int) m_gameMinutes);
            AwayTeam.Update((int) m_gameMinutes);

            foreach (var entity in m_blueTeamPlayers){
                if (!entity.IsGKP){
                    Vector3 position;
                    // Outfield players that get a position from the ball's grid cell are moved
                    // there at once; if none is returned they stay where PositionPlayers put them.
                    if(entity.GetRandomPositionFromBallGridCell(out position, Instance.IsCardBeingPlayed("park_the_bus", entity.Team))){
                        entity.transform.position = position;
                    }
                }
            }

            foreach (var entity in m_redTeamPlayers){
                if (!entity.IsGKP){
                    Vector3 position;
                    if(entity.GetRandomPositionFromBallGridCell(out position, Instance.IsCardBeingPlayed("park_the_bus", entity.Team))){
                        entity.transform.position = position;
                    }
                }
            }

            // Requires an away player at the WER position; Find returns null otherwise and the
            // next line throws.
            PlayerEntity ayubi = m_redTeamPlayers.Find(x => x.PitchPosition == (int) PlayerPostition.WER);

            m_ball.transform.position = ayubi.transform.position;
            m_ball.Owner = ayubi;
            PlayerBall = ayubi;

            // Pass query with no maximum distance (-1) over every quadrant; the returned
            // dictionary becomes StatePass's argument, so the holder passes immediately.
            Dictionary<string, object> dic = PlayerPassSys.QueryPassEvent(null, ayubi, true, ayubi.Pitch.MinimumPassDistanceYards, -1, false, 0.75f, PlayerQuadSpace.eAll);
            ayubi.FSM.ChangeState<StatePass>(dic);
        } else {
            // The whistle is played at PlayerBall's position, so a ball holder must already be set
            // when a normal match kicks off.
            m_ball.Init(true);
            AudioSource.PlayClipAtPoint(PlayerBall.Pitch.m_whisle1AudioClip, PlayerBall.transform.position);
        }
    }

    /// <summary>
    /// Rebuilds the scheduled goals from MatchController.Goals in that list's order: team 0 maps to
    /// the home team, the scorer is matched by player ID, and each event keeps only team id, pitch
    /// position and minute. A goal whose scorer has no entity is logged with all of that team's IDs
    /// and dropped. m_nextScoreEventIndex keeps pointing at the same position in the new list.
    /// </summary>
    void GenerateGoals(){
        m_goalScoreEvents.Clear();

        var goalData = MatchController.Instance.Goals;
        foreach (var goal in goalData) {
            TeamEntity team = goal.team == 0 ? m_homeTeam : m_awayTeam;

            PlayerEntity player = team.Players.Find(x=>x.PlayerInstance.ID == goal.playerID);

            if (player != null) {
                GoalScoreEvent goalScoreEvent = new GoalScoreEvent {
                    m_team = team.Id, m_pitchPosition = player.PitchPosition, m_minutes = goal.minute
                };

                m_goalScoreEvents.Add(goalScoreEvent);
            } else {
                Debug.LogError("Unable to find PlayerEntity "+goal.playerID+" for team " + goal.team);

                foreach (var p in team.Players){
                    Debug.Log(p.PlayerInstance.ID);
                }
            }
        }
    }

    /// <summary>
    /// Decides what a ball leaving the pitch means: nothing after full time; during the halftime
    /// wait just unpause; a shot flagged KickSuccess is a goal; any other exit over the top or
    /// bottom line starts a goal kick and over a side line a throw-in.
    /// </summary>
    private void OnBallOutside() {
        if (m_simulationState == eSimulationState.eFulltime) {
            return;
        }

        Debug.Log("OUTSIDE");

        // Read before the ball is forced idle, because that change would hide whether it left the
        // pitch as a shot.
        bool isGoal = m_ball.FSM.CurrentState.GetType() == typeof(BallStateShoot);

        if (!isGoal) {
            m_ball.FSM.ChangeState<BallStateIdle>(null);
        }
        if (m_waitingForHalftime) {
            IsPaused = false;
            return;
        }

        if (!isGoal || !m_ball.KickSuccess) {
            if (m_ball.Pos == PitchPosition.TopLine || m_ball.Pos == PitchPosition.BottomLine) {
                StartCoroutine(ProcessGoalKick());
            } else {
                StartCoroutine(ProcessLineout());
            }
        } else {
            m_ball.FSM.ChangeState<BallStateIdle>(null);
            OnGoalScored();
        }
    }

    /// <summary>
    /// Throw-in: everyone except keepers and the thrower idles facing the ball, the banner runs,
    /// possession flips, and the thrower is placed on the side line behind the throw with the ball
    /// in hand and a receiver already chosen.
    /// </summary>
    IEnumerator ProcessLineout() {
        IsPaused = true;
        m_simulationState = eSimulationState.ePaused;

        AudioSource.PlayClipAtPoint(Pitch.m_whisle3AudioClip, Pitch.transform.position);

        // The throw goes to the team that did not touch the ball last.
        TeamEntity team = GetOpponentTeam(m_ball.LastKicker);

        PlayerEntity player = team.FindPlayerCloseTo(m_ball.transform.position, 100, team.GKP);

        foreach(PlayerEntity pe in m_awayTeam.Players){
            if(pe.IsGKP || pe == player){
                continue;
            }
            pe.FSM.ChangeState<StateIdle>(null);
            pe.transform.rotation = Quaternion.LookRotation(GetPositionToBallDirection(pe.transform.position));
        }

        foreach(PlayerEntity pe in m_homeTeam.Players){
            if(pe.IsGKP || pe == player){
                continue;
            }
            pe.FSM.ChangeState<StateIdle>(null);
            pe.transform.rotation = Quaternion.LookRotation(GetPositionToBallDirection(pe.transform.position));
        }

        yield return ShowEvent("THROW-IN");

        PossessionChanged();

        Plane p;

        // The side line is the plane x = -extents.x for the left line and +extents.x otherwise,
        // measured from the world origin rather than from the pitch bounds' centre.
        if (m_ball.Pos == PitchPosition.LeftLine) {
            p = new Plane(Vector3.right, new Vector3(-m_pitch.Bounds.extents.x, 0f, 0f));
        } else {
            p = new Plane(Vector3.right, new Vector3(m_pitch.Bounds.extents.x, 0f, 0f));
        }

        m_ball.transform.position = new Vector3(m_ball.transform.position.x, 0f, m_ball.transform.position.z);

        // The ray starts one unit ahead of the ball and points back along its facing, so it finds
        // the side line behind the ball's travel; if it misses, pos stays at the origin and an
        // error is logged.
        Ray ray = new Ray(m_ball.transform.position + m_ball.transform.forward, -m_ball.transform.forward);
        float dst = 0f;
        Vector3 pos = Vector3.zero;

        if (p.Raycast(ray, out dst)) {
            pos = ray.GetPoint(dst);
        } else {
            Debug.LogError(string.Format("Lineout Ray invalid PitchPosition:{0}, Ray:{1}", m_ball.Pos, ray));
        }

        m_ball.transform.SetParent(null);

        IsPaused = true;
        m_ball.FSM.ChangeState<BallStateIdle>(null);

        // Prefers a receiver within the medium pass range and falls back to any distance (-1); the
        // "playerEntity" entry is read unconditionally, so both queries returning null would
        // throw.
        Dictionary<string, object> dic = PlayerPassSys.QueryPassEvent(null, player, true, player.Pitch.MinimumPassDistanceYards, player.Pitch.MediumPassYards, false);

        if (dic == null){
            dic = PlayerPassSys.QueryPassEvent(null, player, true, player.Pitch.MinimumPassDistanceYards, -1, false);
        }

        PlayerEntity target = (PlayerEntity) dic["playerEntity"];

        player.Stop();
        player.transform.position = pos;

        // Pushes the thrower 1.5 units from the line point, away from the receiver. The previous
        // line already moved the player to pos, so the direction is receiver-to-pos: receiver at
        // (0,0,10) and pos (30,0,10) put the thrower at (31.5,0,10).
        player.transform.position = pos + (player.transform.position - target.transform.position).normalized * 1.5f;

        player.transform.rotation = Quaternion.LookRotation(target.transform.position - player.transform.position);

        player.Ball.transform.SetParent(player.BallNode);
        player.Ball.transform.localPosition = Vector3.zero;
        player.Ball.SetVelocity(0.0f, Vector3.zero, -1);

        // The state returns to ePlaying here while IsPaused stays true; this coroutine does not
        // clear it.
        m_simulationState = eSimulationState.ePlaying;
        player.FSM.ChangeState<StateLineout>(dic);
    }

    /// <summary>
    /// Gives possession to the team that did not touch the ball last: it attacks, the last kicker's
    /// team defends, any pending interception flag in PlayerPassSys is cleared, and the spatial
    /// tree is rebuilt for the new sides. Ball.LastKicker must be set.
    /// </summary>
    public void PossessionChanged()
    {
        Debug.Log("Simulation:PossessionChanged");
        TeamEntity opponentTeam = GetOpponentTeam(m_ball.LastKicker);

        opponentTeam.Side = TeamSide.ATT;
        m_ball.LastKicker.Team.Side = TeamSide.DEF;

        if (PlayerPassSys.Intercept){
            // The toggle runs only when the flag is true, so the flag is always false afterwards.
            PlayerPassSys.Intercept = !PlayerPassSys.Intercept;
        }

        UpdateSpacialZones();
    }

    /// <summary>
    /// Hands the restart to the keeper of the team that did not kick last; that team's off-ball
    /// positions are recomputed under the "gk_kick" formation override before the banner, and the
    /// whistle and StateGoalKick follow it.
    /// </summary>
    IEnumerator ProcessGoalKick() {
        IsPaused = true;

        PossessionChanged();

        PlayerEntity entity = GetOpponentTeam(m_ball.LastKicker).GKP;
        entity.Team.FormationPrimaryIDOverride = "gk_kick";
        entity.Team.ComputeStateOffTheBallPositions();

        yield return ShowEvent("GOAL KICK");

        AudioSource.PlayClipAtPoint(Pitch.m_whisle3AudioClip, Pitch.transform.position);
        entity.FSM.ChangeState<StateGoalKick>(false);

        yield return null;
    }

    /// <summary>
    /// Corner setup: the ball is stopped at the given spot, possession flips, and both teams
    /// position from a grid coordinate whose x is 0 or 11 by which side of the top goal's x the
    /// ball lies and whose y is 15 on the bottom line, else 0.
    /// </summary>
    IEnumerator ProcessCorner(Vector3 position){
        IsPaused = true;

        yield return ShowEvent("CORNER");

        m_ball.FSM.ChangeState<BallStateIdle>(null);
        m_ball.transform.position = position;

        PossessionChanged();

        Vector2 cornerPosition = new Vector2(m_ball.transform.position.x < m_pitch.TopGoalTransform.position.x ? 0 : 11, m_ball.Pos == PitchPosition.BottomLine ? 15 : 0);

        m_homeTeam.PositionPlayersForCorner(cornerPosition);
        m_awayTeam.PositionPlayersForCorner(cornerPosition);
    }

    /// <summary>
    /// Plays at most one pending card per call for the chosen team (0 user, otherwise AI). A card
    /// qualifies once its minute is reached and at least 3 minutes have passed since the last
    /// automatic card: a card at 20 blocks 21 and 22 and allows 23. Card IDs match by substring;
    /// park_the_bus is held while losing, fergie_time while winning, payoffref unless winning.
    /// Playing one sets m_lastCardPlayedMinutes to now, so later cards in the same loop fail the
    /// gap check.
    /// </summary>
    void AutoPlayTacticalCards(int teamId,int currentMinutes){
        if (IsPaused) {
            return;
        }

        TeamEntity critter = teamId == 0 ? UserTeam : TeamAI;
        TeamEntity oppenent = teamId == 0 ? TeamAI : UserTeam;

        for (int i = 0; i < critter.AICards.Count; i++) {
            TeamEntity.CardAIData data = critter.AICards[i];
            if (!data.m_playedInSession){
                if (currentMinutes >= data.m_minute) {
                    if(m_lastCardPlayedMinutes != -1){
                        if ((currentMinutes - m_lastCardPlayedMinutes) < 3) {
                            continue;
                        }
                    }
                    if (critter.Score < oppenent.Score && data.m_TacticalCard.ID.Contains("park_the_bus")){
                        continue;
                    }
                    if (critter.Score > oppenent.Score && data.m_TacticalCard.ID.Contains("fergie_time")){
                        continue;
                    }
                    if (critter.Score <= oppenent.Score && data.m_TacticalCard.ID.Contains("payoffref")){
                        continue;
                    }
                    if (data.m_TacticalCard.ID.Contains("fergie_time")) {
                        // fergie_time lengthens added time by 2–5 real seconds of clock, not match
                        // minutes.
                        m_extraTime += Random.Range(2f, 5f);
                    }
                    m_lastCardPlayedMinutes = currentMinutes;
                    // The card is marked as played right after it is handed to the HUD.
                    GameHUD.Instance.PlayCard(teamId, data.m_TacticalCard);
                    data.m_playedInSession = true;
                }
            }
        }
    }

    /// <summary>
    /// SpacialQuadTree.Update always receives the attacking team first.
    /// </summary>
    void UpdateSpacialZones() {
        if (m_awayTeam.Side == TeamSide.ATT) {
            SpacialQuadTree.Update(m_awayTeam, m_homeTeam);
        } else {
            SpacialQuadTree.Update(m_homeTeam, m_awayTeam);
        }
    }

    /// <summary>
    /// While playing and not paused: refreshes the spatial tree, advances the clock, derives the
    /// minute, lets the AI play cards up to minute 90, updates both teams, removes a finished card,
    /// and checks for halftime and full time.
    /// </summary>
    void Update() {
        if (IsPlaying) {
            if (!IsPaused) {
                UpdateSpacialZones();

                float factor = 1f;
                if (m_slowDownTimer){
                    factor = 60;
                }

                // The step is frame time × speed, divided by 60 once m_slowDownTimer is set. At x2
                // with a 0.02 s frame it adds 0.04; with m_gameTime 180 that is 1.2 match seconds.
                m_currentGameTime += m_gameSpeed * (Time.deltaTime / factor);

                // Match seconds = 5400 × clock / m_gameTime; clock 90 of 180 gives 2700, that is
                // minute 45, second 0.
                float totalGameSeconds = 90*60 * (m_currentGameTime / m_gameTime);

                m_gameMinutes = Mathf.Floor(totalGameSeconds / 60);
                m_gameSeconds = Mathf.RoundToInt(totalGameSeconds % 60);

                #region AUTO PLAY
                if(m_gameMinutes <= 90){
                    AutoPlayTacticalCards(1, (int)m_gameMinutes);
                }
                #endregion

                m_awayTeam.Update((int) m_gameMinutes);
                m_homeTeam.Update((int) m_gameMinutes);

                TacticalCardLogic tc = null;

                // Only the last finished card in the list is removed each frame; if cards 0 and 2
                // are finished, card 2 goes now and card 0 on the next frame.
                for (int i = 0; i < m_cards.Count; i++) {
                    if (m_cards[i].IsFinished) {
                        tc = m_cards[i];
                    }
                }

                if (tc != null) {
                    m_cards.Remove(tc);
                    Destroy(tc.gameObject);
                }

                if (m_firstHalf) {
                    // Halftime is scheduled 1–3 scaled seconds after minute 45; IsInvoking and
                    // m_waitingForHalftime stop it being scheduled twice while the delay or the
                    // coroutine is pending.
                    if (m_gameMinutes >= 45 && !m_waitingForHalftime && !IsInvoking("HalfTime")) {
                        Debug.LogWarning("Invoke HALFTIME");
                        Invoke("HalfTime", Random.Range(1f, 3f));
                    }
                } else {
                    if (m_gameMinutes >= 90){
                        // The first frame at minute 90 adds 1–3 to m_extraTime; afterwards the
                        // match ends once the clock passes m_gameTime + m_extraTime. With
                        // m_gameTime 180 and extra 4 that is clock 184, about minute 92.
                        if (!m_extraTimeStarted) {
                            m_extraTimeStarted = true;
                            float tt = Random.Range(1f, 3f);
                            m_extraTime = Mathf.Clamp(m_extraTime + tt, 0, float.PositiveInfinity);
                        } else {
                            if (m_currentGameTime >= m_gameTime + m_extraTime) {
                                m_slowDownTimer = true;
                                // Full time waits while a scheduled goal is still pending.
                                // FinalTime sets IsPaused in its first synchronous step, so this
                                // branch does not start it again on later frames.
                                if (NextScoreEvent == null){
                                    StartCoroutine(FinalTime());
                                }
                            }
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Foul entry point: during the halftime wait it only unpauses; otherwise it pauses and runs
    /// ProcessFowl, which ends in a free kick for ballPlayer.
    /// </summary>
    public void OnFowl(PlayerEntity ballPlayer, PlayerEntity opponent) {
        if (m_waitingForHalftime) {
            IsPaused = false;
            return;
        }

        m_simulationState = eSimulationState.ePaused;

        IsPaused = true;
        StartCoroutine(ProcessFowl(ballPlayer, opponent));
    }

    IEnumerator ProcessFowl(PlayerEntity ballPlayer, PlayerEntity opponent) {
        // The ball position is captured before the tripping state starts, and the ball is detached
        // and put back there with zero velocity before the free kick.
        Vector3 ballPosition = ballPlayer.Ball.transform.position;

        ballPlayer.FSM.ChangeState<StateTripping>(null);
        Vector3 ballPos = ballPlayer.transform.position;
        ballPos.y = 0;

        opponent.FSM.ChangeState<StateIdle>(null);

        if (m_waitingForHalftime) {
            IsPaused = false;
            yield return null;
        } else {
            AudioSource.PlayClipAtPoint(ballPlayer.Pitch.m_whisle3AudioClip, ballPlayer.transform.position);

            ballPlayer.Ball.transform.SetParent(null);
            ballPlayer.Ball.transform.position = ballPosition;
            ballPlayer.Ball.SetVelocity(0.0f, Vector3.zero, -1);

            if (!m_waitingForHalftime) {
                yield return FreeKick(ballPlayer, opponent);
            }
        }
    }

    /// <summary>
    /// Stages a penalty for ballPlayer's team: banner, spot chosen by the sign of that team's
    /// OpponentGoalDirection.z, both teams repositioned, and the defending keeper reset.
    /// </summary>
    IEnumerator Penalty(PlayerEntity ballPlayer, PlayerEntity opponent, Bounds bounds) {
        yield return ShowEvent("PENALTY");

        IsPenalty = true;

        ballPlayer.Ball.transform.parent = null;

        Transform penaltyTransform = ballPlayer.Team.OpponentGoalDirection.z > 0 ? m_pitch.TopPenaltyTransform : m_pitch.BottomPenaltyTransform;

        m_homeTeam.PositionPlayersForPenalty(ballPlayer.Team.OpponentGoalDirection);
        m_awayTeam.PositionPlayersForPenalty(ballPlayer.Team.OpponentGoalDirection);

        GetOpponentTeam(ballPlayer).GKP.ResetPosition();

        // Plane on the face of bounds lying in the direction of
        // opponent.Team.OpponentGoalDirection; non-keepers standing inside bounds are cast along
        // that direction onto it and moved a further 0.1–1 unit, so they end up just outside,
        // facing ballPlayer's attack.
        Plane p = new Plane(opponent.Team.OpponentGoalDirection, new Vector3(0, 0, bounds.center.z + bounds.extents.z * opponent.Team.OpponentGoalDirection.z));

        foreach (PlayerEntity pe in ballPlayer.Team.Players) {
            if (!pe.IsGKP && bounds.Contains(pe.transform.position)) {
                Ray ray = new Ray(pe.transform.position, opponent.Team.OpponentGoalDirection);
                float distance;

                p.Raycast(ray, out distance);

                Vector3 hitPos = ray.GetPoint(distance);

                hitPos += opponent.Team.OpponentGoalDirection * Random.Range(0.1f, 1f);

                pe.transform.position = hitPos;
                pe.transform.rotation = Quaternion.LookRotation(ballPlayer.Team.OpponentGoalDirection);
            }
        }

        foreach (PlayerEntity pe in opponent.Team.Players) {
            if (!pe.IsGKP && bounds.Contains(pe.transform.position)) {
                Ray ray = new Ray(pe.transform.position, opponent.Team.OpponentGoalDirection);
                float distance;

                p.Raycast(ray, out distance);

                Vector3 hitPos = ray.GetPoint(distance);

                hitPos += opponent.Team.OpponentGoalDirection * Random.Range(0.1f, 1f);

                pe.transform.position = hitPos;
                pe.transform.rotation = Quaternion.LookRotation(ballPlayer.Team.OpponentGoalDirection);
            }
        }

        bool forceGoal = false;
        PlayerEntity shooter = ballPlayer;
        GoalScoreEvent scoreEvent = Instance.NextScoreEvent;

        // If the next scheduled goal belongs to the penalty team and is due within 2 real seconds
        // (overdue counts too, since the value is then negative), the kick goes to the player at
        // that event's pitch position and StatePenaltyKick is told to score.
        if (scoreEvent != null && scoreEvent.m_team == ballPlayer.Team.Id) {
            if (GetNextEventTimeRemaining <= 2f) {
                shooter = ballPlayer.Team.GetPlayer(scoreEvent.m_pitchPosition);
                forceGoal = true;
            }
        }

        shooter.Ball.transform.parent = null;
        shooter.Ball.SetVelocity(0.0f, Vector3.zero, -1);
        shooter.Ball.transform.position = penaltyTransform.position;
        shooter.transform.rotation = Quaternion.LookRotation(shooter.Team.OpponentGoalDirection);
        // The shooter stands 0.83 units behind the spot, on the side away from the goal being
        // attacked.
        shooter.transform.position = shooter.Ball.transform.position + (-shooter.Team.OpponentGoalDirection * 0.83f);

        yield return new WaitForSeconds(2);

        shooter.FSM.ChangeState<StatePenaltyKick>(forceGoal);

        IsPaused = false;
        yield return null;
    }

    /// <summary>
    /// Only the ball's height is flattened; vPos keeps its y, so a raised position gives a tilted
    /// direction.
    /// </summary>
    Vector3 GetPositionToBallDirection(Vector3 vPos) {
        Vector3 vBallPos = m_ball.transform.position;
        vBallPos.y = 0f;
        return (vBallPos - vPos).normalized;
    }

    /// <summary>
    /// The fouled player takes the kick: banner, placed on the ball, a 2 s wait, then play resumes
    /// and the player passes with no distance limit.
    /// </summary>
    IEnumerator FreeKick(PlayerEntity ballPlayer, PlayerEntity opponent) {
        yield return ShowEvent("FREEKICK");

        ballPlayer.SetPlayerOnBall(true);

        yield return new WaitForSeconds(2);

        m_simulationState = eSimulationState.ePlaying;

        IsPaused = false;
        Dictionary<string, object> dict = PlayerPassSys.QueryPassEvent(null, ballPlayer, true, Pitch.MinimumPassDistanceYards, -1, false, 1f);
        ballPlayer.FSM.ChangeState<StatePass>(dict);
        yield return null;
    }

    private void OnGoalScored() {
        StartCoroutine(ProcessGoalScored());
    }

    /// <summary>
    /// Returns each player's formation spot for the team whose Id matches the away team, otherwise
    /// the home team. With includeOverrides and a non-empty FormationIDOverride, a spot found by
    /// GetPlayerFormationPositionOverride replaces the anchor spot; override spots are negated,
    /// mirroring them through the world origin, for the team on the Top anchor (away in the first
    /// half, home in the second).
    /// </summary>
    public Dictionary<PlayerEntity, Vector3> GetPlayerFormationPositions(TeamEntity team, bool includeOverrides = false) {
        Dictionary<PlayerEntity, Vector3> dic = new Dictionary<PlayerEntity, Vector3>();

        if (m_firstHalf) {
            if (team.Id == m_awayTeam.Id) {
                foreach (PlayerEntity pe in m_awayTeam.Players) {
                    if (includeOverrides) {
                        // This check tests FormationIDOverride, the same field the lookup below
                        // uses.
                        if (!string.IsNullOrEmpty(m_awayTeam.FormationIDOverride)) {
                            Vector3 result = Vector3.zero;
                            if (GetPlayerFormationPositionOverride(pe, m_awayTeam.FormationIDOverride, out result)) {
                                result = -result;
                                dic.Add(pe, result);
                                continue;
                            }
                        }
                    }
                    dic.Add(pe, m_awayTeam.GetPlayerPosition(pe.PitchPosition, transform.Find(MatchController.Instance.Opponent.Formation.ID + " Top")));
                }
            } else {
                foreach (PlayerEntity pe in m_homeTeam.Players) {
                    if (includeOverrides) {
                        if (!string.IsNullOrEmpty(m_homeTeam.FormationIDOverride)) {
                            Vector3 result = Vector3.zero;
                            if (GetPlayerFormationPositionOverride(pe, m_homeTeam.FormationIDOverride, out result)) {
                                dic.Add(pe, result);
                                continue;
                            }
                        }
                    }
                    dic.Add(pe, m_homeTeam.GetPlayerPosition(pe.PitchPosition, transform.Find(MatchController.Instance.Team.Formation.ID + " Bottom")));
                }
            }
        } else {
            if (team.Id == m_awayTeam.Id) {
                foreach (PlayerEntity pe in m_awayTeam.Players) {
                    if (includeOverrides) {
                        if (!string.IsNullOrEmpty(m_awayTeam.FormationIDOverride)) {
                            Vector3 result = Vector3.zero;
                            if (GetPlayerFormationPositionOverride(pe, m_awayTeam.FormationIDOverride, out result)) {
                                dic.Add(pe, result);
                                continue;
                            }
                        }
                    }
                    dic.Add(pe, m_awayTeam.GetPlayerPosition(pe.PitchPosition, transform.Find(MatchController.Instance.Opponent.Formation.ID + " Bottom")));
                }
            } else {
                foreach (PlayerEntity pe in m_homeTeam.Players) {
                    if (includeOverrides) {
                        if (!string.IsNullOrEmpty(m_homeTeam.FormationIDOverride)) {
                            Vector3 result = Vector3.zero;
                            if (GetPlayerFormationPositionOverride(pe, m_homeTeam.FormationIDOverride, out result)) {
                                result = -result;
                                dic.Add(pe, result);
                                continue;
                            }
                        }
                    }
                    dic.Add(pe, m_homeTeam.GetPlayerPosition(pe.PitchPosition, transform.Find(MatchController.Instance.Team.Formation.ID + " Top")));
                }

            }

        }

        return dic;
    }

    /// <summary>
    /// Looks up m_formations/&lt;team formation ID&gt;/&lt;formationID&gt;/&lt;PitchPosition as
    /// text&gt; and returns that child's world position. Any missing level or an empty formationID
    /// gives false with Vector3.zero.
    /// </summary>
    private bool GetPlayerFormationPositionOverride(PlayerEntity entity, string formationID, out Vector3 pos) {
        Transform baseFormation = m_formations.Find(entity.Team.Formation.ID);

        if (baseFormation != null) {
            if (!string.IsNullOrEmpty(formationID)) {
                Transform formation = baseFormation.Find(formationID);

                if (formation != null) {
                    Transform provider = formation.Find(entity.PitchPosition.ToString());
                    if (provider != null) {
                        pos = provider.position;
                        return true;
                    }
                }
            }
        }
        pos = Vector3.zero;
        return false;
    }

    /// <summary>
    /// Single-player version of GetPlayerFormationPositions with the same anchor and negation
    /// rules; an empty override ID simply fails the lookup and falls through to the anchor.
    /// </summary>
    public Vector3 GetPlayerFormationPosition(PlayerEntity entity, bool includeOverrides = false) {
        if (m_firstHalf) {
            if (entity.Team.Id == m_awayTeam.Id) {
                if (includeOverrides) {
                    Vector3 result = Vector3.zero;
                    if (GetPlayerFormationPositionOverride(entity, m_awayTeam.FormationIDOverride, out result)) {
                        result = -result;
                        return result;
                    }
                }
                return m_awayTeam.GetPlayerPosition(entity.PitchPosition, transform.Find(MatchController.Instance.Opponent.Formation.ID + " Top"));
            } else {
                if (includeOverrides) {
                    Vector3 result = Vector3.zero;
                    if (GetPlayerFormationPositionOverride(entity, m_homeTeam.FormationIDOverride, out result)) {
                        return result;
                    }
                }
                return m_homeTeam.GetPlayerPosition(entity.PitchPosition, transform.Find(MatchController.Instance.Team.Formation.ID + " Bottom"));
            }
        } else {
            if (entity.Team.Id == m_awayTeam.Id) {
                if (includeOverrides) {
                    Vector3 result = Vector3.zero;
                    if (GetPlayerFormationPositionOverride(entity, m_awayTeam.FormationIDOverride, out result)) {
                        return result;
                    }
                }
                return m_awayTeam.GetPlayerPosition(entity.PitchPosition, transform.Find(MatchController.Instance.Opponent.Formation.ID + " Bottom"));
            } else {
                if (includeOverrides) {
                    Vector3 result = Vector3.zero;
                    if (GetPlayerFormationPositionOverride(entity, m_homeTeam.FormationIDOverride, out result)) {
                        result = -result;
                        return result;
                    }
                }
                return m_homeTeam.GetPlayerPosition(entity.PitchPosition, transform.Find(MatchController.Instance.Team.Formation.ID + " Top"));
            }
        }
    }

    /// <summary>
    /// Credits the goal to the team of the ball's last kicker, raises OnGoalScoredCallback, shows
    /// goal FX at that team's target goal for 5 s, walks every outfield player back to their anchor
    /// spot at a random 0.5–1.5 speed, shows the scorer banner with the current minute and then
    /// restarts play.
    /// </summary>
    IEnumerator ProcessGoalScored() {
        IsPaused = true;

        m_ball.LastKicker.Team.Score++;

        if (OnGoalScoredCallback != null) {
            OnGoalScoredCallback();
        }

        m_simulationState = eSimulationState.eGoalScored;

        GameObject fx = Instantiate(m_goalFX);
        fx.transform.position = m_ball.LastKicker.Team.OpponentGoalPosition + (Vector3.up * 0.1f);

        Destroy(fx, 5f);

        yield return null;

        float minSpeed = 0.5f;
        float maxSpeed = 1.5f;

        if (m_firstHalf) {
            foreach (PlayerEntity pe in m_awayTeam.Players) {
                if (pe.IsGKP)
                    continue;

                Vector3 destination = m_awayTeam.GetPlayerPosition(pe.PitchPosition, transform.Find(MatchController.Instance.Opponent.Formation.ID + " Top"));

                float speed = Random.Range(minSpeed, maxSpeed);

                var obj = new Dictionary<string, object> { { "destination", destination }, { "speed", speed } };

                pe.FSM.ChangeState<StateMoveTo>(obj);
            }

            foreach (PlayerEntity pe in m_homeTeam.Players) {
                if (pe.IsGKP)
                    continue;
                Vector3 destination = m_homeTeam.GetPlayerPosition(pe.PitchPosition, transform.Find(MatchController.Instance.Team.Formation.ID + " Bottom"));

                float speed = Random.Range(minSpeed, maxSpeed);

                var obj = new Dictionary<string, object> { { "destination", destination }, { "speed", speed } };

                pe.FSM.ChangeState<StateMoveTo>(obj);
            }
        }

        else {
            foreach (PlayerEntity pe in m_awayTeam.Players) {
                if (pe.IsGKP)
                    continue;

                Vector3 destination = m_awayTeam.GetPlayerPosition(pe.PitchPosition, transform.Find(MatchController.Instance.Opponent.Formation.ID + " Bottom"));

                float speed = Random.Range(minSpeed, maxSpeed);

                var obj = new Dictionary<string, object> { { "destination", destination }, { "speed", speed } };

                pe.FSM.ChangeState<StateMoveTo>(obj);
            }

            foreach (PlayerEntity pe in m_homeTeam.Players) {
                if (pe.IsGKP)
                    continue;
                Vector3 destination = m_homeTeam.GetPlayerPosition(pe.PitchPosition, transform.Find(MatchController.Instance.Team.Formation.ID + " Top"));

                float speed = Random.Range(minSpeed, maxSpeed);

                var obj = new Dictionary<string, object> { { "destination", destination }, { "speed", speed } };

                pe.FSM.ChangeState<StateMoveTo>(obj);
            }
        }
        yield return ShowGoalEvent(m_ball.LastKicker.PlayerInstance.Name, (int) GameMinutes);

        KickOffFromGoal();
    }

    /// <summary>
    /// Resets for the restart: ball physics stopped and ball idle at the kick-off spot, the goal
    /// schedule advanced, players placed idle on their anchors for the current half, then the
    /// conceding side kicks off.
    /// </summary>
    void KickOffFromGoal() {
        // Collisions and gravity are switched off before the ball is moved; they are not switched
        // back on in this method.
        Rigidbody rigidbody = m_ball.GetComponent<Rigidbody>();
        rigidbody.detectCollisions = false;
        rigidbody.useGravity = false;
        rigidbody.velocity = Vector3.zero;
        rigidbody.angularVelocity = Vector3.zero;

        m_ball.FSM.ChangeState<BallStateIdle>();
        // Advanced for every goal scored, whether or not it was the scheduled one.
        m_nextScoreEventIndex++;
        m_ball.transform.position = m_pitch.KickOffPosition;

        if (m_firstHalf) {
            m_homeTeam.PositionPlayers(transform.Find(MatchController.Instance.Team.Formation.ID + " Bottom"), typeof (StateIdle));
            m_awayTeam.PositionPlayers(transform.Find(MatchController.Instance.Opponent.Formation.ID + " Top"), typeof (StateIdle));
        } else {
            m_homeTeam.PositionPlayers(transform.Find(MatchController.Instance.Team.Formation.ID + " Top"), typeof (StateIdle));
            m_awayTeam.PositionPlayers(transform.Find(MatchController.Instance.Opponent.Formation.ID + " Bottom"), typeof (StateIdle));
        }

        // The team that conceded attacks and puts its strikers on the ball.
        m_ball.LastKicker.Team.Side = TeamSide.DEF;
        GetOpponentTeam(m_ball.LastKicker).Side = TeamSide.ATT;

        if (m_homeTeam.Side == TeamSide.ATT) {
            m_homeTeam.PositionStrikersOnBall();
        } else {
            m_awayTeam.PositionStrikersOnBall();
        }

        m_ball.Init(true);

        m_simulationState = eSimulationState.ePlaying;

        AudioSource.PlayClipAtPoint(Pitch.m_whisle3AudioClip, Vector3.zero);

        if (OnKickoffCallback != null) {
            OnKickoffCallback();
        }
    }

    /// <summary>
    /// Returns every player not in omitList to open play (keepers StateGoalKeeper, others
    /// StateOffTheBall); a null omitList skips nobody.
    /// </summary>
    public void InvokeTeamStateOffTheBall(List<PlayerEntity> omitList){
        foreach (var entity in m_blueTeamPlayers) {
            if(omitList != null){
                if (omitList.Contains(entity)){
                    continue;
                }
            }
            if (!entity.IsGKP) {
                entity.FSM.ChangeState<StateOffTheBall>(entity);
            } else {
                entity.FSM.ChangeState<StateGoalKeeper>(entity);
            }
        }
        foreach (var entity in m_redTeamPlayers) {
            if (omitList != null) {
                if (omitList.Contains(entity)) {
                    continue;
                }
            }

            if (!entity.IsGKP) {
                entity.FSM.ChangeState<StateOffTheBall>(entity);
            } else {
                entity.FSM.ChangeState<StateGoalKeeper>(entity);
            }
        }
    }

    void HalfTime(){
        StartCoroutine(HalfTimeCoroutine());
    }

    /// <summary>
    /// Waits for a quiet moment, then runs the interval: swaps ends, walks players off, sets the
    /// clock to half of m_gameTime, waits for the HUD popup and MatchController's second-half
    /// reply, re-initialises the user's entities from the squad, rebuilds goals and kicks off with
    /// the away team on the ball.
    /// </summary>
    IEnumerator HalfTimeCoroutine() {
        Debug.Log("StartCoroutine Half Time");

        m_waitingForHalftime = true;

        // The loop ends only when play is unpaused and neither keeper is taking a goal kick or
        // holding a catch.
        while (IsPaused || m_homeTeam.GKP.FSM.CurrentState.GetType() == typeof(StateGoalKick) || m_homeTeam.GKP.FSM.CurrentState.GetType() == typeof(StateGoalKeeperCatch) ||
               m_awayTeam.GKP.FSM.CurrentState.GetType() == typeof(StateGoalKick) || m_awayTeam.GKP.FSM.CurrentState.GetType() == typeof(StateGoalKeeperCatch)) {
            yield return null;
        }

        m_cameraSpecialMove.Stop();

        if (TutorialManager.Instance.FirstLeagueGame){
            GA_Design.NewEvent("Tutorial:26_HalftimeContinue");
        } else if(TutorialManager.Instance.SecondLeagueGame){
            GA_Design.NewEvent("Tutorial:43_HalfTimeContinue");
        }

        Debug.Log("Process Half Time");

        m_waitingForHalftime = false;

        m_firstHalf = false;

        if (PlayerBall != null) {
            PlayerBall.FSM.ChangeState<StateIdle>(null);
        }

        m_ball.transform.parent = null;
        m_ball.FSM.ChangeState<BallStateIdle>();

        // Ends are swapped and the away team attacks, matching PositionStrikersOnBall on the away
        // side further down.
        m_homeTeam.HalfTime(m_pitch.TopGoalTransform, m_pitch.BottomGoalTransform);
        m_awayTeam.HalfTime(m_pitch.BottomGoalTransform, m_pitch.TopGoalTransform);
        m_homeTeam.Side = TeamSide.DEF;
        m_awayTeam.Side = TeamSide.ATT;

        IsPaused = true;
        m_simulationState = eSimulationState.eHalftime;

        m_cameraZoom.target = m_pitch.transform;
        m_cameraZoom.enabled = true;

        float speed = Random.Range(0.4f, 0.6f);

        m_homeTeam.MovePlayersOutOfPitch(m_pitchOutPosition.position, speed);
        m_awayTeam.MovePlayersOutOfPitch(m_pitchOutPosition.position, speed);

        AudioSource.PlayClipAtPoint(Pitch.m_whisle3AudioClip, Pitch.transform.position);

        yield return ShowEvent("HALF TIME", false);

        // Clock set to half of m_gameTime: 5400 × 0.5 = 2700 match seconds, so seconds read 0 and
        // the minute becomes 45.
        m_currentGameTime = 45 * m_gameTime / 90;

        float totalTime = 5400f * (m_currentGameTime / m_gameTime);
        
        m_gameSeconds = Mathf.RoundToInt(totalTime % 60);

        yield return new WaitForSeconds(1f);

        bool wait = true;

        // The coroutine spins on wait until MatchController reports back, whether or not it
        // succeeded.
        GameHUD.Instance.ShowHalfTimePopup(() => {
            MatchController.Instance.StartSecondHalf(success => {
                if (success){
                    // The minute is only set once the second half has been confirmed; if that
                    // fails, the match plays on with the goals it has.
                    m_gameMinutes = Mathf.Floor(totalTime / 60);
                }
                wait = false;
            });
        });

        while (wait) {
            yield return null;
        }

        m_cameraZoom.enabled = false;

        // The keeper entity is found by a GameObject name containing "GKP" and re-initialised from
        // the squad's GKP instance.
        PlayerEntity peGKP = m_blueTeamPlayers.Find(x => x.gameObject.name.Contains("GKP"));
        PlayerInstance piGKP = MatchController.Instance.Team.GetPlayerFromPitchosition((int) PlayerPostition.GKP);
        peGKP.Init(piGKP, m_homeColor);

        // Refills outfield entities in list order with the squad's IsMain non-GKP players,
        // skipping the keeper's slot: with [GKP, A, B] the first instance lands in A and the
        // second in B. There must be no more such instances than outfield entities, or the index
        // runs past the list.
        int i = 0;
        foreach (PlayerInstance playerInstance in MatchController.Instance.Team.Players.Values) {
            if (playerInstance.IsMain && playerInstance.PitchPosition != (int) PlayerPostition.GKP){
                if (m_blueTeamPlayers[i] == peGKP) {
                    i++;
                }
                m_blueTeamPlayers[i++].Init(playerInstance, m_homeColor);
            }
        }

        GenerateGoals();

        m_pitchArrow.rotation = Quaternion.identity;

        m_ball.transform.SetParent(null);
        // The ball goes to the pitch transform's position rather than KickOffPosition.
        m_ball.transform.position = m_pitch.transform.position;

        m_homeTeam.PositionPlayers(transform.Find(MatchController.Instance.Team.Formation.ID + " Top"), typeof (StateIdle));
        m_awayTeam.PositionPlayers(transform.Find(MatchController.Instance.Opponent.Formation.ID + " Bottom"), typeof (StateIdle));
        m_awayTeam.PositionStrikersOnBall();

        m_simCamera.SecondHalfStarted();
        m_cameraZoom.SecondHalfStarted();

        yield return ShowEvent("KICK OFF", false);

        AudioSource.PlayClipAtPoint(Pitch.m_whisle3AudioClip, Pitch.transform.position);

        IsPlaying = true;
        m_simulationState = eSimulationState.ePlaying;
        m_ball.Init(true);
    }

    /// <summary>
    /// Ends the match: eFulltime makes OnBallOutside ignore further exits, the ball holder idles,
    /// play pauses, players walk off, the home keeper reacts to the result, and the result screen
    /// follows 4 s after the FULL TIME banner.
    /// </summary>
    IEnumerator FinalTime() {
        m_simulationState = eSimulationState.eFulltime;

        AudioSource.PlayClipAtPoint(m_ball.Pitch.m_whisle2AudioClip, new Vector3(0f, 0f, 0f));

        m_cameraSpecialMove.Stop();

        if(PlayerBall != null){
            PlayerBall.FSM.ChangeState<StateIdle>(null);
        }

        IsPaused = true;

        m_cameraZoom.target = m_pitch.transform;
        m_cameraZoom.enabled = true;

        float speed = Random.Range(0.4f, 0.6f);

        m_homeTeam.MovePlayersOutOfPitch(m_pitchOutPosition.position, speed);
        m_awayTeam.MovePlayersOutOfPitch(m_pitchOutPosition.position, speed);

        // The home keeper picks one of two defeated masks (50% each) if the away team won;
        // otherwise, including a draw, one of four celebrate masks by quarter of the random value,
        // so 0.6 gives plyr_celebrate3.
        if (IsAwayTeamWinning) {
            float psicho = Random.Range(0f, 1f);

            if(psicho < 0.5f){
                Dictionary<string, object> obj = new Dictionary<string, object>() {
                        {"defeatedMask", "plyr_defeated1"}
                    };

                m_homeTeam.GKP.FSM.ChangeState<StateDefeated>(obj);
            } else {
                Dictionary<string, object> obj = new Dictionary<string, object>() {
                    { "defeatedMask", "plyr_defeated2"}
                };

                m_homeTeam.GKP.FSM.ChangeState<StateDefeated>(obj);
            }


        } else {
            float psicho = Random.Range(0f, 1f);

            if (psicho < 0.25f){
                Dictionary<string, object> obj = new Dictionary<string, object>() {
                    { "celebrateMask", "plyr_celebrate1" }
                };

                m_homeTeam.GKP.FSM.ChangeState<StateCelebrate>(obj);
            } else if(psicho < 0.5f){
                Dictionary<string, object> obj = new Dictionary<string, object>() {
                    { "celebrateMask", "plyr_celebrate2" }
                };

                m_homeTeam.GKP.FSM.ChangeState<StateCelebrate>(obj);
            } else if(psicho < 0.75f){
                Dictionary<string, object> obj = new Dictionary<string, object>() {
                    { "celebrateMask", "plyr_celebrate3" }
                };

                m_homeTeam.GKP.FSM.ChangeState<StateCelebrate>(obj);
            } else {
                Dictionary<string, object> obj = new Dictionary<string, object>() {
                    { "celebrateMask", "plyr_celebrate4" }
                };

                m_homeTeam.GKP.FSM.ChangeState<StateCelebrate>(obj);
            }
        }

        yield return StartCoroutine(ShowEvent("FULL TIME", false));

        Invoke("ShowResultScreen", 4f);
    }

    /// <summary>
    /// Leaves the match: the first tutorial game completes its step and returns to MainMenu;
    /// otherwise Results loads, behind an acknowledgement popup when the match's event has already
    /// ended.
    /// </summary>
    void ShowResultScreen() {
        m_ball.transform.parent = null;
        m_ball.FSM.ChangeState<BallStateIdle>(null);

        if(TutorialManager.Instance.FirstGame){
            TutorialManager.Instance.CompleteCurrentStep();
            IsPlaying = false;
            m_cameraZoom.enabled = false;
            SceneManager.LoadScene("MainMenu");
        } else {
            if(MatchController.Instance.Event != null && MatchController.Instance.Event.HasEnded){
                GameHUD.Instance.ShowPopup(string.Format("{0} event has expired", MatchController.Instance.Event.Title), "Continue to results", Popup.Mode.Ok, popup => {
                    popup.Disable();
                    m_cameraZoom.enabled = false;
                    IsPlaying = false;
                    SceneManager.LoadScene("Results");
                });
            } else {
                m_cameraZoom.enabled = false;
                IsPlaying = false;
                SceneManager.LoadScene("Results");
            }
        }
    }

    /// <summary>
    /// Activates a tactical card for teamId (0 home, otherwise away). In the first tutorial game it
    /// applies at once; otherwise MatchController must accept it for the current minute, and only
    /// then is the goal schedule rebuilt and the card's logic object created, registered in m_cards
    /// for cleanup by Update and announced through OnCardPlayed.
    /// </summary>
    public void PlayCard(int teamId, TacticalCard tc) {
        if (TutorialManager.Instance.FirstGame) {
            GenerateGoals();

            TacticalCardLogic tcl = Instantiate(tc.LogicPrefab);
            m_cards.Add(tcl);
            tcl.Init(tc, teamId == 0 ? m_homeTeam : m_awayTeam);

            if (OnCardPlayed != null) {
                OnCardPlayed(tc);
            }
        } else {
            MatchController.Instance.PlayCard(teamId, tc, (int)GameMinutes, success => {
                if (success) {
                    // If no Simulation can be found when the reply arrives, nothing is applied.
                    if (Instance == null){
                        return;
                    }
                    if(teamId == 0){
                        GA_Design.NewEvent("Tactical_Cards:Use:Used");
                    }
                    GenerateGoals();

                    TacticalCardLogic tcl = Instantiate(tc.LogicPrefab);
                    m_cards.Add(tcl);
                    tcl.Init(tc, teamId == 0 ? m_homeTeam : m_awayTeam);

                    if (OnCardPlayed != null) {
                        OnCardPlayed(tc);
                    }
                }
            });
        }
    }

    /// <summary>
    /// Shot and pass effects are destroyed after 1 s.
    /// </summary>
    public void PlayShotFX(Vector3 pos){
        GameObject shotFx = Instantiate(m_shotFX);
        shotFx.transform.position = pos;
        Destroy(shotFx, 1f);
    }

    public void PlayPassFX(Vector3 pos) {
        GameObject passFx = Instantiate(m_passFX);
        passFx.transform.position = pos;
        Destroy(passFx, 1f);
    }

    /// <summary>
    /// Only a bicycle kick during unpaused ePlaying starts the special camera move, lasting
    /// passTime.
    /// </summary>
    void OnPlayerPassTrigger(PlayerEntity pe, ePlayerAction nextAction, float passTime){
        if (IsPaused || m_simulationState != eSimulationState.ePlaying){
            return;
        }

        switch (nextAction){
            case ePlayerAction.eBicycleKick:
                m_cameraSpecialMove.Begin(pe,  passTime);
                break;
        }
    }

}
