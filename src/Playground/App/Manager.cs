/*
 * Keeps one shared client session to a game server and drives it through a small state machine of
 * INIT, CONNECTING, ONLINE and OFFLINE. Start calls pick or build an Account, store the caller's
 * callback and fire START. The START path runs account sign-in, then opens a websocket transport,
 * then logs in, syncs the game and assets, and goes ONLINE. Errors and drops all end in
 * OnDisconnect, which reports to the stored callback and listeners and may schedule an automatic
 * reconnect. Static properties forward to the lazily built singleton; cached sign-in data lives in
 * PlayerPrefs under the key constants.
 */
using System;
using System.Collections.Generic;
using Playground.Transport;
using Playground.Protocol;
using Playground.Utils;
using Playground.App.Account;
using UnityEngine;
using UnityEngine.SocialPlatforms;

namespace Playground.App {
public class Manager : Notifier<IPlaygroundDelegate>, IAssetsDelegate, IAreaDelegate, ISysDelegate {

	public const string PlaygroundObjectName = "PlaygroundObject";
	/// <summary>
	/// PlayerPrefs keys for the cached account. Only the type key decides HasCachedAccount; the
	/// other four keys are removed only when present.
	/// </summary>
	public const string PlaygroundAccountTypeLocation		= "playground_1";
	public const string PlaygroundAccountCryptoSaltLocation	= "playground_M1";
	public const string PlaygroundAccountCryptoPassLocation	= "playground_M2";
	public const string PlaygroundAccountEncUserLocation	= "playground_M3";
	public const string PlaygroundAccountEncPassLocation	= "playground_M4";

	/// <summary>
	/// Each value is a row index into mFSM. STATE_COUNT is a count marker, not a real state.
	/// </summary>
	public enum States {
		INIT, CONNECTING, ONLINE, OFFLINE,

		STATE_COUNT
	}

	public delegate void OnAssetUpdateDelegate(string packageName);

	public static event OnAssetUpdateDelegate OnAssetUpdate;

	/// <summary>
	/// Each value is a column index into mFSM, in the same order as the table's columns.
	/// </summary>
	private enum Events {
		START, STOP, DISCONNECTED, ERROR,

		EVENT_COUNT
	}

	private static Manager sInstance;

	private string mServerIP;
	private string mGameID;
	private string mStageID;
	private string mClientBuild;
	private string mVersion;
	private string mBasePath;
	private bool mInitiatedShutdown;
	private long mServerDeltaTime;
	private long mServerLatency;
	/// <summary>
	/// When true, DoReady runs ClockSync(100, 3) once the session is ONLINE.
	/// </summary>
	private bool mClockSyncOnConnect = true;

	private Error		mErr;
	/// <summary>
	/// Holds NET_DISCONNECT_OTHER_DEVICE from OnSysError, so the next OnDisconnect reports that
	/// reason instead of the transport error.
	/// </summary>
	private Error		mCachedError;
	/// <summary>
	/// Callback from the latest start or reconnect call. DoReady and DoLoginFailed clear it after
	/// use; OnDisconnect invokes it but does not clear it.
	/// </summary>
	private ReqDel 		mStartDel;
	private Action[,]	mFSM;

	private string	guestName;
	private string	guestPass;

	private ServiceManager mTransManager;

	public static string ChatIP = "localhost";

	public static string OfflineMessage = "server_down";

	private Manager () {
		UnityUtils.SubscribeOnPauseDelayed(OnApplicationPause);
		UnityUtils.SubscribeOnQuit(OnApplicationClose);

		mVersion = string.Empty;
		mServerIP = string.Empty;
		mStartDel = null;
		mGameID = string.Empty;
		mStageID = string.Empty;
		mClientBuild = "0";
		mAutoReconnect = true;
		mAutoLogin = true;
		mReconnectTime = 10;
		mNetworkProfiling = false;
		mServerDeltaTime = 0;
		mServerLatency = 0;
		mCachedError = Error.NONE;

		InitFSM ();
	}

	/// <summary>
	/// The first access runs ThreadQueue.Initialize before the constructor, then sets BasePath
	/// through the new instance. Later accesses return the same object.
	/// </summary>
	public static Manager Instance {
		get {
			if (sInstance == null){
				ThreadQueue.Initialize();
				sInstance = new Manager();
				Manager.BasePath = UnityEngine.Application.persistentDataPath;
			}
			return sInstance; 
		}
	}

	public static string ServerIP {
		get {
			return Instance.mServerIP;
		}
		set {
			Instance.mServerIP = value;
		}
	}

	public static sbyte ProtoV { get; set; }

	public static bool IsIPValid(){
		// Checks only that the address is non-empty. The address is not validated or resolved.
		return !string.IsNullOrEmpty(ServerIP);
	}

	public static int ReconnectTime {
		set { Instance.mReconnectTime = value; }
		get { return Instance.mReconnectTime; }
	}

	/// <summary>
	/// Tabs, CR and LF are removed anywhere in the value before Trim, so " ab\tc\n" is stored as
	/// "abc". Regex.Replace rejects a null value.
	/// </summary>
	public static string GameID {
		set {
			Instance.mGameID = System.Text.RegularExpressions.Regex.Replace(value, @"\t|\n|\r", "").Trim();
		}
		get { return Instance.mGameID; }
	}

	public static string StageID {
		set {
			Instance.mStageID = System.Text.RegularExpressions.Regex.Replace(value, @"\t|\n|\r", "").Trim();
		}
		get { return Instance.mStageID; }
	}

	public static string ClientBuild {
		set {
			Instance.mClientBuild = System.Text.RegularExpressions.Regex.Replace(value, @"\t|\n|\r", "").Trim();
		}
		get { return Instance.mClientBuild; }
	}

	public static string Version {
		set {
			Instance.mVersion = value;
		}
		get {
			return Instance.mVersion;
		}
	}

	public static string BasePath {
		set {
			Instance.mBasePath = value;
		}
		get {
			return Instance.mBasePath;
		}
	}

	public static bool ClockSyncOnConnect {
		set {
			Instance.mClockSyncOnConnect = value;
		}
		get {
			return Instance.mClockSyncOnConnect;
		}
	}

	/// <summary>
	/// Reads and writes a static on ServiceManager, so the value applies to every connection, not
	/// just this instance.
	/// </summary>
	public static float TimeOutInterval{
		set {
			ServiceManager.TimeoutInterval = value;
		}
		get{
			return ServiceManager.TimeoutInterval;
		}
	}

	/// <summary>
	/// Accepts a protocol byte only when it equals the configured ProtoV exactly.
	/// </summary>
	public static bool ValidProtocol(sbyte protoV){
		return protoV == ProtoV;
	}

	public static IDataDriver Driver{
		set { Instance.mDriver = value; }
		get { return Instance.mDriver; }
	}

	public static LocalPlayer LocalPlayer {
		get {
			return Instance.mLocalPlayer;
		}
	}

	public static Mailbox LocalMailbox {
		get {
			return Instance.mLocalMailbox;
		}
	}

	public static Game LocalGame {
		get {
			return Instance.mLocalGame;
		}
	}

	public Playground.Protocol.Sys ProtoSys { get; private set; }
	public Playground.Protocol.Player ProtoPlayer { get; private set; }
	public Playground.Protocol.Area ProtoArea { get; private set; }
	public Playground.Protocol.Chat ProtoChat { get; private set; }
	public Playground.Protocol.Group ProtoGroup { get; private set; }
	public Playground.Protocol.Game ProtoGame { get; private set; }
	public Playground.Protocol.Mailbox ProtoMailbox { get; private set; }
	public Playground.Protocol.Assets ProtoAssets { get; private set; }
	public Playground.Protocol.Leaderboard ProtoLeaderboard { get; private set; }

	public string SocketIP { get; set; }
	public string Token { get; set; }
	public long PKey { get; set; }
	public long GKey { get; set; }

	public Account.Account Account { get; private set; }

	public Manager.States State { get; private set; }

	private int 	   mReconnectTime { get; set; }
	private IDataDriver mDriver { get; set; }
	private LocalPlayer mLocalPlayer { get; set; }
	private Mailbox mLocalMailbox { get; set; }
	private Game mLocalGame { get; set; }
	private Chat mLocalChat { get; set; }
	private bool mAutoReconnect { get; set; }
	private bool mAutoLogin { get; set; }
	private bool mNetworkProfiling { get;set; }

	public static bool AutoReconnect{
		set { Instance.mAutoReconnect = value; }
		get { return Instance.mAutoReconnect; }
	}

	public static bool AutoLogin{
		set { Instance.mAutoLogin = value; }
		get { return Instance.mAutoLogin; }
	}

	public static bool NetworkProfiling{
		set { Instance.mNetworkProfiling = value; }
		get { return Instance.mNetworkProfiling; }
	}

	/// <summary>
	/// Local network time shifted by the delta from login and clock sync. If the server is 2000
	/// ahead, a local 10000 gives 12000.
	/// </summary>
	public static long ServerNowUtc {
		get {
			return Playground.Utils.Convert.NetTime() + ServerDelta;
		}
	}

	public static long ServerDelta {
		get {
			return Instance.mServerDeltaTime;
		}
	}

	public static bool HasCachedAccount(){
		return PlayerPrefs.HasKey (PlaygroundAccountTypeLocation);
	}

	public static void ClearCachedAccount(){
		PlayerPrefs.DeleteKey (PlaygroundAccountTypeLocation);
		if(PlayerPrefs.HasKey (PlaygroundAccountCryptoSaltLocation))
			PlayerPrefs.DeleteKey (PlaygroundAccountCryptoSaltLocation);
		if(PlayerPrefs.HasKey (PlaygroundAccountCryptoPassLocation))
			PlayerPrefs.DeleteKey (PlaygroundAccountCryptoPassLocation);
		if(PlayerPrefs.HasKey (PlaygroundAccountEncUserLocation))
			PlayerPrefs.DeleteKey (PlaygroundAccountEncUserLocation);
		if(PlayerPrefs.HasKey (PlaygroundAccountEncPassLocation))
			PlayerPrefs.DeleteKey (PlaygroundAccountEncPassLocation);
	}

	public static AccountType CachedAccountType(){
		// Casts the stored int without checking it. A missing key gives 0.
		return (AccountType)PlayerPrefs.GetInt (PlaygroundAccountTypeLocation);
	}

	public static bool HasGuestAccountCached(){
		// PlayerPrefs.GetInt returns 0 for a missing key, so this is also true when no account
		// type is stored.
		return PlayerPrefs.GetInt (PlaygroundAccountTypeLocation) == 0;
	}

	public static bool WillAutoReconnect {
		get {
			// False after Stop, when AutoReconnect is off, or before any start has set an Account.
			return !Instance.mInitiatedShutdown && AutoReconnect && Instance.Account != null;
		}
	}

	/// <summary>
	/// Reads the cached account type and sends it to the matching start method. A cached PLAYGROUND
	/// account starts with null credentials and create false, so the Playground account must load
	/// its own stored details.
	/// </summary>
	public static void Start(ReqDel d){
		if (HasCachedAccount ()) {
			switch (Instance.State) {
			case States.CONNECTING:
				if (d != null)
					d (Error.NET_CONN_ALREADY_OPENED);
				break;
			case States.INIT:
			case States.OFFLINE:
				switch ((AccountType)PlayerPrefs.GetInt (PlaygroundAccountTypeLocation)) {
				case AccountType.PLAYGROUND:
					StartPlayground (null, null, false, d);
					break;
				case AccountType.GAME_CENTER:
					StartGameCenter (d);
					break;
				case AccountType.GOOGLE:
					StartGooglePlay (d);
					break;
				default:
					d (Error.ACCOUNT_EMPTY);
					break;
				}
				break;
			default:
				if (d != null)
					d (Error.INVALID_STATE);
				break;
			}
		} else {
			d (Error.ACCOUNT_EMPTY);
		}
	}

	/// <summary>
	/// Allowed only while ONLINE. The new Game Center or Google account first gets its own link
	/// info, then links the current account's info to itself. Instance.Account is not swapped.
	/// </summary>
	public static void LinkAccount(AccountType linkTo, ReqDel d){
		if (Instance.State == States.ONLINE) {
			Account.Account linkedAcc = null;

			switch (linkTo) {
			case AccountType.GAME_CENTER:
				linkedAcc = new Account.GameCenter ();
				break;
			case AccountType.GOOGLE:
				linkedAcc = new Account.GooglePlay ();
				break;
			}

			if (linkedAcc != null) {
				linkedAcc.GetLinkInfo (delegate(string info, Error err) {
					if (err == Error.NONE) {
						linkedAcc.LinkAccount (Instance.Account.GetLinkInfo (), true, delegate(Error error) {
							if (error == Error.NONE) {
								// After a successful link, a local PLAYGROUND account's stored
								// data is removed and the linked account's data is saved.
								if (Instance.Account.GetAccountType () == AccountType.PLAYGROUND)
										Instance.Account.DeleteLocalData ();

								linkedAcc.SaveLocalData();
							}

							d(error);

						});
					} else {
						// If the new account's link info fails, the current account's data is
						// saved again and the caller gets NET_GENERIC, whatever the actual error
						// was.
						Instance.Account.SaveLocalData();
						d(Error.NET_GENERIC);
					}
				});
			} else {
				d(Error.ACCOUNT_EMPTY);
			}
		} else {
			d(Error.NET_NO_CONN);
		}
	}

	/// <summary>
	/// Every successful start path stores d in mStartDel and fires START. Each one calls d with
	/// NET_CONN_ALREADY_OPENED while CONNECTING and with INVALID_STATE while ONLINE.
	/// </summary>
	public static void StartPlayground (string userName = null, string userPass = null, bool create = true, ReqDel d = null) {
		switch (Instance.State) {
		case States.CONNECTING:
			if (d != null)
				d (Error.NET_CONN_ALREADY_OPENED);
			break;
		case States.INIT:
		case States.OFFLINE:
			Instance.mStartDel = d;
			var play = new Account.Playground ();
			play.Name = userName;
			play.Pass = userPass;
			play.Create = create;
			Instance.Account = play;
			Instance.ProcessEvent (Events.START, Error.NONE);
			break;
		default:
			if (d != null)
				d (Error.INVALID_STATE);
			break;
		}
	}

	public static void StartGameCenter (ReqDel d = null) {
		switch (Instance.State) {
		case States.CONNECTING:
			if (d != null)
				d (Error.NET_CONN_ALREADY_OPENED);
			break;
		case States.INIT:
		case States.OFFLINE:
			Instance.mStartDel = d;
			// An existing Game Center account object is reused, so its state survives a restart.
			// Any other account type is replaced.
			if (Instance.Account == null || Instance.Account.GetAccountType () != AccountType.GAME_CENTER)
				Instance.Account = new Account.GameCenter ();
			Instance.ProcessEvent (Events.START, Error.NONE);
			break;
		default:
			if (d != null)
				d (Error.INVALID_STATE);
			break;
		}
	}

	public static void StartGameCenterOrGuest(string userName, string userPass, ReqDel d){
		switch (Instance.State) {
		case States.CONNECTING:
			if (d != null)
				d (Error.NET_CONN_ALREADY_OPENED);
			break;
		case States.INIT:
		case States.OFFLINE:
			Instance.mStartDel = d;
			// The guest credentials are held until the authentication callback decides between
			// Game Center and guest sign-in. An account left from an earlier start starts again.
			if (Instance.Account == null) {
				Instance.guestName = userName;
				Instance.guestPass = userPass;
				Social.localUser.Authenticate (GameCenterAuthCallback);
			} else {
				Instance.ProcessEvent (Events.START, Error.NONE);
			}
			break;
		default:
			if (d != null)
				d (Error.INVALID_STATE);
			break;
		}
	}

	/// <summary>
	/// Runs after Social.localUser.Authenticate. It passes the stored mStartDel on, and the start
	/// method it calls stores that callback again.
	/// </summary>
	static void GameCenterAuthCallback(bool loggedIn){
		if (loggedIn) {
			Instance.guestName = string.Empty;
			Instance.guestPass = string.Empty;
			StartGameCenter (Instance.mStartDel);
		} else {
			// The guest fields are passed first and cleared afterwards. StartPlayground runs with
			// create true.
			StartPlayground (Instance.guestName, Instance.guestPass, true, Instance.mStartDel);
			Instance.guestName = string.Empty;
			Instance.guestPass = string.Empty;
		}
	}

	public static void StartGooglePlay (ReqDel d = null){
		switch (Instance.State) {
		case States.CONNECTING:
			if (d != null)
				d (Error.NET_CONN_ALREADY_OPENED);
			break;
		case States.INIT:
		case States.OFFLINE:
			Instance.mStartDel = d;
			// Unlike StartGameCenter, a new Google Play account object is built on every call.
			Instance.Account = new Account.GooglePlay ();
			Instance.ProcessEvent (Events.START, Error.NONE);
			break;
		default:
			if (d != null)
				d (Error.INVALID_STATE);
			break;
		}
	}

	/// <summary>
	/// Needs an Account left by an earlier start. It reuses that account and fires START without
	/// choosing a new one.
	/// </summary>
	public static void Reconnect (ReqDel d = null){
		if (Instance.State == States.OFFLINE || Instance.State == States.INIT){
			if(Instance.Account != null){
				Instance.mStartDel = d;
				Instance.ProcessEvent (Events.START, Error.NONE);
			} else {
				if (d != null)
					d (Error.INVALID_STATE);
			}
		} else {
			if (d != null)
				d (Error.INVALID_STATE);
		}
	}

	public static void Stop () {
		if (Instance.State == States.ONLINE) {
			// Setting the flag before STOP makes WillAutoReconnect false, so no reconnect is
			// scheduled. OnStop then shuts down at once and returns to INIT.
			Instance.mInitiatedShutdown = true;
			Instance.ProcessEvent (Events.STOP, Error.NONE);
		}
	}

	/// <summary>
	/// Fires DISCONNECTED without the shutdown flag. Listeners get OnPlaygroundDisconnect with
	/// NONE, and an automatic reconnect may follow.
	/// </summary>
	public static void Pause () {
		if (Instance.State == States.ONLINE) {
			Instance.ProcessEvent (Events.DISCONNECTED, Error.NONE);
		}
	}

	public static void ClockSync(){
		// Defaults: accept once the server's correction is within 100 NetTime units, and allow up
		// to three retries, so at most four requests.
		ClockSync (100, 3);
	}

	public static void ClockSync(long delta, int maxAttempts, ReqDel del = null){
		if (IsOnline)
			Instance.DoClockSync (delta, 0, maxAttempts, Instance, del);
	}

	public static bool IsOnline {
		get { return (Instance.State == States.ONLINE); }
	}

	public static bool IsAssetsInited {
		get { return Assets.isInited; }
	}

	/// <summary>
	/// Requires ONLINE and a chat object. Otherwise d gets INVALID_STATE, and nothing happens when
	/// d is null.
	/// </summary>
	public static void StartChat(ReqDel d = null){
		if (Instance.State == States.ONLINE) {
			Chat chat = LocalChat;
			if (chat != null) {
				chat.Login (d);
			} else if (d != null) {
				d(Error.INVALID_STATE);
			}
		} else if (d != null) {
			d(Error.INVALID_STATE);
		}
	}

	/// <summary>
	/// Built on first access from the current ProtoChat. Shutdown clears both, so access after the
	/// next setup builds a chat on the new protocol object.
	/// </summary>
	public static Chat LocalChat {
		get {
			if (Instance.mLocalChat == null)
				Instance.mLocalChat = new Chat (Instance.ProtoChat);
			return Instance.mLocalChat;
		}
	}

	/// <summary>
	/// Each area callback looks up the named Area and does nothing when the lookup returns null.
	/// </summary>
	public void OnAreaUpdate(string name, PayloadArea data){
		Area a = Area.Instance (name);
		if (a != null)
			a.OnUpdate (data);
	}

	public void OnAreaDispatch(string name, string type, byte[] data){
		Area a = Area.Instance (name);
		if (a != null)
			a.OnDispatch (type, data);
	}

	public void OnAreaEntityEnter(string area, int layer, AreaEntity entity){
		Area a = Area.Instance (area);
		if (a != null)
			a.OnEntityEnter (layer, entity);
	}

	public void OnAreaEntityExit(string area, int layer, AreaEntity entity){
		Area a = Area.Instance (area);
		if (a != null)
			a.OnEntityExit (layer, entity);
	}

	public void OnAreaEntityMove(string area, int layer, byte[] srcLoc, AreaEntity entity){
		Area a = Area.Instance (area);
		if (a != null)
			a.OnEntityMove (layer, srcLoc, entity);
	}

	public void OnAreaEntityUpdate(string area, int layer, AreaEntity entity){
		Area a = Area.Instance (area);
		if (a != null)
			a.OnEntityUpdate (layer, entity);
	}

	public void OnAreaDestroy(string name){
		Area a = Area.Instance (name);
		if (a != null)
			a.OnDestroy ();
	}

	/// <summary>
	/// Only the other-device error is cached for the next disconnect. Every error is still sent to
	/// listeners at once.
	/// </summary>
	public void OnSysError(string reason, Error err){
		if (err == Error.NET_DISCONNECT_OTHER_DEVICE)
			mCachedError = err;

		Notify (del => del.OnPlaygroundError((Error)err));
	}

	~Manager(){
		UnityUtils.UnsubscribeOnPause(OnApplicationPause);
		UnityUtils.UnsubscribeOnQuit(OnApplicationClose);
	}

	#region Clock Sync

	/// <summary>
	/// Sends the client's estimate of server time and gets back the server's correction sdelta. For
	/// example, with start 1000, a reply at 1080 and sdelta 300, latency becomes 40. On the first
	/// attempt with a zero delta, the delta is set to 300 - 40 = 260. Otherwise sdelta is added to
	/// the existing delta.
	/// </summary>
	public void DoClockSync(long delta, int attempt, int maxAttempts, Manager self, ReqDel del){
		var start = Playground.Utils.Convert.NetTime();
		ProtoSys.RequestSysClockSync(start + self.mServerLatency + self.mServerDeltaTime, delegate (long sdelta, Error err) {
			var now = Playground.Utils.Convert.NetTime ();

			self.mServerLatency = (now - start) / 2;

			if(attempt == 0 && self.mServerDeltaTime == 0)
				self.mServerDeltaTime = sdelta - self.mServerLatency;
			else
				self.mServerDeltaTime += sdelta;

			// A correction within the tolerance ends the sync. Otherwise it retries with
			// maxAttempts reduced by one, until maxAttempts reaches 0. The callback gets the last
			// request's error in both cases.
			if (Math.Abs(sdelta) <= delta) {
				if (del != null)
					del(err);
			} else {
				if (maxAttempts == 0){
					if (del != null)
						del(err);
				}else{
					DoClockSync(delta, attempt + 1, maxAttempts - 1, self, del);
				}
			}
		});
	}

	#endregion

	#region Assets delegate

	/// <summary>
	/// Passes the package name on to the static OnAssetUpdate event when it has subscribers.
	/// </summary>
	public void OnPackageUpdate(string packageName){
		if(OnAssetUpdate != null)
			OnAssetUpdate(packageName);
	}

	#endregion

	#region FSM

	private void InitFSM() {
		// Rows are States and columns are Events, so the row and column order must match both
		// enums. A null cell means that event is rejected in that state: Stop in INIT, and Start
		// in CONNECTING or ONLINE.
		mFSM = new Action[,] { //Start            Stop                Disconnect          Error                 
			/* INIT */          { OnStart,        null,               OnDisconnect,       OnError              }, 
			/* CONNECTING */    { null,           OnStop,             OnDisconnect,       OnError              },
			/* ONLINE */        { null,           OnStop,             OnDisconnect,       OnError              },
			/* OFFLINE */       { OnStart,        OnStop,             OnDisconnect,       OnError              }};

		State = States.INIT;
	}

	/// <summary>
	/// mErr is set before the handler runs, so the handlers read the event's error from it. The
	/// returned code is only INVALID_STATE for a null cell.
	/// </summary>
	Error ProcessEvent (Events theEvent, Error err = Error.NONE) {
		Error rc = Error.NONE;
		mErr = err;

		var evt = this.mFSM [(int)State, (int)theEvent];

		if (evt != null) {
			evt ();
		} else {
			LogInvalidEventForState (State, theEvent);
			rc = Error.INVALID_STATE;
		}

		return rc;
	}

	private static void OnNetError(Error err){
		Instance.ProcessEvent (Events.DISCONNECTED, err);
	}

	private void OnStart () {
		// Without a server address the callback gets NET_NO_CONN. The state stays unchanged and
		// mStartDel is kept.
		if (!IsIPValid ()) {
			if (mStartDel != null)
				mStartDel (Error.NET_NO_CONN);
			return;
		}

		State = States.CONNECTING;
		var self = this;

		// A start clears any earlier shutdown request, so later drops can reconnect again.
		mInitiatedShutdown = false;

		Account.Start (delegate(Error err) {
			if (err == Error.NONE) {
				self.DoSetup ();
			} else {
				// A NET_GENERIC failure during account start logs a hint about the game and stage
				// keys, then takes the ERROR path.
				if (err == Error.NET_GENERIC) {
						Debug.LogWarning("Ensure your game (" + GameID + ") and stage (" + StageID + ") keys match the values in the portal");
				}
				self.ProcessEvent (Events.ERROR, err);
			}
		});
	}

	private void DoSetup(){
		// Each setup makes a new websocket to SocketIP on the fixed port 8089. The ServiceManager
		// and protocol objects are built only when none exists. After that only the connection is
		// swapped, and the Register calls are not repeated.
		Connection conn = GetNewConnection ();
		conn.Address = SocketIP;
		conn.Port = 8089;

		if (mTransManager == null) {
			mTransManager = new ServiceManager (conn);

			ProtoSys = new Playground.Protocol.Sys (mTransManager);
			ProtoPlayer = new Playground.Protocol.Player (mTransManager);
			ProtoGroup = new Playground.Protocol.Group (mTransManager);
			ProtoGame = new Playground.Protocol.Game (mTransManager);
			ProtoMailbox = new Playground.Protocol.Mailbox (mTransManager);
			ProtoAssets = new Playground.Protocol.Assets (mTransManager);
			ProtoChat = new Playground.Protocol.Chat (mTransManager);
			ProtoArea = new Playground.Protocol.Area (mTransManager);
			ProtoLeaderboard = new Playground.Protocol.Leaderboard (mTransManager);

			ProtoSys.Register(this);
			ProtoArea.Register(this);
			ProtoAssets.Register(this);
		} else {
			mTransManager.Connection = conn;
		}

		var self = this;
		mTransManager.Launch (delegate(Error err) {
			// The network-error handler is attached only after Launch reports back. A failed
			// launch goes straight to DISCONNECTED through this callback.
			self.mTransManager.Del = OnNetError;
			if (err == Error.NONE){
				DoLogin();
			} else {
				self.ProcessEvent (Events.DISCONNECTED, err);
			}
		});
	}

	private void DoLogin(){
		var self = this;
		// On success the order is: set the server delta, fill the player and mailbox, sync the
		// game, initialize assets, then go ready. A failure at any step goes to DoLoginFailed.
		ProtoPlayer.RequestLogin(GKey, PKey, Token, delegate(long remoteTime, InfoPlayer info, byte[] props, byte[] profile,
			List<string> groups, List<string> areas, InfoMailbox mailbox, Error err) {
			if (err == Error.NONE) {

				mServerDeltaTime = remoteTime - Playground.Utils.Convert.NetTime ();

				// On a reconnect the existing player and mailbox objects are updated in place, so
				// references to them stay the same. A refreshed mailbox also notifies its
				// listeners.
				if (self.mLocalPlayer == null) {
					self.mLocalPlayer = new LocalPlayer (info, props, profile, groups, areas);
				} else {
					self.mLocalPlayer.Update (info, props, profile, groups, areas);
				}

				if (self.mLocalMailbox == null) {
					self.mLocalMailbox = new Mailbox (mailbox);
				} else {
					self.mLocalMailbox.Info = mailbox;
					self.mLocalMailbox.Notify (del => del.OnMailUpdated ());
				}

				if (self.mLocalGame == null)
					self.mLocalGame = new Game();
				self.mLocalGame.Sync(delegate(Error errGame) {
					if(errGame == Error.NONE){
						Assets.Init (delegate(Error errAssets) {
							if (errAssets != Error.NONE){
								self.DoLoginFailed (errAssets);
							} else {
								self.DoReady ();
							}
						});
					} else {
						self.DoLoginFailed (errGame);
					}
				});

			} else {
				self.DoLoginFailed (err);
			}
		});
	}

	private void DoReady(){
		State = States.ONLINE;

		// The start callback is called once with NONE and then cleared, before listeners hear
		// OnPlaygroundReady.
		if (mStartDel != null){
			mStartDel (Error.NONE);
			mStartDel = null;
		}

		Notify (del => del.OnPlaygroundReady());

		if(ClockSyncOnConnect)
			ClockSync ();
	}

	private void OnStop () {

		// The logout result is ignored. Shutdown runs right away, without waiting for the reply.
		ProtoPlayer.RequestLogout (Token, delegate(Error err) {
			// Do nothing.
		});

		Shutdown (Error.NONE);
	}

	private void OnError () {
		// ERROR has no handler of its own. It is sent on as DISCONNECTED with the same error.
		ProcessEvent (Events.DISCONNECTED, mErr);
	}

	private void OnDisconnect () {

		// A cached other-device error replaces the current error once and is then cleared.
		if(mCachedError == Error.NET_DISCONNECT_OTHER_DEVICE){
			mCachedError = Error.NONE;
			mErr = Error.NET_DISCONNECT_OTHER_DEVICE;
		}

		// A second disconnect while already OFFLINE does nothing except reset the shutdown flag.
		if (State != States.OFFLINE) {
			State = States.OFFLINE;

			if (mStartDel != null)
				mStartDel (mErr);

			// After Stop, Shutdown moves the state to INIT. The OFFLINE check below then prevents
			// a reconnect.
			if (mInitiatedShutdown) {
				Shutdown (mErr);
			} else {
				Notify (del => del.OnPlaygroundDisconnect ((Error)mErr));
			}

			if (mLocalChat != null && mLocalChat.IsConnected){
				mLocalChat.OnChatDisconnected(mErr);
			}

			if (WillAutoReconnect && Instance.State == States.OFFLINE) {
				// A negative ReconnectTime restarts at once. Any other value waits through the
				// main-thread queue.
				if (ReconnectTime < 0)
					ProcessEvent (Events.START, Error.NONE);
				else {
					DoReconnectTimer ();
				}
			}
		}
		mInitiatedShutdown = false;
	}

	/// <summary>
	/// Shuts down the transport and drops every protocol object and local player, mailbox, game and
	/// chat. It then returns to INIT, so a full start is needed again.
	/// </summary>
	private void Shutdown (Error err){
		if (mLocalChat != null && mLocalChat.IsConnected)
			mLocalChat.OnChatDisconnected(err);
		mTransManager.Shutdown ();
		mTransManager = null;

		ProtoSys = null;
		ProtoPlayer = null;
		ProtoGroup = null;
		ProtoArea = null;
		ProtoChat = null;
		ProtoGame = null;
		ProtoMailbox = null;
		ProtoAssets = null;
		ProtoLeaderboard = null;

		mLocalPlayer = null;
		mLocalMailbox = null;
		mLocalGame = null;
		mLocalChat = null;
		mCachedError = Error.NONE;

		State = States.INIT;
		Notify (del => del.OnPlaygroundShutdown ((Error)err));
	}

	/// <summary>
	/// Clearing mStartDel after the event keeps OnDisconnect from reaching the same callback on a
	/// later drop.
	/// </summary>
	private void DoLoginFailed(Error err){
		// The ERROR event goes through OnError to OnDisconnect, which moves the state to OFFLINE
		// and gives the start callback the error.
		ProcessEvent (Events.ERROR, err);
		mStartDel = null;
	}

	private void DoReconnectTimer(){
		var self = this;
			// State and the auto-reconnect flag are checked again when the queued call runs, since
			// either may have changed during the delay.
			ThreadQueue.QueueOnMainThread (delegate {
				if(self.State == States.OFFLINE && self.mAutoReconnect)
					self.ProcessEvent (Events.START, Error.NONE);
			}, mReconnectTime);
	}

	private void LogInvalidEventForState (States state, Events evt) {
		Debug.Log ("[Playground] Manager: Invalid Event for State {" + state + ", " + evt + "}");
	}

	#endregion

	#region Utility

	private Connection GetNewConnection(){
		bool sengi = false;
		// A new BestWebsocket is built for each setup, with the current network profiling flag.
		BestWebsocket bws = new BestWebsocket(sengi, mNetworkProfiling);
		return bws;
	}

	#endregion

	#region Application state

	public void OnApplicationPause(bool paused) {
		if(!paused){
			// On resume, reconnects only when not ONLINE and the IDs, address and AutoReconnect
			// are all set. While CONNECTING, Reconnect rejects the call, and with no callback that
			// is silent.
			if(!IsOnline && !string.IsNullOrEmpty(GameID) && !string.IsNullOrEmpty(StageID) && IsIPValid() && AutoReconnect) {
				Reconnect();
			}
		}
	}

	/// <summary>
	/// Stop acts only while ONLINE, so closing during CONNECTING or OFFLINE sends no logout.
	/// </summary>
	private void OnApplicationClose(){
		Stop ();
	}



	#endregion
}
}
