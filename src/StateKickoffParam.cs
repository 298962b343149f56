/// <summary>
/// Carries three kickoff option flags and has no logic of its own.
/// </summary>
public class StateKickoffParam
{
    public bool m_passToStriker;
    public bool m_kickForward;
    public bool m_passToStrikerOrMid;
}
