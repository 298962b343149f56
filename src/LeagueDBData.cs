/*
 * Shape of one league's tuning record, filled by Json.NET from the leagues section;
 * IsLeagueUnlocked walks its prevLeague links.
 */
using System.Collections.Generic;

public class LeagueDBData {
    public class Promotion {
        public int minPoints;
        public int fpReward;
        public int coinsReward;
        public int xpReward;
    }
    public int numGames;
    public int relegation;
    public int restartLeagueFP;
    public string nextLeague;
    public string prevLeague;
    public Dictionary<string, Promotion> promotions;
    public Promotion playOffs;
}
