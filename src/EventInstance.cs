/*
 * Models one game event on the client, built in one of two ways: a scheduled event from its
 * database entry, or a finished event the player holds as a prize, from a server dictionary. The
 * database constructor turns millisecond epoch times into join, start and end dates. For repeating
 * events whose first join window has closed, it moves those dates to the current or next cycle
 * through RefreshTime, and it starts loading the icon from the "Events" asset pack. Init reads the
 * player's stored entry to learn whether they joined. Both that check and a successful Join lead
 * to UpdateInfos, which fetches rank and player count and then raises OnValuesUpdated.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Collections.Specialized;
using UnityEngine;
using UnityEngine.UI;
using Playground;
using App = Playground.App;
using MsgPack;
using GameAnalyticsSDK;
using GameAnalyticsSDK.Events;

public class EventInstance
{
    /// <summary>
    /// Event identifier sent in every server request and used as the player property key in
    /// RefreshValues; for prize instances it is read from the prize's "id" entry instead of the
    /// constructor argument.
    /// </summary>
    private string m_id;
    /// <summary>
    /// Key of this entry in the player's "event_prizes" property; only the prize constructor sets
    /// it, and ClaimPrize sends it to the server.
    /// </summary>
    private string m_prizeId;

    private string m_icon;
    /// <summary>
    /// Only the database constructor sets this, so members that read it without a null check
    /// (Prizes, Currency, YoutubeUrl, RefreshTime) need an instance built from database data.
    /// </summary>
    private EventDBData m_eventDBData;

    /// <summary>
    /// Raised only after a successful getEventInfo response has written Rank and NumPlayers;
    /// failures just log.
    /// </summary>
    public System.Action OnValuesUpdated;

    #region Computed properties

    public string ID { get { return m_id; } }
    public string PrizeID { get { return m_prizeId; } }

    public string Title { get; private set; }
    public int Price { get; private set; }
    public int NumGames { get; private set; }
    public int MaxPlayers { get; private set; }
    public List<EventDBData.PrizeRangeDBData> Prizes { get { return m_eventDBData.prizes; } }
    public DateTime JoinDate { get; private set; }
    public DateTime StartDate { get; private set; }
    public DateTime EndDate { get; private set; }
    public DateTime StartDateLocal { get { return StartDate.ToLocalTime(); } }
    public DateTime EndDateLocal { get { return EndDate.ToLocalTime(); } }
    public Currency Currency { get { return m_eventDBData.currency; } }

    /// <summary>
    /// ServerNowUtc is treated as milliseconds since the Unix epoch, so these flags follow the
    /// server clock rather than the device clock; each turns true once that moment reaches the
    /// stored date, inclusive.
    /// </summary>
    public bool CanJoin { get { return (new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc).AddMilliseconds(App.Manager.ServerNowUtc) >= JoinDate); } }
    public bool HasStarted { get { return (new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc).AddMilliseconds(App.Manager.ServerNowUtc) >= StartDate); } }
    public bool HasEnded { get { return (new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc).AddMilliseconds(App.Manager.ServerNowUtc) >= EndDate); } }
    public bool HasJoined { get; set; }

    public int GamesPlayed { get; private set; }
    public int Rank { get; private set; }
    public int NumPlayers { get; private set; }

    public EventDBData.PrizeRangeDBData Prize { get; private set; }
    public List<EventPlayer> Winners { get; private set; }
    public EventPlayer PlayerRank { get; private set; }

    public UnityEngine.Sprite Icon { get; private set; }

    /// <summary>
    /// Checks for null data first, so it is safe to call on prize instances and simply returns
    /// false for them.
    /// </summary>
    public bool HasYoutubeVideo { get { return m_eventDBData != null && !string.IsNullOrEmpty(m_eventDBData.youtubeUrl); } }
    public string YoutubeUrl { get { return m_eventDBData.youtubeUrl; } }
    public string EventTier { get; set; }
    public Sprite YoutubeIcon { get; set; }
    #endregion

    public EventInstance(string id, EventDBData dbData)
    {
        m_id = id;
       
        m_eventDBData = dbData;

        if (m_eventDBData != null)
        {
            Title = m_eventDBData.title;
            Price = m_eventDBData.entryPrice;
            NumGames = m_eventDBData.matches;
            MaxPlayers = m_eventDBData.maxPlayers;
            EventTier = m_eventDBData.eventTier;
            long now = App.Manager.ServerNowUtc;
            // Join time plus the join window gives the moment the event starts; this value becomes
            // StartDate below. For example, joinTime 1000 and joinDelay 500 give a start at 1500.
            long endDateMs = dbData.joinTime + dbData.joinDelay;
            // Stored times are kept as they are for one-off events (repeatCount 0), or while the
            // first join window is still open. Otherwise they are moved to a later cycle. For
            // example, joinTime 0, joinDelay 10, duration 20 and now 5 keep join 0, start 10, end
            // 30.
            if (dbData.repeatCount == 0 || endDateMs > now)
            {
                JoinDate = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc).AddMilliseconds(dbData.joinTime);
                StartDate = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc).AddMilliseconds(endDateMs);
                EndDate = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc).AddMilliseconds(endDateMs + dbData.duration);
            }
            else
            {
                RefreshTime();
            }
            
            m_icon = m_eventDBData.icon;
            
            // Starts the icon load now with an empty callback so Icon is already filled in when
            // the UI reads it later.
            GetIcon
            (
                delegate(UnityEngine.Sprite sprite)
                {
                }
            );
        }
    }

    /// <summary>
    /// Builds a finished event from one entry of the player's "event_prizes" property; id is that
    /// entry's key, and every other field comes from the dictionary.
    /// </summary>
    public EventInstance(string id, HybridDictionary prize)
    {
        m_prizeId = id;
        m_id = prize["id"].ToString();
        Title = prize["title"].ToString();
        GamesPlayed = Convert.ToInt32(prize["gamesPlayed"]);
        NumGames = Convert.ToInt32(prize["matches"]);
        StartDate = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc).AddMilliseconds(Convert.ToInt64(prize["startTime"]));
        EndDate = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc).AddMilliseconds(Convert.ToInt64(prize["endTime"]));

        if (prize["prize"] != null)
        {
            // The prize entry is optional; without it Prize stays null.
            Prize = new EventDBData.PrizeRangeDBData(prize["prize"] as HybridDictionary);
        }

        Winners = new List<EventPlayer>();
        List<object> winners = prize["winners"] as List<object>;
        foreach (var winner in winners)
        {
            Winners.Add(new EventPlayer(winner as HybridDictionary));
        }

        // The player's own placement; Rank is copied from it so both constructors expose rank the
        // same way.
        PlayerRank = new EventPlayer(prize["playerRank"] as HybridDictionary);

        Rank = PlayerRank.rank;

        NumPlayers = Convert.ToInt32(prize["numPlayers"]);

        EventTier = prize["eventTier"].ToString();

        // A prize exists only for an event the player took part in, so this instance is always
        // marked joined.
        HasJoined = true;

        GetIcon
        (
            delegate(UnityEngine.Sprite sprite)
            {
            }
        );

    }

    /// <summary>
    /// Moves the dates of a repeating event into the cycle that matches the server clock. One cycle
    /// spans joinDelay + delay + duration. For example, joinTime 0, joinDelay 10, delay 5 and
    /// duration 20 give cycleMs 35. At now 80 the cycle index is 2 and its join time 70; only 10 ms
    /// have passed, so the dates are join 70, start 80, end 100.
    /// </summary>
    public void RefreshTime()
    {
        long now = App.Manager.ServerNowUtc;
        long cycleMs = m_eventDBData.joinDelay + m_eventDBData.delay + m_eventDBData.duration;
        long timeDiff = now - m_eventDBData.joinTime;

        // A repeatCount of -1 repeats forever. Any other count caps the cycle index, so the dates
        // never move past the last repetition.
        long cycleCount = m_eventDBData.repeatCount == -1 ? timeDiff / cycleMs : Math.Min(timeDiff / cycleMs, m_eventDBData.repeatCount);
        long baseTime = m_eventDBData.joinTime + cycleCount * cycleMs;
        long currentCycleTimeDiff = now - baseTime;

        long newEventJoinTime = -1;
        long newEventStartTime = -1;

        // The current cycle is over once more than joinDelay + duration has passed since its join
        // time; the remaining delay is the gap before the next cycle.
        if (currentCycleTimeDiff > m_eventDBData.joinDelay + m_eventDBData.duration)
        {
            if (m_eventDBData.repeatCount == -1 || cycleCount < m_eventDBData.repeatCount)
            {
                // Continuing the example with now 102: 32 ms into cycle 2 is past 30, so the next
                // cycle gives join 105, start 115, end 135.
                newEventJoinTime = m_eventDBData.joinTime + cycleMs * (cycleCount + 1);
                newEventStartTime = newEventJoinTime + m_eventDBData.joinDelay;
            }
            else
            {
                // The capped cycle has already ended and no repetition is left, so the dates stay
                // on that last cycle; with repeatCount 2 and now 200 they remain join 70, start
                // 80, end 100 and HasEnded is true.
                newEventJoinTime = m_eventDBData.joinTime + cycleMs * cycleCount;
                newEventStartTime = newEventJoinTime + m_eventDBData.joinDelay;
            }
        }
        else
        {
            newEventJoinTime = m_eventDBData.joinTime + cycleMs * (cycleCount);
            newEventStartTime = newEventJoinTime + m_eventDBData.joinDelay;
        }

        JoinDate = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc).AddMilliseconds(newEventJoinTime);
        StartDate = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc).AddMilliseconds(newEventStartTime);
        EndDate = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc).AddMilliseconds(newEventStartTime + m_eventDBData.duration);
    }

    /// <summary>
    /// Must run after construction to learn the joined state, since the constructors do not read
    /// the player's stored entry.
    /// </summary>
    public void Init()
    {
        RefreshValues();
    }

    /// <summary>
    /// Asks the server to join this event. The callback gets null on success, or the server
    /// response or error code as text on failure. On success it is called before the follow-up rank
    /// request returns, so rank values arrive later through OnValuesUpdated.
    /// </summary>
    public void Join(Action<string> callback)
    {
        MessagePackObjectDictionary requestData = new MessagePackObjectDictionary();
        requestData.Add("eventId", ID);

        App.Manager.LocalPlayer.ScriptRequest<MessagePackObjectDictionary, MessagePackObjectDictionary>
        (
            key: "joinEvent",
            requestData: requestData,
            callback: delegate(string type, MessagePackObjectDictionary results, Error err)
            {
                if (err == Error.Ok)
                {
                    if (results.GetSuccess())
                    {
                        // Send GA event
                        GA_Design.NewEvent(string.Format("Event_Join:{0}", ID));
                        // Records the entry fee with GameAnalytics as a resource sink: Price in
                        // "coins" when the event's currency is coins, otherwise in "fp".
                        GA_Resource.NewEvent(GAResourceFlowType.Sink, (Currency == Currency.coins) ? "coins" : "fp", Price, "eventJoin", ID);

                        // The join response data must contain "gamesPlayed"; reading it also marks
                        // the event joined and triggers the rank request.
                        DeserializeEvent(results.GetData().AsDictionary());

                        callback(null);
                    }
                    else
                    {
                        UnityEngine.Debug.LogError("[Playground] JoinEvent request failed: " + results.GetResponse());
                        callback(results.GetResponse());
                    }
                }
                else
                {
                    UnityEngine.Debug.LogError("[Playground] JoinEvent request failed: " + err);
                    callback(err.ToString());
                }
            }
        );
    }

    /// <summary>
    /// Loads the icon image from the "Events" asset pack into a sprite and stores it in Icon. The
    /// callback gets null without any loading when Icon is already set or no icon name exists; on
    /// success it gets the new sprite.
    /// </summary>
    public void GetIcon(Action<UnityEngine.Sprite> callback)
    {
        if (Icon != null || string.IsNullOrEmpty(m_icon))
        {
            callback(null);
            return;
        }

        App.Assets.Load
        (
            pack: "Events",
            onBundleLoaded: delegate(Error err)
            {
                if (err == Error.Ok)
                {
                    byte[] imageBytes = App.Assets.LoadBytesRaw("Events", m_eventDBData.icon, false);
                    // The 4x4 size is only a starting size; LoadImage resizes the texture to the
                    // decoded image.
                    Texture2D textImage = new Texture2D(4, 4);
                    textImage.LoadImage(imageBytes);

                    // Create icon from image bytes
                    Icon = Sprite.Create(textImage, new Rect(0, 0, textImage.width, textImage.height), new Vector2(0.5f, 0.5f));
                    // Icon is now set, so later calls return early without reloading the pack.
                    callback(Icon);
                }
                else
                {
                    UnityEngine.Debug.Log("Missing package, directions for how to upload are in the CMS example at http://localhost:8090/portal/docs/script_api/documents/SimpleSampleWalkthrough.html");
                    // Icon stays null after a failed pack load, so a later call tries again.
                    callback(null);
                }
            }
        );
    }

    /// <summary>
    /// Applies a successful join response: marks the event joined, stores the games played, then
    /// asks the server for rank and player count.
    /// </summary>
    private void DeserializeEvent(MessagePackObjectDictionary dic)
    {
        HasJoined = true;
        GamesPlayed = dic["gamesPlayed"].AsInt32();

        UpdateInfos();
    }

    /// <summary>
    /// A player property named after the event ID exists only once the player has joined. Its
    /// absence resets HasJoined to false without any server request.
    /// </summary>
    public void RefreshValues()
    {
        HybridDictionary dic = App.Manager.LocalPlayer.Property<HybridDictionary>(m_id, null);
        if (dic != null)
        {
            HasJoined = true;
            GamesPlayed = Convert.ToInt32(dic["gamesPlayed"]);
            UpdateInfos();
        }
        else
        {
            HasJoined = false;
        }
    }

    /// <summary>
    /// Requests "getEventInfo" for this event and copies "rank" and "size" into Rank and
    /// NumPlayers. The request is asynchronous, so the values change only when the callback runs.
    /// </summary>
    private void UpdateInfos()
    {
        MessagePackObjectDictionary requestData = new MessagePackObjectDictionary();
        requestData.Add("eventId", ID);

        App.Manager.LocalPlayer.ScriptRequest<MessagePackObjectDictionary, MessagePackObjectDictionary>
        (
            key: "getEventInfo",
            requestData: requestData,
            callback: delegate(string type, MessagePackObjectDictionary results, Error err)
            {
                if (err == Error.Ok)
                {
                    if (results.GetSuccess())
                    {
                        MessagePackObjectDictionary data = results.GetData().AsDictionary();

                        Rank = data["rank"].AsInt32();
                        NumPlayers = data["size"].AsInt32();

                        if (OnValuesUpdated != null)
                        {
                            OnValuesUpdated();
                        }
                    }
                    else
                    {
                        UnityEngine.Debug.LogError("[Playground] UpdateInfos request failed: " + results.GetResponse());
                    }
                }
                else
                {
                    UnityEngine.Debug.LogError("[Playground] UpdateInfos request failed: " + err);
                }
            }
        );
    }
}
