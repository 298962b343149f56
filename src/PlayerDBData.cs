/*
 * Record for one player, filled by Json.NET from the player_db section and keyed by playerID in
 * GameData. Its comma-separated best_positions string is parsed into position numbers by two
 * properties: one caches the list, the other rebuilds it on each read to form a display string.
 */
using System;
using System.Collections.Generic;


[Serializable]
public class PlayerDBData {
    public long playerID;
    public int wsID;
    public string fullName;
    public string name;
    public string nation;
    public float auction_start;
    public string pack_odds;
    public int sell_back_price_coins;
    public int fp_price;
    public float price;
    public float pack_price;
    public PlayerRarity category;
    public PlayerPosition position;
    public string best_positions;
    public float attack_power;
    public float defense_power;
    public string club;
    public float rating_1;
    public float rating_2;
    public float rating_3;
    public float rating_4;
    public string rating_1_date;
    public string rating_2_date;
    public string rating_3_date;
    public int skin_color;

    private List<int> bestPositionsList = new List<int>();//position the player can play in the field

    /// <summary>
    /// Parses afresh on each read and maps each number through
    /// GameData.Instance.m_playerPositionNames, joining the names with ", " and trimming the last
    /// separator. "1,4" gives "A, B", where A and B are those entries' names; a null best_positions
    /// gives an empty string.
    /// </summary>
    public string FormattedBestPositions {
        get {
            var posList = new List<int>();
            if (best_positions != null) {
                var arrays = best_positions.Split(',');
                foreach (var item in arrays) {
                    posList.Add(int.Parse(item));
                }
            }
            var result = string.Empty;
            for (int i = 0; i < posList.Count; i++) {
                result += GameData.Instance.m_playerPositionNames.Find(x => x.Position == posList[i]).Name + ", ";
            }
            if (result.Length >= 2) {
                result = result.Substring(0, result.Length - 2);
            }
            return result;
        }
    }

    /// <summary>
    /// Parses once into the cached list and returns that same list afterwards, so a later change to
    /// best_positions is not picked up, and every caller shares one list.
    /// </summary>
    public List<int> BestPositionsList {
        get {
            if (bestPositionsList.Count == 0 && best_positions != null) {
                var arrays = best_positions.Split(',');
                foreach (var item in arrays) {
                    bestPositionsList.Add(int.Parse(item));
                }
            }
            return bestPositionsList;
        }
    }
}
