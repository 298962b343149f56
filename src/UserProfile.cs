using System.Collections.Generic;
using MsgPack;

/// <summary>
/// Another manager's profile as the server sends it for the profile screen.
/// </summary>
public class UserProfile
{
	public string Name { get; private set; }
	public int Level { get; private set; }
	public int GamesPlayed { get; private set; }
	public int GamesWon { get; private set; }
	public int GamesDraw { get; private set; }
	public int GamesLose { get; private set; }
	public Team Team { get; private set; }
	public League League { get; private set; }
	public Stadium Stadium { get; private set; }
	public CoachBuilding CoachBuilding { get; private set; }
	public List<Coach> Coaches { get; private set; }

	/// <summary>
	/// "coaches" is keyed by coach id; every catalogue coach is listed, the ones missing at level 0.
	/// </summary>
	public UserProfile(MessagePackObjectDictionary dic)
	{
		Name = dic["name"].AsString();
		Level = dic["level"].AsInt32();
		GamesPlayed = dic["gamesPlayed"].AsInt32();
		GamesWon = dic["gamesWon"].AsInt32();
		GamesDraw = dic["gamesDraw"].AsInt32();
		GamesLose = dic["gamesLose"].AsInt32();

		Team = new Team();
		Team.Init(dic["team"].AsDictionary());
		League = new League();
		League.Init(dic["league"].AsDictionary());
		Stadium = new Stadium();
		Stadium.Init(dic["stadium"].AsInt32());
		CoachBuilding = new CoachBuilding();
		CoachBuilding.Init(dic["coachBuilding"].AsInt32());

		Coaches = new List<Coach>();
		MessagePackObjectDictionary coaches = dic["coaches"].AsDictionary();
		foreach (KeyValuePair<string, CoachDBData> coach in GameData.Instance.DBCoaches)
			Coaches.Add(new Coach(coach.Key, coach.Value, coaches));
	}
}
