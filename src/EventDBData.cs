/*
 * Describes an event: entry rules, timing, pricing and prize tiers. Prize tiers and items can be
 * built from HybridDictionary data as well as by the serializer.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;

[Serializable]
public class EventDBData
{
    [Serializable]
    public class EntryFilter
    {
        public FilterType type;
        public int min;
        public int max;
    }

    [Serializable]
    public class PrizeItemDBData
    {
        public PrizeType type;
        public string id;
        public int value;

        /// <summary>
        /// The parameterless constructors let serializers create instances without a dictionary.
        /// </summary>
        public PrizeItemDBData() { }

        public PrizeItemDBData(HybridDictionary dic)
        {
            // Enum.Parse throws for any type name outside PrizeType, which defines only
            // "inventory".
            type = (PrizeType)Enum.Parse(typeof(PrizeType), dic["type"].ToString());
            id = dic["id"].ToString();
            // Convert.ToInt32 returns 0 for a null value.
            value = Convert.ToInt32(dic["value"]);
        }
    }

    [Serializable]
    public class PrizeRangeDBData
    {
        public int minRank;
        public int maxRank;
        public List<PrizeItemDBData> items;

        public PrizeRangeDBData() { }

        /// <summary>
        /// A tier covers ranks minRank to maxRank, and its items are converted one by one from the
        /// nested dictionaries.
        /// </summary>
        public PrizeRangeDBData(HybridDictionary dic)
        {
            minRank = Convert.ToInt32(dic["minRank"]);
            maxRank = Convert.ToInt32(dic["maxRank"]);
            // "items" must be a List<object> whose entries are HybridDictionary values.
            List<object> items = dic["items"] as List<object>;
            this.items = new List<PrizeItemDBData>();
            foreach(object item in items)
            {
                PrizeItemDBData prizeItem = new PrizeItemDBData(item as HybridDictionary);
                this.items.Add(prizeItem);
            }
        }
    }

    public enum FilterType
    {
        league,
        tier,
        nation,
        xp_level,
        player_rating_minimum,
    }

    public enum PrizeType
    {
        inventory,
    }

    public string title;
    public string youtubeUrl;
    public int matches;
    public int maxPlayers;
    public long joinTime;
    public long delay;
    public long joinDelay;
    public int repeatCount;
    public Currency currency;
    public long duration;
    public int entryPrice;
    public string eventTier;
    public string icon;
    public string validationRequest;
    public List<PrizeRangeDBData> prizes;
    public List<EntryFilter> entryFilters;
}
