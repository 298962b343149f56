/*
 * Runs the startup screen that connects, downloads and loads tuning data, then opens the first
 * scene. Start subscribes to the connection events, calls Connect and tweens the bar to half over
 * five seconds. OnConnected completes that tween and starts the download, whose progress fills the
 * second half. A successful download runs LoadData, which sets up the user, tutorial, analytics
 * and events. It then opens Simulation for a first game, offers to resume an unfinished session,
 * or opens the main menu. A connection failure offers a retry popup, while a download failure only
 * changes the status text.
 */
using System.Collections;
using DG.Tweening;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class LoginMenu : MonoBehaviour
{
    [SerializeField] private Text m_statusLabel;
    [SerializeField] private Slider m_progress;
    private Tweener m_progressTweener;

    private IEnumerator Start()
    {
        // Unity logging is switched off here, so the Debug.Log calls below print nothing.
        Debug.logger.logEnabled = false;

        // Restores the saved volume; without a stored key the listener keeps its current volume.
        if (PlayerPrefs.HasKey("sound"))
            AudioListener.volume = PlayerPrefs.GetFloat("sound");

        m_statusLabel.text = "Connecting...";
        // Waits one frame so "Connecting..." is drawn before connecting starts.
        yield return new WaitForEndOfFrame();

        // Subscribed before Connect so a quick reply is not missed. OnDestroy removes both
        // handlers from these static events.
        AppController.OnConnected += OnConnected;
        AppController.OnFailToConnect += OnFailToConnect;

        Debug.Log("----------------------- CONNECT " + Time.time);

        AppController.Instance.Connect();
        m_progressTweener = m_progress.DOValue(0.5f, 5f);
        // Sets scaled time back to normal speed, since the progress tween runs on scaled time by
        // default.
        Time.timeScale = 1;
    }

    void OnDestroy()
    {
        AppController.OnConnected -= OnConnected;
        AppController.OnFailToConnect -= OnFailToConnect;
    }

    private void OnFailToConnect(string error)
    {
        Debug.LogWarning(error);
        UIManager.Instance.ShowPopup("Fail to connect", error, Popup.Mode.Retry, popup =>
        {
            popup.Hide();
            // Retrying calls Connect again. The handlers stay subscribed, so a later success still
            // reaches OnConnected.
            AppController.Instance.Connect();
        });
    }

    private void OnConnected()
    {
        // Completing the tween jumps the bar to 0.5, where download progress takes over.
        m_progressTweener.Complete();

        Debug.Log("----------------------- CONNECTED " + Time.time);

        GameAnalyticsSDK.Events.GA_Design.NewEvent("Startup:TuningDataDownload:Start", Time.time);

        ProcessDownload();
    }

    private void ProcessDownload()
    {
        m_statusLabel.text = "Downloading Data...";

        TuningManager.Instance.DownloadTuningFiles(OnTuningFilesDownloaded, (current, total) =>
        {
            // Maps download progress onto the bar's upper half. Example: 3 of 4 files gives 0.75,
            // so the bar shows 0.875.
            float progress = current / (float)total;
            m_progress.value = 0.5f + 0.5f * progress;
        });
    }

    private void OnTuningFilesDownloaded(bool success)
    {
        if (success)
            StartCoroutine(LoadData());
        else
            m_statusLabel.text = "Download Error";
    }

    private IEnumerator LoadData()
    {
        Debug.Log("----------------------- LOAD DATA " + Time.time);

        m_statusLabel.text = "Loading Data...";
        // Yields a frame so "Loading Data..." appears before the deserialisation work.
        yield return null;

        GameData.Instance.DeserializeTuningData(TuningManager.Instance.Assets);

        User.Instance.Init();
        TutorialManager.Instance.Init();

        Bugsnag.SetUser(User.Instance.Key.ToString(), User.Instance.Name, string.Empty);

        GoogleAnalyticsV4 ga = AppController.Instance.googleAnalyticsV4;
        if (ga != null)
        {
            ga.SetUserIDOverride(User.Instance.Key.ToString());
            ga.StartSession();
            ga.LogScreen("LoginScreen");
        }

        EventsManager.Instance.Init();

        m_statusLabel.text = "Data Loaded...";

        GameAnalyticsSDK.Events.GA_Design.NewEvent("Startup:TuningDataDownload:End", Time.time);

        // A first game always goes to Simulation, whatever saved session exists.
        if (TutorialManager.Instance.FirstGame)
        {
            SceneManager.LoadScene("Simulation");
        }
        else
        {
            var session = User.Instance.GetSessionData();

            if (session != null)
            {
                // A saved session tied to an event that has ended is dropped in favour of the main
                // menu. An event id that is not in Events counts as ended.
                if (!string.IsNullOrEmpty(session.eventId) && (!EventsManager.Instance.Events.ContainsKey(session.eventId) || EventsManager.Instance.Events[session.eventId].HasEnded))
                {
                    Debug.Log("----------------------- LOAd MAIN MENU");
                    SceneManager.LoadScene("MainMenu");
                }
                else
                {
                    // Cleared so no status text shows behind the resume popup.
                    m_statusLabel.text = string.Empty;

                    // A session that had started resumes at Results and logs an incomplete match.
                    // Otherwise it resumes at Prematch. Both paths call MatchController.Init with
                    // the session before loading the scene.
                    if (session.started)
                    {
                        Debug.Log("----------------------- LOAd RESULTS");
                        UIManager.Instance.ShowPopup("Your last match session was not completed", "Continue to results", Popup.Mode.Ok, popup =>
                        {
                            GameAnalyticsSDK.Events.GA_Design.NewEvent("Game_Ended:Match:Incomplete");
                            popup.Disable();
                            MatchController.Instance.Init(session);
                            SceneManager.LoadScene("Results");
                        });
                    }
                    else
                    {
                        Debug.Log("----------------------- LOAd PREMATCH");
                        UIManager.Instance.ShowPopup("Your last match session was not completed", "Continue to prematch", Popup.Mode.Ok, popup =>
                        {
                            popup.Disable();
                            MatchController.Instance.Init(session);
                            SceneManager.LoadScene("Prematch");
                        });
                    }
                }
            }
            else
            {
                SceneManager.LoadScene("MainMenu");
            }
        }

    }
}
