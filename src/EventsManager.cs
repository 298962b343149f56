/*
 * Keeps the client's event list and the player's unclaimed event prizes in a singleton that
 * survives scene loads. Init builds one EventInstance per database event and one per entry in the
 * player's "event_prizes" property. It then starts fetching YouTube thumbnails one at a time and
 * subscribes to user updates. Each user update matches the prize dictionary to the player property
 * and raises OnEventsUpdated. ClaimPrize removes a prize locally once the server accepts the
 * claim.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Collections;
using Playground;
using System.Collections.Specialized;
using App = Playground.App;
using MsgPack;

public class EventsManager : UnityEngine.MonoBehaviour
{
    #region Variables

    /// <summary>
    /// Assigned in Awake, so Instance is null until this component has been awoken.
    /// </summary>
    private static EventsManager s_instance;

    /// <summary>
    /// Keyed by event ID from the database events.
    /// </summary>
    private Dictionary<string, EventInstance> m_events = new Dictionary<string, EventInstance>();
    /// <summary>
    /// Keyed by the "event_prizes" entry key, which is the same value as each instance's PrizeID.
    /// </summary>
    private Dictionary<string, EventInstance> m_prizes = new Dictionary<string, EventInstance>();

    public System.Action OnEventsUpdated;

    #endregion

    public static EventsManager Instance
    {
        get
        {
            return s_instance;
        }
    }

    public Dictionary<string, EventInstance> Events
    {
        get { return m_events; }
    }

    public Dictionary<string, EventInstance> Prizes
    {
        get { return m_prizes; }
    }

    #region Init
    void Awake()
    {
        s_instance = this;

        // Keeps the manager alive across scene loads so the event and prize dictionaries stay in
        // memory.
        DontDestroyOnLoad(this);
    }

    /// <summary>
    /// Must be called once, after game data and the local player are loaded. A second call would
    /// throw when Dictionary.Add meets an existing event key, and would subscribe to user updates
    /// again.
    /// </summary>
    public void Init()
    {
        // Deserialize event instances
        foreach (string eventID in GameData.Instance.DBEvents.Keys)
        {
            EventInstance ev = new EventInstance(eventID, GameData.Instance.DBEvents[eventID]);
            ev.Init();

            m_events.Add(eventID, ev);
        }

        // Deserialize prize instances
        HybridDictionary prizesDic = App.Manager.LocalPlayer.Property<HybridDictionary>("event_prizes", null);
        if (prizesDic != null)
        {
            foreach (string key in prizesDic.Keys)
            {
                EventInstance prize = new EventInstance(key, prizesDic[key] as HybridDictionary);
                m_prizes.Add(key, prize);
            }
        }

        StartCoroutine(RetrieveYoutubeEventsVideo());

        // Subscribe to user updated, to update prizes
        User.Instance.OnUserUpdated += OnUserUpdated;
    }

    /// <summary>
    /// Coroutine that downloads a thumbnail for each event with a video and stores it as that
    /// event's YoutubeIcon; a failed download is logged and the loop moves on to the next event.
    /// </summary>
    private IEnumerator RetrieveYoutubeEventsVideo()
    {
        var events = m_events.Values.Where(x=>x.HasYoutubeVideo).ToList();
        // Popping from a stack handles the events in reverse order of the list.
        var stack = new Stack<EventInstance>(events);
        bool isWaiting = false;

        while(stack.Count > 0)
        {
            if (isWaiting == false)
            {
                var ev = stack.Pop();

                isWaiting = true;
                // The YoutubeUrl value is inserted into the thumbnail image path, so it must be
                // the bare video key rather than a full address.
                var call = new UnityEngine.WWW("https://img.youtube.com/vi/" + ev.YoutubeUrl + "/0.jpg");
                // Suspends the coroutine until the download finishes, so only one request is in
                // flight at a time.
                yield return call;
                if (call.error == null)
                {
                    ev.YoutubeIcon = UnityEngine.Sprite.Create(call.texture, new UnityEngine.Rect(0f, 0f, call.texture.width, call.texture.height), new UnityEngine.Vector2(0.5f, 0.5f));
                }
                else
                {
                    UnityEngine.Debug.LogError(call.error);
                }
                isWaiting = false;
            }
        }
    }
    #endregion

    /// <summary>
    /// Sends the prize's PrizeID to "claimEventPrize". On success the prize is removed from Prizes
    /// and the callback gets null; on failure the callback gets the response or error code as text
    /// and the prize stays.
    /// </summary>
    public void ClaimPrize(EventInstance ev, Action<string> callback)
    {
        MessagePackObjectDictionary requestData = new MessagePackObjectDictionary();
        requestData.Add("eventId", ev.PrizeID);

        App.Manager.LocalPlayer.ScriptRequest<MessagePackObjectDictionary, MessagePackObjectDictionary>
        (
            key: "claimEventPrize",
            requestData: requestData,
            callback: delegate(string type, MessagePackObjectDictionary results, Error err)
            {
                if (err == Error.Ok)
                {
                    if (results.GetSuccess())
                    {
                        m_prizes.Remove(ev.PrizeID);
                        callback(null);
                    }
                    else
                    {
                        UnityEngine.Debug.LogError("[Playground] ClaimPrize request failed: " + results.GetResponse());
                        callback(results.GetResponse());
                    }
                }
                else
                {
                    UnityEngine.Debug.LogError("[Playground] ClaimPrize request failed: " + err);
                    callback(err.ToString());
                }
            }
        );
    }

    #region Private

    private void OnUserUpdated()
    {
        HybridDictionary prizesDic = App.Manager.LocalPlayer.Property<HybridDictionary>("event_prizes", null);
        // The local prizes are matched against the server list on every update: prizes the
        // server no longer holds are removed and new ones are added.
        if (prizesDic != null)
        {
            // Iterates over a copy of the keys, because removing from a Dictionary while
            // enumerating it throws.
            foreach (string key in m_prizes.Keys.ToList())
            {
                if (!prizesDic.Contains(key))
                {
                    m_prizes.Remove(key);
                }
            }

            // Deserialize other new prizes
            foreach (string key in prizesDic.Keys)
            {
                if (!m_prizes.ContainsKey(key))
                {
                    EventInstance prize = new EventInstance(key, prizesDic[key] as HybridDictionary);
                    m_prizes.Add(key, prize);
                }
            }
        }

        // Raised on every user update, even when the player has no "event_prizes" property and
        // nothing changed.
        if (OnEventsUpdated != null)
        {
            OnEventsUpdated();
        }
    }

    #endregion
}
