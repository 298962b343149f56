// Card logic that plays its card as the team state T, as TCTikiTaka does with StateTeamTikiTaka.
public class TCTeamState<T> : TacticalCardLogic where T : StateTeamCore
{
	protected override void OnStart()
	{
		base.OnStart();
		m_team.FSM.ChangeState<T>();
	}

	protected override void OnFinish()
	{
		base.OnFinish();
		// Only leaves the card's state, so a state set by another card is left alone.
		if (m_team.FSM.CurrentState.GetType() == typeof(T))
			m_team.FSM.ChangeState<StateTeamCore>();
	}
}
