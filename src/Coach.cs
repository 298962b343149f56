/*
 * Builds lookups of this coach's skills by level and by skill ID from the database data. It then
 * loads saved progress, either from a passed MessagePack dictionary or from the local player's
 * properties. The remaining methods send server script requests to hire the coach and to start,
 * hurry or finish learning a skill. Each successful response goes through Deserialize, which
 * refreshes the current skill, its end time, boost, level and learned skills. A local push
 * notification is scheduled when learning starts, with its ID stored in PlayerPrefs under the
 * skill ID plus "NotificationId", so that hurrying or finishing can cancel it.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using MsgPack;
using MsgPack.Serialization;
using Playground;
using App = Playground.App;
using UnityEngine;

// COACH

public class Coach
{
    public string ID { get { return m_id; } }
    /// <summary>
    /// The coach ID doubles as the localization key for the display name.
    /// </summary>
    public string Name { get { return SmartLocalization.LanguageManager.Instance.GetTextValue(m_id); } }
    /// <summary>
    /// The coach counts as unlocked once the local player holds a property stored under this
    /// coach's ID, whatever that property contains.
    /// </summary>
    public bool IsUnlocked { get { return App.Manager.LocalPlayer.Property<HybridDictionary>(ID, null) != null; } }
    public int Level { get; private set; }
    public CoachSkill CurrentSkill { get; private set; }
    public float Boost { get; private set; }
    public List<CoachSkill> SkillsLearned { get; private set; }
    /// <summary>
    /// Returns null for a locked coach and throws for an unlocked coach whose Level has no entry in
    /// m_skills.
    /// </summary>
    public List<CoachSkill> LevelSkills { get
        {
            if(IsUnlocked)
            {
                if (m_skills.ContainsKey(Level))
                    return m_skills[Level];
                else
                    throw new Exception(string.Format("Couldn't find skills for level {0} - Coach : {1}", Level, ID));                
            }          
            return null;
        }
    }
    /// <summary>
    /// Counts skills across every level, because m_allSkills holds all of them.
    /// </summary>
    public int TotalSkillsCount { get { return m_allSkills.Count; } }

    /// <summary>
    /// Maps each level to the skills defined for it and is filled once in the constructor.
    /// </summary>
    private Dictionary<int, List<CoachSkill>> m_skills = new Dictionary<int, List<CoachSkill>>();
    /// <summary>
    /// Maps skill IDs to skills across all levels, so a skill ID must be unique over the whole
    /// coach.
    /// </summary>
    private Dictionary<string, CoachSkill> m_allSkills = new Dictionary<string, CoachSkill>();
    private string m_id;
    private CoachDBData m_dbData;
    private long m_currentSkillTime;

    /// <summary>
    /// Converts the stored end time to remaining units by dividing the gap to server time by 1000
    /// and clamping at zero, e.g. end 125500 and now 100000 gives 25, while an end time already
    /// passed gives 0.
    /// </summary>
    public int CurrentSkillTimeLeft { get { return Mathf.Max(0, (int)((m_currentSkillTime - App.Manager.ServerNowUtc) / 1000)); } }
    /// <summary>
    /// Invoked after a successful hurry or finish, and only after the request's callback has run.
    /// </summary>
    public Action OnSkillLearned;


    /// <summary>
    /// Both skill lookups must exist before either Init runs, because Init resolves saved skill IDs
    /// through them.
    /// </summary>
    public Coach(string id, CoachDBData dbData, MessagePackObjectDictionary dic = null)
    { 
        m_id = id;
        m_dbData = dbData;
        
        foreach (int level in m_dbData.levels.Keys)
        {
            List<CoachSkill> levelSkillsList = new List<CoachSkill>();
            foreach(string skillId in m_dbData.levels[level].skills.Keys)
            {
                CoachDBData.SkillDBData skillData = m_dbData.levels[level].skills[skillId];
                CoachSkill skill = new CoachSkill(skillId, this, level, skillData);
                levelSkillsList.Add(skill);
                // Dictionary.Add throws if the same skill ID appears at two levels.
                m_allSkills.Add(skillId, skill);
            }
            m_skills.Add(level, levelSkillsList);
        }
    
        // A passed dictionary takes priority; without one, state comes from the local player's
        // properties.
        if (dic == null)
            Init();
        else
            Init(dic);
    }

    /// <summary>
    /// Reads the entry stored under this coach's ID and sets only Level and SkillsLearned;
    /// CurrentSkill, Boost and the skill end time keep their current values.
    /// </summary>
    public void Init(MessagePackObjectDictionary dic)
    {
        if (dic.ContainsKey(ID))
        {
            SkillsLearned = new List<CoachSkill>();
            MessagePackObjectDictionary coachData = dic[ID].AsDictionary();
            Level = coachData["level"].AsInt32();
            IList<MessagePackObject> skillsLearned = coachData["skills"].AsList();
            foreach (MessagePackObject skillLearned in skillsLearned)
            {
                // The indexer throws KeyNotFoundException for a saved skill ID that is not in the
                // coach's database data.
                SkillsLearned.Add(m_allSkills[skillLearned.ToString()]);
            }
        }
        else
        {
            // A coach with no saved entry starts at level 0 with nothing learned.
            Level = 0;
            CurrentSkill = null;
            SkillsLearned = new List<CoachSkill>();
        }
    }

    public void Init()
    {
        // HybridDictionary returns null for missing keys, so each optional field below is checked
        // for null instead of with ContainsKey.
        HybridDictionary coachData = App.Manager.LocalPlayer.Property<HybridDictionary>(ID, null);
        if (coachData != null)
        {
            Level = Convert.ToInt32(coachData["level"]);
            if (coachData["currentSkill"] != null)
            {
                string currentSkill = coachData["currentSkill"].ToString();
                // Searches only the current level's skills, so the result is null if the saved ID
                // belongs to another level.
                CurrentSkill = m_skills[Level].Find(x => x.ID == currentSkill);
            }
            else
                CurrentSkill = null;

            // If no end time is stored, the previous value of m_currentSkillTime is kept.
            if (coachData["skill_bt"] != null)
            {
                m_currentSkillTime = Convert.ToInt64(coachData["skill_bt"]);
            }

            SkillsLearned = new List<CoachSkill>();
            if (coachData["skills"] != null)
            {
                List<string> skillsLearned = (coachData["skills"] as List<object>).Select(x => x.ToString()).ToList();
                foreach (string skillLearned in skillsLearned)
                {
                    SkillsLearned.Add(m_allSkills[skillLearned]);
                }
            }
            // Boost keeps its previous value when the property has no boost.
            if(coachData["boost"] != null)
            {
                Boost = Convert.ToSingle(coachData["boost"]);
            }
        }
        else
        {
            Level = 0;
            CurrentSkill = null;
            SkillsLearned = new List<CoachSkill>();
        }
    }

    /// <summary>
    /// Only coachId is sent, and state is refreshed from the response data. The callback receives
    /// null on success, and otherwise the server response text or the error name.
    /// </summary>
    public void Hire(Action<string> callback)
    {
        MessagePackObjectDictionary msgData = new MessagePackObjectDictionary();
        msgData.Add("coachId", ID);

        App.Manager.LocalPlayer.ScriptRequest("hireCoach", msgData, delegate (string type, MessagePackObjectDictionary results, Error err)
        {
            if (err == Error.None)
            {
                if (results.GetSuccess())
                {
                    Deserialize(results.GetData().AsDictionary());
                    callback(null);
                }
                else
                {
                    Debug.LogError("[Playground] SellPlayer request failed: " + results.GetResponse());
                    callback(results.GetResponse());
                }
            }
            else
            {
                Debug.LogError("[Playground] SellPlayer request failed: " + err);
                callback(err.ToString());
            }
        });
    }

    /// <summary>
    /// On success this records a resource sink event in "cp" or "coins" depending on the skill's
    /// currency, refreshes state, and schedules a "skill ready" notification delayed by
    /// skill.TimeLeft.
    /// </summary>
    public void LearnSkill(CoachSkill skill, Action<string> callback)
    {
        MessagePackObjectDictionary msgData = new MessagePackObjectDictionary();
        msgData.Add("coachId", ID);
        msgData.Add("skillId", skill.ID);

        App.Manager.LocalPlayer.ScriptRequest("learnCoachSkill", msgData, delegate (string type, MessagePackObjectDictionary results, Error err)
        {
            if (err == Error.None)
            {
                if (results.GetSuccess())
                {
                    // For example, a level 2 skill is tagged "coachSkillLevel2".
                    string levelText = string.Format("coachSkillLevel{0}", skill.Level);
                    if (skill.Currency == Currency.coach_points)
                    {
                        GameAnalyticsSDK.Events.GA_Resource.NewEvent(GameAnalyticsSDK.GAResourceFlowType.Sink, "cp", skill.Price, "learnCoachSkill", levelText);
                    }
                    else
                    {
                        GameAnalyticsSDK.Events.GA_Resource.NewEvent(GameAnalyticsSDK.GAResourceFlowType.Sink, "coins", skill.Price, "learnCoachSkill", levelText);
                    }
                    Deserialize(results.GetData().AsDictionary());
                    string message = SmartLocalization.LanguageManager.Instance.GetTextValue("ID_COACHSKILL_READY");
                    int notificationId = PushNotificationController.SendPushNotificationSelf(message, "en", skill.TimeLeft);
                    // Stores the notification ID so that HurrySkill or FinishLearnSkill can cancel
                    // it later.
                    PlayerPrefs.SetInt(skill.ID + "NotificationId", notificationId);
                    PlayerPrefs.Save();
                    callback(null);
                }                
                else
                {
                    Debug.LogError("[Playground] LearnSkill request failed: " + results.GetResponse());
                    callback(results.GetResponse());
                }
            }
            else
            {
                Debug.LogError("[Playground] LearnSkill request failed: " + err);
                callback(err.ToString());
            }
        });
    }

    /// <summary>
    /// Only coachId is sent, and the skill argument is used just to find its stored notification.
    /// </summary>
    public void HurrySkill(CoachSkill skill, Action<string> callback)
    {
        MessagePackObjectDictionary msgData = new MessagePackObjectDictionary();
        msgData.Add("coachId", ID);

        App.Manager.LocalPlayer.ScriptRequest("hurrySkillLearning", msgData, delegate (string type, MessagePackObjectDictionary results, Error err)
        {
            if (err == Error.None)
            {
                if (results.GetSuccess())
                {
                    MessagePackObjectDictionary data = results.GetData().AsDictionary();
                    // Uses -1 as the logged price when the response omits "price".
                    int price = data.ContainsKey("price") ? data["price"].AsInt32() : -1;
                    GameAnalyticsSDK.Events.GA_Resource.NewEvent(GameAnalyticsSDK.GAResourceFlowType.Sink, "fp", price, "hurryUpgrade", ID);
                    if (PlayerPrefs.HasKey(skill.ID + "NotificationId"))
                    {
                        Debug.Log(" ---------------------- " + PlayerPrefs.GetString(skill.ID + "NotificationId"));
                        PushNotificationController.CancelNotification(PlayerPrefs.GetInt(skill.ID + "NotificationId"));
                        PlayerPrefs.DeleteKey(skill.ID + "NotificationId");
                        PlayerPrefs.Save();
                    }
                    // In this response the coach state is nested under "coach", unlike the other
                    // requests, which deserialize the data directly.
                    Deserialize(data["coach"].AsDictionary());
                    callback(null);
                    if (OnSkillLearned != null)
                        OnSkillLearned();
                }
                else
                {
                    Debug.LogError("[Playground] HurrySkill request failed: " + results.GetResponse());
                    callback(results.GetResponse());
                }
            }
            else
            {
                Debug.LogError("[Playground] HurrySkill request failed: " + err);
                callback(err.ToString());
            }
        });
    }

    /// <summary>
    /// Cancels and forgets the skill's pending notification before refreshing state, then runs the
    /// callback and OnSkillLearned.
    /// </summary>
    public void FinishLearnSkill(CoachSkill skill, Action<string> callback)
    {
        MessagePackObjectDictionary msgData = new MessagePackObjectDictionary();
        msgData.Add("coachId", ID);

        App.Manager.LocalPlayer.ScriptRequest("finishCoachSkill", msgData, delegate (string type, MessagePackObjectDictionary results, Error err)
        {
            if (err == Error.None)
            {
                if (results.GetSuccess())
                {
                    if (PlayerPrefs.HasKey(skill.ID + "NotificationId"))
                    {
                        PushNotificationController.CancelNotification(PlayerPrefs.GetInt(skill.ID + "NotificationId"));
                        PlayerPrefs.DeleteKey(skill.ID + "NotificationId");
                        PlayerPrefs.Save();
                    }
                    Deserialize(results.GetData().AsDictionary());
                    callback(null);
                    if (OnSkillLearned != null)
                        OnSkillLearned();
                }
                else
                {
                    Debug.LogError("[Playground] FinishLearnSkill request failed: " + results.GetResponse());
                    callback(results.GetResponse());
                }
            }
            else
            {
                Debug.LogError("[Playground] FinishLearnSkill request failed: " + err);
                callback(err.ToString());
            }
        });
    }

    /// <summary>
    /// Applies a coach state dictionary from the server. "boost" and "level" are required and the
    /// indexer throws if either is missing, while the other fields are optional.
    /// </summary>
    private void Deserialize(MessagePackObjectDictionary dic)
    {
        // The current skill is looked up in m_skills using the Level held before this call,
        // because Level is assigned further down.
        if (dic.ContainsKey("currentSkill") && !dic["currentSkill"].IsNil)
            CurrentSkill = m_skills[Level].Find(x => x.ID == dic["currentSkill"].AsString());
        else
            CurrentSkill = null;
        
        // A missing or nil end time leaves the previous value of m_currentSkillTime in place.
        if(dic.ContainsKey("skill_bt") && !dic["skill_bt"].IsNil)        
            m_currentSkillTime = dic["skill_bt"].AsInt64();

        Boost = dic["boost"].AsSingle();
        Level = dic["level"].AsInt32();
        // SkillsLearned is replaced only when the response carries a skills list; otherwise the
        // old list stays.
        if (dic.ContainsKey("skills") && !dic["skills"].IsNil)
        {
            SkillsLearned = new List<CoachSkill>();
            List<string> skillsLearned = dic["skills"].AsList().Select(x => x.ToString()).ToList();
            foreach (string skillLearned in skillsLearned)
            {
                SkillsLearned.Add(m_allSkills[skillLearned]);
            }
        }
    }
}
