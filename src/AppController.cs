using Playground.Example;
using System;
using UnityEngine;
using UnityEngine.SceneManagement;
using Playground.Extension;
using Playground;
using Playground.App;
using UnityEngine.SocialPlatforms;
using UnityEngine.SocialPlatforms.GameCenter;
using System.Collections;

public class AppController : MonoBehaviour, IPlaygroundDelegate, IPlayerDelegate
{
    private static AppController s_instance;
    [SerializeField]
    [Tooltip("IP address when running on the same device as the server.")]
    public string localServerAddress;
    [SerializeField]
    [Tooltip("IP address when running on a separate device (ex. Phone or Tablet).")]
    public string deviceServerAddress;
    [SerializeField]
    [Tooltip("IP address when running on a separate device (ex. Phone or Tablet).")]
    public string deviceProdServerAddress;
    [SerializeField]
    [Tooltip("Game Id from the portal.")]
    public string gameId;
    [SerializeField]
    [Tooltip("Stage Id from the portal.")]
    public string stageId;
    [SerializeField]
    [Tooltip("Preprod Stage Id from the portal.")]
    public string preprodStageId;
    [SerializeField]
    [Tooltip("Prod Stage Id from the portal.")]
    public string prodStageId;

    private Coroutine m_reconnectIt;
    private float m_pauseTime;


    public static System.Action OnConnected;
    public static System.Action<string> OnFailToConnect;

    public Action<int> OnHelpShiftNotificationReceived;

    public GoogleAnalyticsV4 googleAnalyticsV4;

    public static AppController Instance
    {
        get
        {
            // if instance is null search for the instance
            if (s_instance == null)
            {
                s_instance = GameObject.FindObjectOfType<AppController>();
            }

            return s_instance;
        }
    }

    /// <summary>
    /// Returns if the current device has an active guest account or not.
    /// </summary>
    public bool HasGuestAccount { get; private set; }

    /// <summary>
    /// Accesses the current user's id (This may change based on the account type)
    /// </summary>
    public string UserId { get; private set; }

    /// <summary>
    /// Whether the connection is re-established automatically after a disconnect.
    /// </summary>
    public bool AutoReconnect { get; set; }

    public int HelpshiftNotifications { get { return Helpshift.HelpshiftSdk.getInstance().getNotificationCount(false); } }

    // The Awake method is called when the script instance is being loaded.

    private void Awake()
    {
        GameAnalyticsSDK.Events.GA_Design.NewEvent("Startup:Begin", Time.time);
        
        if (!PlayerPrefs.HasKey("notifications"))
        {
            PlayerPrefs.SetInt("notifications", 1);
            PlayerPrefs.Save();
        }

        DontDestroyOnLoad(gameObject);

        Playground.App.Manager.AutoReconnect = false;

        var options = new System.Collections.Generic.Dictionary<string, System.Object>();

        //once you've initialized the sdk pass in your game object's name here to listen to callbacks.
        options.Add("unityGameObject", "AppController");

        options.Add("enableInAppNotification", "yes");

        //your shared key for SSO. leave blank if you are not using SSO
        string sharedKey = "YOUR_HELPSHIFT_SHARED_KEY";
        var helpshiftSDK = Helpshift.HelpshiftSdk.getInstance();
        //replace these return the values generated earlier in step "Copy API Key and Domain Name"
        helpshiftSDK.install("YOUR_HELPSHIFT_API_KEY", "YOUR_HELPSHIFT_DOMAIN", sharedKey, options);
        helpshiftSDK.getNotificationCount(true);

        //Don't call this method if you want use a custom/external push module.
        helpshiftSDK.registerForPush("YOUR_PUSH_SENDER_KEY");
        //Plaground SDK initialization
        Playground.App.Manager.ServerIP = deviceProdServerAddress;
        Playground.App.Manager.GameID = gameId;
        Playground.App.Manager.StageID = prodStageId;
        Playground.App.Manager.ReconnectTime = -1;

        // If no driver is currently set, use the MessagePack driver.
        if (Playground.App.Manager.Driver == null)
        {
            var driver = new Playground.Example.MsgPackHandler();
            Playground.App.Manager.Driver = driver;
        }

        Playground.App.Manager.Instance.Register(this);
        

        // Guest user
        const string k_user = "userId";
        const string k_pwd = "pwd";

        
        string keyUser = k_user; 
        string keyPwd = k_pwd;
#if CBT || PROD
        keyUser = "prod_" + k_user;
        keyPwd = "prod_" + k_pwd;
#endif

        HasGuestAccount = PlayerPrefs.HasKey(keyUser);
    }


    public void didReceiveInAppNotificationCount(string count)
    {
        Debug.Log("In-app Notification count : " + count);
        if (OnHelpShiftNotificationReceived != null)
            OnHelpShiftNotificationReceived(int.Parse(count));
    }

    private void registrationSucceededEvent(string registrationId)
    {
    }

    public void Connect()
    {
        GameAnalyticsSDK.Events.GA_Design.NewEvent("Startup:Connect:Start", Time.time);

        if (Playground.App.Manager.IsOnline)
        {
            OnPlaygroundReady();
            return;
        }

        if (!HasGuestAccount || Social.localUser.authenticated)
        {
            ConnectWithGooglePlay();
        } else
        {
            ConnectAsGuest();
            Debug.Log("Connecting to " + Playground.App.Manager.ServerIP + ": " + Playground.App.Manager.GameID + ", " + Playground.App.Manager.StageID);
        }
    }

    /// <summary>
    ///     Handles authenticating the local user via Game Center.
    /// </summary>
    private void ConnectWithGameCenter()
    {
        string user = "GuestUser-" + System.DateTime.Now.ToString("yyyyMMddHHmmssffff");
        string pass = "SomePassword";

        Debug.Log("StartGameCenterOrGuest");
        Playground.App.Manager.StartGameCenterOrGuest(user, pass, errCreate =>
        {

            // Guest logged in.
            if (errCreate == Error.OK)
            {
                AchievementManager.Instance.Init();
            } else
            {
                Debug.LogError("[Playground] Failed to Login with GameCenter");
                // Report any error for a failed playground user creation.
                UIManager.Instance.ShowPopup("Error", errCreate.ToString(), Popup.Mode.NoButtons);
            }
        });
    }

    private void ConnectWithGooglePlay()
    {
        Debug.Log("----------------------- CONNECT GOOGLE PLAY");
        Playground.App.Manager.StartGooglePlay(errCreate =>
        {
            Debug.Log("----------------------- CONNECTION RESULT " + errCreate);
            if (errCreate != Error.OK)
            {
                Debug.LogError("[Playground] Failed to Login with GooglePlay" + errCreate.ToString());
                if (errCreate == Error.ACCOUNT_DECLINED_GOOGLEPLAY)
                {
                    ConnectAsGuest();
                } else
                {
                    UIManager.Instance.ShowPopup("Error", errCreate.ToString(), Popup.Mode.NoButtons);
                }

            } else
            {
                AchievementManager.Instance.Init();
            }
        });
    }

    private void ConnectAsGuest()
    {
        // Guest user
        const string k_user = "userId";
        const string k_pwd = "pwd";

        // guest user credentials
        if (HasGuestAccount)
        {

            string keyUser = k_user;
            string keyPwd = k_pwd;
#if CBT || PROD
            keyUser = "prod_" + k_user;
            keyPwd = "prod_" + k_pwd;
#endif

            Playground.App.Manager.StartPlayground(PlayerPrefs.GetString(keyUser), PlayerPrefs.GetString(keyPwd), false, errCreate =>
            {
                if (errCreate != Error.OK)
                {
                    Debug.LogError("[Playground] Failed to Create Playground user: " + errCreate);
                    // If the server turns back that the credentials are invalid, erase the values so a new guest can be created.
                    if (errCreate == Error.ACCOUNT_INVALID_CREDENTIALS)
                    {
                        PlayerPrefs.DeleteKey(keyUser);
                        PlayerPrefs.DeleteKey(keyPwd);
                        PlayerPrefs.Save();

                        HasGuestAccount = false;
                        ConnectAsGuest();
                    }
                    else if (OnFailToConnect != null)
                    {
                        OnFailToConnect(errCreate.ToString());
                    }
                }
            });
        // new guest user
        } else
        {
            string user = "GuestUser-" + System.DateTime.Now.ToString("yyyyMMddHHmmssffff");
            string pass = System.Guid.NewGuid().ToString("N");

            Playground.App.Manager.StartPlayground(user, pass, true, errCreate =>
            {
                if (errCreate != Error.OK)
                {
                    Debug.LogError("[Playground] Failed to Create Playground user: " + errCreate);
                    // Report any error for a failed playground user creation.
                    if (OnFailToConnect != null)
                        OnFailToConnect(errCreate.ToString());
                } else
                {
                    string keyUser = k_user;
                    string keyPwd = k_pwd;
#if CBT || PROD
                    keyUser = "prod_" + k_user;
                    keyPwd = "prod_" + k_pwd;
#endif

                    PlayerPrefs.SetString(keyUser, user);
                    PlayerPrefs.SetString(keyPwd, pass);
                    PlayerPrefs.Save();
                }
            });
        }

    }

    private void SocialCallback(bool loggedIn)
    {
        Debug.Log("GC Auth cb: " + loggedIn);
        Debug.Log("Cached Account: " + Playground.App.Manager.HasCachedAccount() + " -> " + Playground.App.Manager.CachedAccountType());
        if (loggedIn)
        {
            if (Playground.App.Manager.HasCachedAccount() && Playground.App.Manager.CachedAccountType() == AccountType.GAME_CENTER)
            {
                GameAnalyticsSDK.Events.GA_Design.NewEvent("Startup:ConnectWithGameCenter:Start", Time.time);
                ConnectWithGameCenter();
            }
            else if (Playground.App.Manager.HasCachedAccount() && Playground.App.Manager.CachedAccountType() == AccountType.GOOGLE)
            {
                GameAnalyticsSDK.Events.GA_Design.NewEvent("Startup:ConnectWithGooglePlay:Start", Time.time);
                ConnectWithGooglePlay();
            } else if (Playground.App.Manager.CachedAccountType() == AccountType.GUEST)
            {
                GameAnalyticsSDK.Events.GA_Design.NewEvent("Startup:ConnectAsGuest:Start", Time.time);
                ConnectAsGuest();
            } else {
                // No cached account, log in and link with the Google account.
                Playground.App.Manager.Start(errLogin => {
                    Debug.Log("Err login: " + errLogin);
                    if (errLogin == Error.OK) {
                        Debug.Log("Linking account");
                        Playground.App.Manager.LinkAccount(AccountType.GOOGLE, errLink => {
                            Debug.Log("Link account cb: " + errLink);
                            if (errLink != Error.OK)
                                Debug.LogWarning("Unable to link accounts: " + errLink);
                            else
                                Debug.Log("Accounts Linked!");
                        });
                    }
                });
            }
        } else
        {
            Playground.App.Manager.StartPlayground(null, null, false, errLogin => {
                Debug.Log("Cached account login: " + errLogin);
            });
        }
    }

    /// <summary>
    /// Invoked when the backend returns a group player remote service dispatch.
    /// </summary>
    /// <param name="name">The name of the group player.</param>
    /// <param name="type">The type of dispatch.</param>
    /// <param name="data">The dispatch data, null if none exists.</param>
    public void OnGroupDispatch(string name, string type, object data)
    { }

    /// <summary>
    /// Invoked when a connected group player has been updated.
    /// </summary>
    /// <param name="name">Name of the player updated.</param>
    public void OnGroupUpdated(string name)
    { }

    /// <summary>
    /// Invoked when the backend returns a Player remote service dispatch.
    /// only called when the local player is a Developer account connected to the stage.
    /// </summary>
    /// <param name="type">The type of dispatch.</param>
    /// <param name="data">The dispatch data, null if none exists.</param>
    public void OnPlayerDispatch(string type, object data)
    { }

    /// <summary>
    /// Invoked when the local player has been updated.
    /// </summary>
    public void OnPlayerUpdated()
    { }

    /// <summary>
    /// Invoked when the local player has failed (Such as failing to connect, invalid server request, etc).
    /// </summary>
    /// <param name="err">Error.</param>
    public void OnPlaygroundError(Playground.Error err)
    {
        Bugsnag.Notify(new Exception("OnPlaygroundError:" + err.ToString()));
        GameAnalyticsSDK.Events.GA_Design.NewEvent(string.Format("Playground:Error:{0}", err.ToString()));
    }

    /// <summary>
    /// Invoked when the local player has been reset, due to failing to acquire a group assignment.
    /// This means the local player has been forced to relog back into the server, and the current state
    /// is now considered unstable. Re-establish all local states and re-join any groups requried.
    /// </summary>
    public void OnPlayerReset()
    { }

    /// <summary>
    /// Invoked when the local player has lost it's connection to the server.
    /// </summary>
    /// <param name="err">Error, will be NONE if it was due to a call to Shutdown.</param>
    public void OnPlaygroundDisconnect(Error err)
    {
        if (AutoReconnect == false)
        {
            return;
        }

        if (m_reconnectIt == null && Playground.App.Manager.IsOnline == false)
        {

            Debug.Log(Social.localUser.id);
            Debug.LogError(err.ToString());
            m_reconnectIt = StartCoroutine(Reconnect());

        }
    }

    IEnumerator Reconnect()
    {
        Time.timeScale = 0;

        Debug.Log("BEGIN RECONNECT" + UserId);

        Popup reconnectionPopup = UIManager.Instance.ShowPopup(SmartLocalization.LanguageManager.Instance.GetTextValue("ID_POPUP_DISCONNECT_TITLE"),
            SmartLocalization.LanguageManager.Instance.GetTextValue("ID_POPUP_DISCONNECT_DESC"), Popup.Mode.NoButtons);

        string previousId = UserId;
        while (Playground.App.Manager.IsOnline == false)
        {
            Playground.App.Manager.Reconnect((err) =>
            {
                Debug.Log("------ RECONNECT RESULT" + err + " --- " + Playground.App.Manager.Instance.State + " --- " + Playground.App.Manager.Instance.Account);
            });

            // Ensure reconnect only occurs once every 3 seconds
            // if reconnect doesn't work, or the callback fails
            // due to assets failing
            float initTime = Time.realtimeSinceStartup;
            while (!Playground.App.Manager.IsOnline &&
                    (Playground.App.Manager.Instance.State != Playground.App.Manager.States.OFFLINE ||
                        (Time.realtimeSinceStartup - initTime) < 3f))
            {
                yield return null;
            }
        }
        // Restart the app.
        if (previousId != Social.localUser.id)
        {
            StartCoroutine(Restart());
        }
        // Reconnect
        else
        {
            Debug.Log("FINISH RECONNECT" + UserId);

            if (reconnectionPopup != null) reconnectionPopup.Hide();

            // Resetting time scale.
            Time.timeScale = 1;
            m_reconnectIt = null;
        }
    }

    public IEnumerator Restart()
    {
        AutoReconnect = false;
        Debug.Log("RESTART ------------------------");

        MatchController.Instance.Reset();
        Inventory.Destroy();
        Playground.App.Manager.Stop();
        yield return null;
    }

    public void OnPlaygroundReady()
    {
        Debug.Log("PLAYGROUND READY ------------------- " + Social.localUser.id);
        GameAnalyticsSDK.Events.GA_Design.NewEvent("Startup:Connect:End", Time.time);
        AutoReconnect = true;
        UserId = Social.localUser.id;

        Playground.App.Manager.LocalPlayer.Register(this);
        Inventory.Init(InventoryInited);
        ChatManager.Instance.Connect();
    }

    private void InventoryInited(Error err)
    {
        GameAnalyticsSDK.Events.GA_Design.NewEvent("Startup:InventoryDownload:End", Time.time);

        if (OnConnected != null)
            OnConnected();
    }


    public void OnPlaygroundShutdown(Playground.Error err)
    {
        Playground.App.Manager.Instance.Unregister(this);
        Debug.Log("[Playground] Shutdown successful: " + err);
        Destroy(gameObject);
        Time.timeScale = 1;
        SceneManager.LoadScene("Login");
    }

    private void OnApplicationFocus(bool focus)
    {
        Debug.Log("------------------ ON APP FOCUS " + focus);
    }

    private void OnApplicationPause(bool pause)
    {
        Debug.Log("------------------ ON APP PAUSE " + pause);

        // Hit Pause
        if (pause)
        {
            AutoReconnect = false;
            m_pauseTime = Time.realtimeSinceStartup;
            Debug.Log(m_pauseTime);
        }
        // Resume
        else
        {
            if (Time.realtimeSinceStartup - m_pauseTime > 3 * 60 && SceneManager.GetActiveScene().name != "Login")
            {
                StartCoroutine(Restart());
            } else
            {
                if (SceneManager.GetActiveScene().name != "Login")
                {
                    AutoReconnect = true;
                }
            }
        }
    }

    private void Update()
    {
    }
}
