/*
 * Exposes the coach building's state, read live from local player properties (level, upgrade end
 * time and hired coaches), together with level data that Init caches from GameData. Upgrade,
 * FinishUpgrade and HurryUpgrade send server script requests. A successful upgrade schedules a
 * "ready" notification stored under "CoachNotificationId", and finishing or hurrying cancels that
 * notification. Finishing and hurrying also re-run Init so that the cached data follows the level
 * now held in the player properties. MaxCoaches, RequiredStadium and Prefab reflect whatever Init
 * last loaded.
 */
using System;
using System.Collections.Generic;
using MsgPack;
using Playground;
using App = Playground.App;
using UnityEngine;

// COACH BUIDLING DATA

public class CoachBuilding
{
    /// <summary>
    /// A player without this property reads as level 0, that is, not built.
    /// </summary>
    public int Level { get { return App.Manager.LocalPlayer.Property<int>("coachBuilding", 0); } }
    public bool IsBuilt { get { return Level > 0; } }
    /// <summary>
    /// Reads 0 while no level data has been loaded, so HasAvailableCoaches is then false.
    /// </summary>
    public int MaxCoaches { get { return m_dbData != null ? m_dbData.numCoaches : 0; } }
    /// <summary>
    /// Any positive upgrade end time counts as upgrading.
    /// </summary>
    public bool IsUpgrading { get { return App.Manager.LocalPlayer.Property<long>("coachBuilding_bt", 0L) > 0; } }
    /// <summary>
    /// Requires Init to have run with a level above 0; otherwise m_dbData is null.
    /// </summary>
    public int RequiredStadium { get { return m_dbData.min_stadium; } }
    public GameObject Prefab { get { return m_data.Prefab; } }
    /// <summary>
    /// Same arithmetic as a coach skill timer: for example, an end time of 160000 at server time
    /// 100000 gives 60, and a past end time gives 0.
    /// </summary>
    public int UpgradeTimeLeft { get { return Mathf.Max(0, (int)((App.Manager.LocalPlayer.Property<long>("coachBuilding_bt", 0L) - App.Manager.ServerNowUtc) / 1000)); } }
    public int NumCoaches
    {
        get
        {
            // A missing coaches property counts as zero coaches.
            List<object> coaches = App.Manager.LocalPlayer.Property<List<object>>("coaches", null);
            if (coaches != null)
                return coaches.Count;
            return 0;
        }
    }
    public bool HasAvailableCoaches { get { return NumCoaches < MaxCoaches; } }

    private CoachBuildingDBData m_dbData;
    private CoachBuildingData m_data;

    public void Init()
    {
        Init(Level);
    }

    /// <summary>
    /// Database data is only fetched for a positive level, so at level 0 the previous m_dbData is
    /// kept. Display data is fetched for every level, including 0.
    /// </summary>
    public void Init(int level)
    {
        if(level > 0)
            m_dbData = GameData.Instance.GetCoachBuildingDBData(level);
        m_data = GameData.Instance.GetCoachBuildingData(level);
    }

    public void Upgrade(Action<string> callback)
    {
        App.Manager.LocalPlayer.ScriptRequest("upgradeCoachBuilding", delegate (string type, MessagePackObjectDictionary results, Error err)
        {
            if (err == Error.None)
            {
                if (results.GetSuccess())
                {                    
                    // Logs the cost of the next level's build, e.g. building level 2 logs the
                    // level 3 buildCost tagged "coachBuildingLevel3".
                    CoachBuildingDBData coachBuildingData = GameData.Instance.GetCoachBuildingDBData(User.Instance.CoachBuilding.Level + 1);
                    string levelText = string.Format("coachBuildingLevel{0}", User.Instance.CoachBuilding.Level + 1);
                    GameAnalyticsSDK.Events.GA_Resource.NewEvent(GameAnalyticsSDK.GAResourceFlowType.Sink, "coins", coachBuildingData.buildCost, "upgradeCoachBuilding", levelText);
                    string message = SmartLocalization.LanguageManager.Instance.GetTextValue("ID_COACHBUIDING_READY");
                    // The notification delay is UpgradeTimeLeft, read from the player's end-time
                    // property at the moment the response arrives.
                    int notificationId = PushNotificationController.SendPushNotificationSelf(message, "en", UpgradeTimeLeft);
                    PlayerPrefs.SetInt("CoachNotificationId", notificationId);
                    PlayerPrefs.Save();
                    callback(null);
                }               
                else
                {
                    Debug.LogError("[Playground] Upgrade request failed: " + results.GetResponse());
                    callback(results.GetResponse());
                }
            }
            else
            {
                Debug.LogError("[Playground] Upgrade request failed: " + err);
                callback(err.ToString());
            }
        });
    }

    /// <summary>
    /// Reports only success or failure as a bool, not an error text.
    /// </summary>
    public void FinishUpgrade(Action<bool> callback)
    {
        App.Manager.LocalPlayer.ScriptRequest("finishCoachBuildingUpgrade", delegate (string type, MessagePackObjectDictionary results, Error err)
        {
            if (err == Error.None)
            {
                // The stored notification is cancelled whenever the request completes without a
                // transport error, even if the server then reports failure.
                if (PlayerPrefs.HasKey("CoachNotificationId"))
                {
                    PushNotificationController.CancelNotification(PlayerPrefs.GetInt("CoachNotificationId"));
                    PlayerPrefs.DeleteKey("CoachNotificationId");
                    PlayerPrefs.Save();
                }

                if (results.GetSuccess())
                {
                    // Reloads cached data for the level now read from player properties.
                    Init();
                    callback(true);
                }
                else
                {
                    Debug.LogError("[Playground] FinishUpgrade request failed: " + results.GetResponse());
                    callback(false);
                }
            }
            else
            {
                Debug.LogError("[Playground] FinishUpgrade request failed: " + err);
                callback(false);
            }
        });
    }

    public void HurryUpgrade(Action<string> callback)
    {
        App.Manager.LocalPlayer.ScriptRequest("hurryCoachBuildingUpgrade", delegate (string type, MessagePackObjectDictionary results, Error err)
        {
            if (err == Error.None)
            {
                if (results.GetSuccess())
                {
                    MessagePackObjectDictionary data = results.GetData().AsDictionary();
                    // Uses -1 as the logged price when the response omits "price".
                    int price = data.ContainsKey("price") ? data["price"].AsInt32() : -1;
                    CoachBuildingDBData coachBuildingData = GameData.Instance.GetCoachBuildingDBData(User.Instance.CoachBuilding.Level + 1);
                    string levelText = string.Format("coachBuildingLevel{0}", User.Instance.CoachBuilding.Level + 1);
                    GameAnalyticsSDK.Events.GA_Resource.NewEvent(GameAnalyticsSDK.GAResourceFlowType.Sink, "fp", price, "hurryUpgrade", levelText);
                    if (PlayerPrefs.HasKey("CoachNotificationId"))
                    {
                        PushNotificationController.CancelNotification(PlayerPrefs.GetInt("CoachNotificationId"));
                        PlayerPrefs.DeleteKey("CoachNotificationId");
                        PlayerPrefs.Save();
                    }
                    Init();
                    callback(null);
                }
                else
                {
                    Debug.LogError("[Playground] HurryUpgrade request failed: " + results.GetResponse());
                    callback(results.GetResponse());
                }
            }
            else
            {
                Debug.LogError("[Playground] HurryUpgrade request failed: " + err);
                callback(err.ToString());
            }
        });
    }
}
