/*
 * Plain data holder for a match result: the rewards from the match and from the league, the league
 * ID and its result, the cards unlocked, and the goals scored.
 */
using System.Collections.Generic;

public class MatchResultResponse
{
    // Rewards
    public Reward matchRewards;
    public Reward leagueRewards;

    // League
    public string leagueId;
    public LeagueResult leagueResult;

    // Deck/Cards
    public List<string> unlockedCards;

    /// <summary>
    /// One entry per goal, each holding scorer, minute and team.
    /// </summary>
    public List<GoalEvent> goals;
}
