public enum PlayerQuadSpace
{
	eAll,
	eFront,
	eBehind,
	eLeft,
	eRight
}

// Pitch slots as PlayerInstance.PitchPosition numbers them; the goalkeeper holds slot 1.
public enum PlayerPostition
{
	GKP = 1,
	WER = 10
}

// A team's side, fixed when Simulation makes the team: ATT for the home team (the away team in the tutorial's first
// game), DEF for the other. The other names are the same value as ATT.
public enum TeamSide
{
	ATT,
	DEF,
	TopTeam = ATT,
	eAttacking = ATT,
	Host = ATT,
	ATK = ATT,
	HOME = ATT
}

public enum ePlayerEvent
{
	eCatchBall,
	eReceiveBall,
	eHeaderBall,
	eStunBall,
	eDribbleFinished,
	ePassFinished,
	eHeaderFinished,
	eStunFinish,
	eShootFinshed,
	eTackleFinished,
	eTrippingFinished
}

public enum ePlayerAction
{
	ePass,
	eStunPass,
	eShoot,
	eShootInstant,
	eBicycleKick,
	eHeaderShoot,
	eDribble
}

public enum PlayerAction
{
	Pass,
	Dribble,
	Shoot
}

// Outside is the in-play value, so Ball raises OnBallOutside when the ball goes from the pitch onto a line.
public enum PitchPosition
{
	Pitch,
	LeftLine,
	RightLine,
	TopLine,
	BottomLine,
	Outside = Pitch
}

public enum SpecialArea
{
	None,
	GoalAttack,
	GoalDefense,
	Corner
}

public enum FormationTransformType
{
	None
}

public enum FormationOverrideType
{
	eNone
}

public enum SpacialQuadDraw
{
	eNone,
	eAttack,
	eDefense,
	eScoreZone,
	eChannelLR,
	eParkTheBusZone
}

