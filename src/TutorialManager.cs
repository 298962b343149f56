/*
 * Drives the tutorial as a chain of steps. Init reads the saved step name from the local player,
 * rebuilds a table of step objects keyed by TutorialStepId and picks the current step. Scene
 * entries and frame updates are passed on to that step. CompleteCurrentStep, which the steps call,
 * follows NextStep, reports the new step name by script message and starts it in the active scene.
 * The manager also owns the dialog shared by the steps and builds the tutorial's player and
 * opponent teams.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using System;

public class TutorialManager : MonoBehaviour
{
    private static TutorialManager s_instance;

    public static TutorialManager Instance
    {
        get
        {
            if(s_instance == null)
            {
                // The first read finds the manager in the scene and applies DontDestroyOnLoad, so
                // later scenes keep the same object and its current step.
                s_instance = GameObject.FindObjectOfType<TutorialManager>();
                DontDestroyOnLoad(s_instance.gameObject);
            }
            return s_instance;
        }
    }

    /// <summary>
    /// Indica que se está jugando la primera partida del tutorial
    /// </summary>
    public bool FirstGame { get { return m_currentStep != null && m_currentStep.ID == TutorialStepId.FirstGame; } }

    public bool FirstLeagueGame { get { return m_currentStep != null && m_currentStep.ID == TutorialStepId.LeagueGame1; } }

    public bool SecondLeagueGame { get { return m_currentStep != null && m_currentStep.ID == TutorialStepId.LeagueGame2; } }

    /// <summary>
    /// Player IDs in formation order: the first gets pitch position 1, the next 2, and so on. They
    /// become dictionary keys, so a repeated ID makes Dictionary.Add throw.
    /// </summary>
    [SerializeField]
    private List<long> m_initialPlayers;

    [SerializeField]
    private string m_initialFormation = "442";

    [SerializeField]
    private TutorialDialog m_dialog;
    public TutorialDialog Dialog { get { return m_dialog; } }

    /// <summary>
    /// A NextStep that is not a key here, such as None, ends the tutorial in CompleteCurrentStep.
    /// </summary>
    private Dictionary<TutorialStepId, TutorialStep> m_steps = new Dictionary<TutorialStepId, TutorialStep>();
    /// <summary>
    /// Null while no step is active; every forwarding method checks this.
    /// </summary>
    private TutorialStep m_currentStep;

    /// <summary>
    /// A second call (a restart of the game) makes the steps anew. The saved step name must match a
    /// TutorialStepId member, or Enum.Parse throws. A missing property falls back to "None".
    /// </summary>
    public void Init()
    {
        var stepName = Playground.App.Manager.LocalPlayer.Property("tutorial", "None");
        TutorialStepId id = (TutorialStepId)Enum.Parse(typeof(TutorialStepId), stepName);
        m_steps.Clear();
        m_steps.Add(TutorialStepId.FirstGame, new TutorialStepFirstGame());
        m_steps.Add(TutorialStepId.TeamScreen, new TutorialStepTeamScreen());
        m_steps.Add(TutorialStepId.LeagueGame1, new TutorialFirstLeagueGame());
        m_steps.Add(TutorialStepId.StadiumUpgrade, new TutorialStadium());
        m_steps.Add(TutorialStepId.PlayerPackPurchase, new TutorialPlayerPack());
        m_steps.Add(TutorialStepId.LeagueGame2, new TutorialSecondLeagueGame());
        m_steps.Add(TutorialStepId.CoachUpgrade, new TutorialCoachBuilding());
        m_steps.Add(TutorialStepId.Freebag, new TutorialOpenFreeBag());

        // None and End leave m_currentStep as it was, which is null on the first call.
        if (id != TutorialStepId.None && id != TutorialStepId.End)
        {
            m_currentStep = m_steps[id];
        }
    }

    void Update()
    {
        // HasStarted turns true only when the step's scene is entered, so a step still waiting for
        // its scene gets no updates.
        if (m_currentStep != null && m_currentStep.HasStarted)
        {
            m_currentStep.Update();
        }
    }

    public void OnSceneEnter(string scene)
    {
        // During the simulation the dialog draws as an overlay. In other scenes it renders through
        // Camera.main, read again on each entry because the manager outlives each scene's camera.
        if(scene == "Simulation")
        {
            m_dialog.GetComponent<Canvas>().renderMode = RenderMode.ScreenSpaceOverlay;
        }
        else
        {
            m_dialog.GetComponent<Canvas>().renderMode = RenderMode.ScreenSpaceCamera;
            m_dialog.GetComponent<Canvas>().worldCamera = Camera.main;
        }
        if (m_currentStep != null)
        {
            m_currentStep.OnSceneEnter(scene);
        }
    }

    public Team CreatePlayerTeam()
    {
        Dictionary<long, PlayerInstance> teamPlayers = new Dictionary<long, PlayerInstance>();
        int formationPosition = 1;
        foreach(var id in m_initialPlayers)
        {
            var dbPlayer = GameData.Instance.GetDBPlayer(id);
            teamPlayers.Add(id, CreatePlayer(dbPlayer, formationPosition++));
        }
        var result = new Team();
        result.Init(teamPlayers);
        result.Formation.SetValues(GameData.Instance.GetFormationDBData(m_initialFormation), GameData.Instance.GetTeamFormationData(m_initialFormation));
        return result;
    }

    public Team CreateOpponentTeam()
    {
        Dictionary<long, PlayerInstance> teamPlayers = new Dictionary<long, PlayerInstance>();
        // Draws 1 goalkeeper, 4 defenders, 4 midfielders and 2 strikers, giving 11 players at
        // pitch positions 1 to 11. These counts are fixed whatever m_initialFormation holds.
        var dbPlayers = GameData.Instance.DBPlayers.Values.ToList();
        int formationPosition = 1;
        List<PlayerDBData> list = dbPlayers.FindAll(x => x.position == PlayerPosition.GK);
        PlayerDBData player;
        // The integer Random.Range excludes its upper bound, so the index stays inside the list.
        player = list[UnityEngine.Random.Range(0, list.Count)];
        teamPlayers.Add(player.playerID, CreatePlayer(player, formationPosition++));

        list = dbPlayers.FindAll(x => x.position == PlayerPosition.DEF);
        for (int i = 0;i < 4;i++)
        {
            player = list[UnityEngine.Random.Range(0, list.Count)];
            // Removing the drawn player stops him from being drawn twice, which would make
            // Dictionary.Add throw. Each position list must hold at least as many players as are
            // drawn from it.
            list.Remove(player);
            teamPlayers.Add(player.playerID, CreatePlayer(player, formationPosition++));
        }

        list = dbPlayers.FindAll(x => x.position == PlayerPosition.MID);
        for (int i = 0; i < 4; i++)
        {
            player = list[UnityEngine.Random.Range(0, list.Count)];
            list.Remove(player);
            teamPlayers.Add(player.playerID, CreatePlayer(player, formationPosition++));
        }

        list = dbPlayers.FindAll(x => x.position == PlayerPosition.STK);
        for (int i = 0; i < 2 ; i++)
        {
            player = list[UnityEngine.Random.Range(0, list.Count)];
            list.Remove(player);
            teamPlayers.Add(player.playerID, CreatePlayer(player, formationPosition++));
        }

        var result = new Team();
        result.Init(teamPlayers);
        result.Formation.SetValues(GameData.Instance.GetFormationDBData(m_initialFormation), GameData.Instance.GetTeamFormationData(m_initialFormation));
        return result;
    }

    public void CompleteCurrentStep()
    {
        if(m_currentStep == null)
        {
            return;
        }
        m_currentStep.Complete = true;
        // Freebag's NextStep is None, which is never a key, so completing it ends the tutorial.
        if (m_steps.ContainsKey(m_currentStep.NextStep))
        {
            m_currentStep = m_steps[m_currentStep.NextStep];
            // The saved name is what Init parses on the next start. The new step then gets the
            // active scene's name, so it begins now if its scene is already loaded, since no scene
            // change will start it.
            Playground.App.Manager.LocalPlayer.ScriptMessage("updateTutorial", m_currentStep.ID.ToString());
            m_currentStep.OnSceneEnter(UnityEngine.SceneManagement.SceneManager.GetActiveScene().name);
        }
        else
        {
            // At the end the current step is cleared and general UI input is given back.
            Playground.App.Manager.LocalPlayer.ScriptMessage("updateTutorial", TutorialStepId.End);
            m_currentStep = null;
            UIManager.Instance.EnableInput = true;
        }
    }

    public void ShowDialog(string text, System.Action OnClick = null, TutorialDialog.DialogPos pos = TutorialDialog.DialogPos.Top)
    {
        m_dialog.ShowDialog(text, OnClick, pos);
    }

    public void CloseDialog()
    {
        m_dialog.Hide();
    }

    private PlayerInstance CreatePlayer(PlayerDBData dbData, int pitchPosition)
    {
        // The team rating comes from attack_power, and rarity data is looked up by category.
        var teamData = new PlayerTeamData();
        teamData.pitchPosition = pitchPosition;
        teamData.playerID = dbData.playerID;
        teamData.teamRating = dbData.attack_power;
        PlayerRarityData ratiry = GameData.Instance.GetPlayerRarityData(dbData.category);
        return new PlayerInstance(dbData, teamData, ratiry);
    }
}
