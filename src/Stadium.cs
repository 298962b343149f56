/*
 * Tracks the local player's stadium. Its level and upgrade timer come from player properties, and
 * its stats and prefab come from game data that Init loads for one level. Upgrade, HurryUpgrade
 * and FinishUpgrade send server script requests and report back through a callback. Upgrade stores
 * the ID of a scheduled push notification in PlayerPrefs, and the other two cancel that
 * notification and delete the key. After a hurried or finished upgrade, Init reloads the data for
 * the new level.
 */
using UnityEngine;
using Playground;
using App = Playground.App;
using Playground.Extension;
using GameAnalyticsSDK;
using GameAnalyticsSDK.Events;

public class Stadium
{
	/// <summary>
	/// Per-level numbers and assets, filled only by Init; the properties that read them need Init
	/// to have run first.
	/// </summary>
	private StadiumDBData m_dbData;
	private StadiumData m_data;

    public Stadium()
    {
    }

	public float CoinsBonus
	{
		get { return m_dbData.coinsBoost; }
	}

	public int MaxPlayers
	{
		get { return m_dbData.maxPlayers; }
	}

	/// <summary>
	/// Read fresh from the player property on every call, with 0 when it is absent, so it can move
	/// ahead of the data from the last Init until Init runs again.
	/// </summary>
	public int Level
	{
		get { return App.Manager.LocalPlayer.Property<int>("stadium", 0); }
	}

    public GameObject Prefab
    {
        get { return m_data.Prefab; }
    }

    public bool IsUpgrading
    {
        get
        {
            // Without a manager instance there is no player to ask, so the stadium counts as not
            // upgrading.
            if (App.Manager.Instance == null)
                return false;
            
			// Any positive stadium_bt means an upgrade is pending, even when its end time has
			// already passed.
			return (App.Manager.LocalPlayer.Property<long>("stadium_bt", 0) > 0);
        }
    }

    public int UpgradeTimeLeft
    {
        get
        {
			// stadium_bt and ServerNowUtc are compared in milliseconds: an end of 1,065,000 and a
			// now of 1,000,000 give 65 seconds, and an end time already passed gives a negative
			// value that is clamped to 0.
			return Mathf.Max(0, (int)((App.Manager.LocalPlayer.Property<long>("stadium_bt", 0) - App.Manager.ServerNowUtc) / 1000));
        }
    }

    public void Init()
    {
        // Loads the data for the level currently held in the player property.
        Init(Level);
    }

	public void Init(int level)
	{
		m_dbData = GameData.Instance.GetStadiumDBData(level);
        m_data = GameData.Instance.GetStadiumData(level);
	}

	/// <summary>
	/// The callback gets null on success, or the server response or the error code as text on
	/// failure.
	/// </summary>
	public void Upgrade(System.Action<string> callback)
	{
		// Send Request
		App.Manager.LocalPlayer.ScriptRequest<MsgPack.MessagePackObjectDictionary>("upgradeStadium", delegate(string type, MsgPack.MessagePackObjectDictionary results, Error err)
		{
			if (err == Error.Ok)
			{
				// Request succeded
				if(results.GetSuccess())
				{
					// The level is read before any reload, so Level + 1 names the level being
					// built, and its build cost is logged as coins spent.
					StadiumDBData dbUpgraded = GameData.Instance.GetStadiumDBData(User.Instance.Stadium.Level + 1);
					string itemId = string.Format("stadiumLevel{0}", (User.Instance.Stadium.Level + 1));
					GA_Resource.NewEvent(GAResourceFlowType.Sink, "coins", dbUpgraded.buildCost, "upgradeStadium", itemId);

                    string text = SmartLocalization.LanguageManager.Instance.GetTextValue("ID_STADIUM_UPGRADE_READY");
					// The delay is UpgradeTimeLeft as it stands when the response is handled; the
					// returned ID is kept in PlayerPrefs so that a later finish or hurry can
					// cancel it.
					int notyId = PushNotificationController.SendPushNotificationSelf(text, "en", UpgradeTimeLeft);
					PlayerPrefs.SetInt("StadiumNotificationId", notyId);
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
	/// The callback gets true only when the server reports success, and the data is reloaded before
	/// it runs so the new level is already in place.
	/// </summary>
	public void FinishUpgrade(System.Action<bool> callback)
	{
		// Send Request
		App.Manager.LocalPlayer.ScriptRequest<MsgPack.MessagePackObjectDictionary>("finishStadiumUpgrade", delegate(string type, MsgPack.MessagePackObjectDictionary results, Error err)
		{
			if (err == Error.Ok)
			{
				// The pending notification is dropped whenever the request itself gets through,
				// even if the server then reports failure.
				if (PlayerPrefs.HasKey ("StadiumNotificationId"))
				{
					Debug.Log ("Cancel NOTIFICATION " + PlayerPrefs.GetInt ("StadiumNotificationId"));
					PushNotificationController.CancelNotification (PlayerPrefs.GetInt ("StadiumNotificationId"));
					PlayerPrefs.DeleteKey ("StadiumNotificationId");
					PlayerPrefs.Save ();
				}
				// Request succeded
				if(results.GetSuccess())
				{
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

    public void HurryUpgrade(System.Action<string> callback)
    {
        // Send Request
        App.Manager.LocalPlayer.ScriptRequest<MsgPack.MessagePackObjectDictionary>("hurryStadiumUpgrade", delegate(string type, MsgPack.MessagePackObjectDictionary results, Error err)
            {
                if (err == Error.Ok)
                {
                    // Request succeded
                    if(results.GetSuccess())
                    {
                        
                        MsgPack.MessagePackObjectDictionary data = results.GetData().AsDictionary();
                        // The price falls back to -1 when the response lacks it, and that -1 is
                        // still logged as fp spent.
                        int price = (data.ContainsKey("price")) ? data["price"].AsInt32() : -1;

                        StadiumDBData dbUpgraded = GameData.Instance.GetStadiumDBData(User.Instance.Stadium.Level + 1);
                        string itemId = string.Format("stadiumLevel{0}", (User.Instance.Stadium.Level + 1));
                        GA_Resource.NewEvent(GAResourceFlowType.Sink, "fp", price, "hurryUpgrade", itemId);

						// The upgrade ends early, so the ready notification scheduled by Upgrade
						// is cancelled and its stored ID removed.
						if (PlayerPrefs.HasKey ("StadiumNotificationId"))
						{
							Debug.Log ("Cancel NOTIFICATION " + PlayerPrefs.GetInt ("StadiumNotificationId"));
							PushNotificationController.CancelNotification (PlayerPrefs.GetInt ("StadiumNotificationId"));
							PlayerPrefs.DeleteKey ("StadiumNotificationId");
							PlayerPrefs.Save ();
						}

                        // Reloads the stats and prefab from the level property, which now holds
                        // the upgraded level if the server has updated it.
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
