// Game server stand-in: the shop's requests (free bags, shop items priced in coins or fury points, squad slots).
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace GameServer
{
	public partial class Server
	{
		[ScriptRequest("openFreebag")]
		private static object OpenFreebag(Server s, Player p, Dictionary<string, object> args)
		{
			if (p.Count("free_bag") <= 0)
				return Failure("No free bag left");
			List<object> rewards = s.OpenBag(p, "free_bag");
			if (rewards == null)
				return Failure("No bag contents for this league");
			p.Add("free_bag", -1);
			return Success(rewards);
		}

		/// <summary>
		/// Charges the item's price; a bag gives what its drop table draws, any other item its quantity of the
		/// inventory item its category names. In-app items are bought through the store.
		/// </summary>
		[ScriptRequest("buyShopItem")]
		private static object BuyShopItem(Server s, Player p, Dictionary<string, object> args)
		{
			string category = args.GetValueOrDefault("category") as string ?? string.Empty;
			JToken item = s.Tuning.Get("shop")[category]?[args.GetValueOrDefault("itemId") as string ?? string.Empty];
			if (item == null)
				return Failure("This item is not for sale");
			string currency = (string)item["currency"];
			if (currency != "coins" && currency != "fury_points")
				return Failure("This item is bought through the store");
			if (category == "bags" && s.BagContent(p, (string)item["id"]) == null)
				return Failure("No bag contents for this league");
			if (!p.Add(currency, -(long)item["price"]))
				return Failure(currency == "coins" ? "Not enough coins" : "Not enough fury points");
			if (category == "bags")
				return Success(s.OpenBag(p, (string)item["id"]));
			p.Add(category, (long)item["quantity"]);
			return Success(new List<object> { Reward(category, (long)item["quantity"], false) });
		}

		/// <summary>
		/// One more squad slot for fury points, priced by the slots held; player_slots' max is the most one can buy.
		/// </summary>
		[ScriptRequest("buyPlayerSlot")]
		private static object BuyPlayerSlot(Server s, Player p, Dictionary<string, object> args)
		{
			JToken slots = s.Tuning.Get("player_slots");
			long held = s.ReserveSlots(p);
			if (p.Long("fpSlotCount") >= (long)slots["max"] || held >= ((JArray)slots["prices"]).Count)
				return Failure("No more squad slots to buy");
			if (!p.Add("fury_points", -(long)slots["prices"][(int)held]))
				return Failure("Not enough fury points");
			p["extraSlots"] = p.Long("extraSlots") + 1;
			p["fpSlotCount"] = p.Long("fpSlotCount") + 1;
			return Success();
		}

		private JToken BagContent(Player p, string bag)
		{
			return Tuning.Get("drop_rate_chances")[bag + "_" + (string)p.Map("league")["name"]];
		}

		/// <summary>
		/// Draws a bag's contents for the player's league (each range from min to max; the card and contract counts
		/// times misc_mutliplier), adds them to the inventory and answers them one entry per item id. A card drawn
		/// for the first time is unlocked at level 1.
		/// </summary>
		private List<object> OpenBag(Player p, string bag)
		{
			JToken content = BagContent(p, bag);
			if (content == null)
				return null;
			Dictionary<string, long> drawn = new Dictionary<string, long>();
			foreach (string currency in new[] { "coins", "fury_points", "coach_points" })
				drawn[currency] = Draw(content[currency]);
			long multiplier = (long?)content["misc_mutliplier"] ?? 1;
			List<string> leagues = new List<string>();
			for (string l = (string)p.Map("league")["name"]; !string.IsNullOrEmpty(l); l = (string)Tuning.Get("leagues")[l]?["prevLeague"])
				leagues.Add(l);
			List<string> cards = ((JObject)Tuning.Get("tactical_cards")).Properties().Where(c => leagues.Contains((string)c.Value["league_unlock"])).Select(c => c.Name).ToList();
			List<string> contracts = ((JObject)Tuning.Get("contracts")).Properties().Select(c => c.Name).ToList();
			for (long n = Draw(content["tactical_cards"]) * multiplier; n > 0 && cards.Count > 0; n--)
				Count(drawn, cards[m_random.Next(cards.Count)]);
			for (long n = Draw(content["contracts"]) * multiplier; n > 0 && contracts.Count > 0; n--)
				Count(drawn, contracts[m_random.Next(contracts.Count)]);
			List<object> rewards = new List<object>();
			foreach (KeyValuePair<string, long> d in drawn.Where(x => x.Value > 0))
			{
				bool unlocked = cards.Contains(d.Key) && p.Map(d.Key) == null;
				if (unlocked)
					p[d.Key] = new Dictionary<string, object> { { "level", 1L }, { "unlocked", true } };
				p.Add(d.Key, d.Value);
				rewards.Add(Reward(d.Key, d.Value, unlocked));
			}
			return rewards;
		}

		private static void Count(Dictionary<string, long> drawn, string id)
		{
			drawn[id] = drawn.GetValueOrDefault(id) + 1;
		}

		private long Draw(JToken range)
		{
			return range == null ? 0 : m_random.Next((int)range["min"], (int)range["max"] + 1);
		}

		private static Dictionary<string, object> Reward(string id, long count, bool unlocked)
		{
			return new Dictionary<string, object> { { "id", id }, { "count", count }, { "unlocked", unlocked } };
		}
	}
}
