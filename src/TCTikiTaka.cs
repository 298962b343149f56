/*
 * Runs a tactical card for the whole team. On start it spawns a trail effect with three compass
 * needles, sets a secondary formation override and moves the team state machine into a tiki-taka
 * state. Each update, while the pass target is a teammate whose pitch position is a key in the
 * pass table, the effect follows that player. Its needles point at three different teammates
 * picked at random from the positions listed for it, and they are picked again only when the
 * target changes. The effect is parked far away on defence or when there is no valid target. On
 * finish it fades out and the team goes back to its core state.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;

public class TCTikiTaka : TacticalCardLogic
{
	[SerializeField]
	private GameObject m_trailPS;
	private GameObject m_ps;
	private TeamSide m_currentSide;

	private GameObject m_compass1;
	private GameObject m_compass2;
	private GameObject m_compass3;

	private PlayerEntity m_currentPassPlayer;

	private PlayerEntity m_passPlayer1;
	private PlayerEntity m_passPlayer2;
	private PlayerEntity m_passPlayer3;

	protected override List<PlayerEntity> GetAffectedPlayers()
	{
		return Team.Players;
	}

	protected override void OnStart()
	{
		base.OnStart();
		m_ps = Instantiate(m_trailPS);

		m_compass1 = m_ps.transform.Find("root/compass_1").gameObject;
		m_compass2 = m_ps.transform.Find("root/compass_2").gameObject;
		m_compass3 = m_ps.transform.Find("root/compass_3").gameObject;

		m_currentSide = Team.Side;
		if (m_currentSide == TeamSide.DEF)
		{
			// Moving the effect to float.MaxValue on z hides it without disabling it, so its
			// animator can still take the trans_out trigger.
			m_ps.transform.position = new Vector3(0, 0.1f, float.MaxValue);

			m_ps.GetComponentInChildren<Animator> ().SetTrigger("trans_out");
		}
			
        m_team.FormationSecondaryIDOverride = TacticalCard.ID;
        m_team.FSM.ChangeState<StateTeamTikiTaka>();
    }

	protected override void OnUpdate()
	{
		// Comparing with the cached side plays a transition trigger only once, on the frame the
		// team switches between attack and defence.
		if (m_currentSide != Team.Side)
		{
			if (Team.Side == TeamSide.ATK)
			{
				m_ps.GetComponentInChildren<Animator> ().SetTrigger("trans_in");
			} else
			{				
				m_ps.transform.position = new Vector3(0, 0.1f, float.MaxValue);

				m_ps.GetComponentInChildren<Animator> ().SetTrigger("trans_out");
			}
			m_currentSide = Team.Side;
		}

		if (PlayerPassSys.PassTarget != null && Team.Players.Contains(PlayerPassSys.PassTarget) &&
			m_passTable.ContainsKey(PlayerPassSys.PassTarget.PitchPosition))
		{
			m_ps.transform.position = new Vector3(PlayerPassSys.PassTarget.transform.position.x, 0.1f, PlayerPassSys.PassTarget.transform.position.z);

			// Drawing again only when the target changes keeps the needles steady and stops them
			// jumping between random picks every frame.
			if (m_currentPassPlayer == null || m_currentPassPlayer != PlayerPassSys.PassTarget)
			{
				List<PlayerEntity> omitList = new List<PlayerEntity> ();
				m_passPlayer1 = SolveTikiTakaPlayerEntityToPass (omitList, PlayerPassSys.PassTarget.PitchPosition);
				// Each pick goes into the omit list so the three needles point at three different
				// players. For position 2 the candidates are 9, 6 and 3, so all three are used.
				omitList.Add (m_passPlayer1);
				m_passPlayer2 = SolveTikiTakaPlayerEntityToPass (omitList, PlayerPassSys.PassTarget.PitchPosition);
				omitList.Add (m_passPlayer2);
				m_passPlayer3 = SolveTikiTakaPlayerEntityToPass (omitList, PlayerPassSys.PassTarget.PitchPosition);
				omitList.Add (m_passPlayer3);

				m_currentPassPlayer = PlayerPassSys.PassTarget;
			}

			Vector3 directionToP1 = (m_passPlayer1.transform.position - PlayerPassSys.PassTarget.transform.position).normalized;
			Vector3 directionToP2 = (m_passPlayer2.transform.position - PlayerPassSys.PassTarget.transform.position).normalized;
			Vector3 directionToP3 = (m_passPlayer3.transform.position - PlayerPassSys.PassTarget.transform.position).normalized;

			m_compass1.transform.rotation = Quaternion.LookRotation(directionToP1);
			m_compass2.transform.rotation = Quaternion.LookRotation(directionToP2);
			m_compass3.transform.rotation = Quaternion.LookRotation(directionToP3);
		} else
		{
			m_ps.transform.position = new Vector3(0, 0.1f, float.MaxValue);
		}
	}

	/// <summary>
	/// Keys are pitch positions, and values are the positions that may receive the ball from them.
	/// The dictionary is static, so every instance shares it.
	/// </summary>
	public static Dictionary<int, List<int>> m_passTable = new Dictionary<int, List<int>>()
	{
		//Pitch position - Which position can get the ball
		{2, new List<int>(){9, 6, 3}},
		{3, new List<int>(){2, 6, 4, 7}},
		{4, new List<int>(){3, 5, 6, 7}},
		{5, new List<int>(){4, 7, 10}},

		{6, new List<int>(){2, 3, 4, 7, 8, 9}},
		{7, new List<int>(){3, 4, 5, 6, 8, 10}},

		{8, new List<int>(){6, 7, 9, 10, 11}},
		{9, new List<int>(){2, 6, 8, 11}},
		{10, new List<int>(){5, 7, 8, 11}},

		{11, new List<int>(){8, 9, 10}},
	};

	PlayerEntity SolveTikiTakaPlayerEntityToPass(List<PlayerEntity> omitList, int pitchPosition)
	{
		List<PlayerEntity> candidateList = Team.Players
				.Where(p => !p.IsGKP &&										//the p should not be goalie
					!omitList.Contains(p) &&								//the p should not be omit
					m_passTable [pitchPosition].Contains(p.PitchPosition)	//the p should be able to get the ball
				)
				.ToList ();

		if (candidateList.Count == 0)
		{
			Debug.Break ();			
		}

		// The int overload of Random.Range excludes the upper bound, so the index runs from 0 to
		// Count - 1.
		return candidateList.ElementAt (UnityEngine.Random.Range (0, candidateList.Count));
	}

	protected override void OnFinish()
	{
		base.OnFinish();

		m_ps.GetComponentInChildren<Animator> ().SetTrigger ("trans_out");

		m_ps.gameObject.transform.position = new Vector3(0, 0, float.MaxValue);
		// Destroying after one second gives the trans_out animation time to play.
		Destroy (m_ps.gameObject, 1);

        // The team reverts only if it is still in the tiki-taka state, so a state set in the
        // meantime is kept.
        if (m_team.FSM.CurrentState.GetType() == typeof(StateTeamTikiTaka))
        {
            m_team.FSM.ChangeState<StateTeamCore>();
            m_team.FormationSecondaryIDOverride = null;
        }
    }
}
