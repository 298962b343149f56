using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Assets.SimpleAndroidNotifications;
using Playground.App;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
	// The squad jobs of the team screens: the game's Team/User (and the screens' handlers) against the server stand-in.
	[Collection(ServerFixture.Name)]
	public class SquadTests : IDisposable
	{
		public SquadTests()
		{
			TestGame.Reset();
			TestGame.StartAtMainMenu();
		}

		public void Dispose()
		{
			GameServer.Server.ClockOffset = 0;
			TestGame.Stop();
		}

		private static Team Team { get { return User.Instance.Team; } }

		// The signed-in player's state on the server, for the givens no request makes.
		private static GameServer.Player OnServer()
		{
			object server = typeof(ServerFixture).GetField("s_server", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
			object players = typeof(GameServer.Server).GetField("m_players", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(server);
			return ((Dictionary<long, GameServer.Player>)players)[Manager.LocalPlayer.Key];
		}

		private static Dictionary<string, object> ServerTeam()
		{
			return (Dictionary<string, object>)OnServer().Map("team")["playerList"];
		}

		private static long s_copyId = 900000;

		// Given: copies of these squad players (level 1) wait in the pending pack; returns them as the client sees them.
		internal static List<PlayerInstance> GivenPendingCopies(params PlayerInstance[] of)
		{
			List<object> pack = new List<object>();
			foreach (PlayerInstance pi in of)
			{
				Dictionary<string, object> copy = new Dictionary<string, object>((Dictionary<string, object>)ServerTeam()[pi.ID.ToString()]);
				copy["playerID"] = ++s_copyId;
				copy["pitchPosition"] = -1L;
				copy["level"] = 1L;
				copy["upgrade_bt"] = 0L;
				copy["links"] = new List<object>();
				pack.Add(copy);
			}
			OnServer()["currentPack"] = pack;
			Manager.LocalPlayer.ScriptMessage("updatePlayersCondition");
			Assert.True(ServerFixture.RunUntil(() => User.Instance.HasPendindPlayers && User.Instance.GetPendingPlayers().Count == of.Length));
			return User.Instance.GetPendingPlayers();
		}

		private static PlayerInstance ToReserve(PlayerInstance pending)
		{
			Assert.Null(TestGame.Request(cb => Team.AddPlayerToReserve(pending, null, cb)));
			return Team.GetPlayer(pending.ID);
		}

		private static PlayerInstance Starter(int pitch)
		{
			return Team.GetPlayerFromPitchosition(pitch);
		}

		private static bool Ok(Action<Action<bool>> request)
		{
			bool? ok = null;
			request(b => ok = b);
			Assert.True(ServerFixture.RunUntil(() => ok.HasValue), "no answer");
			return ok.Value;
		}

		private static string Label(Component c, string field)
		{
			return TestGame.Field<UnityEngine.UI.Text>(c, field).text;
		}

		private static PlayerCardPanel Card { get { return MainMenu.Instance.PlayerCardPopup.CardPanel; } }

		// A tap on the button at this path under the object.
		private static void Press(Component under, string path)
		{
			TestGame.Click(under.transform.Find(path));
		}

		// The jersey of a player on the team screen's pitch or bench, or in a reserve slot.
		private static TeamElementPlayer Jersey(PlayerInstance pi)
		{
			return MainMenu.Instance.TeamPanel.MainPanel.PlayerElements.Concat(UnityEngine.Object.FindObjectsOfType<TeamReserveSlot>().Select(x => x.PlayerElement)).First(x => x != null && x.isActiveAndEnabled && x.PlayerInstance == pi);
		}

		private static void OpenMarket()
		{
			TestGame.Click(MainMenu.Instance.transform.Find("NavBar/Home"));
			TestGame.Click(MainMenu.Instance.HomePanel.PlayerMarketButton.transform);
		}

		private static TeamElementPlayer Offer()
		{
			List<PlayerInstance> offers = User.Instance.GetDirectTransferPlayers();
			return UnityEngine.Object.FindObjectsOfType<TeamElementPlayer>().Where(x => x.PlayerInstance != null && offers.Any(t => t.ID == x.PlayerInstance.ID)).OrderBy(x => x.PlayerInstance.FP).First();
		}

		[Fact]
		public void BuyAPackAndATransferAndPlaceTheirPlayersFromTheScreens()
		{
			// Given: the premium pack's 100 fury points.
			OnServer().Add("fury_points", 50);
			Manager.LocalPlayer.ScriptMessage("updatePlayersCondition");
			Assert.True(ServerFixture.RunUntil(() => User.Instance.FP == 100));
			OpenMarket();
			PlayerPackPanel packs = MainMenu.Instance.HomePanel.PlayerMarket.PlayerPackPanel;
			TestGame.Click(packs.PlayerPackElements.First(e => e.PlayerPackData.ID == "premium"));

			// The reveal plays, then the team screen's selector shows the pack's players, drawn from its rarity odds.
			Assert.True(ServerFixture.RunUntil(() => UnityEngine.Object.FindObjectOfType<epic_particles>() != null));
			epic_particles reveal = UnityEngine.Object.FindObjectOfType<epic_particles>();
			Assert.Same(Camera.main, reveal.GetComponent<Canvas>().worldCamera);
			// Its animation's events switch the sparkles on.
			Assert.False(reveal.sparkles_break.activeSelf || reveal.sparkles_land.activeSelf);
			Assert.True(ServerFixture.RunUntil(() => reveal.sparkles_break.activeSelf && reveal.sparkles_land.activeSelf, 30));
			Assert.True(ServerFixture.RunUntil(() => MainMenu.Instance.PlayerSelectorPopup.gameObject.activeSelf, 30));
			Assert.Null(UnityEngine.Object.FindObjectOfType<CanvasPlayerPackReveal>());
			Assert.True(MainMenu.Instance.TeamPanel.gameObject.activeSelf);
			Assert.Equal(0, (int)OnServer().Count("fury_points"));
			List<PlayerInstance> pending = User.Instance.GetPendingPlayers();
			Assert.Equal(3, pending.Count);
			Assert.Contains(pending, p => p.Category != PlayerRarity.gold);
			PlayerSelectorPopup selector = MainMenu.Instance.PlayerSelectorPopup;
			TeamPanel teamPanel = MainMenu.Instance.TeamPanel.MainPanel;

			// The first goes on the pitch in place of a player (its own copy if the squad has one) shown as a preview.
			PlayerInstance first = selector.CurrentPlayer;
			TestGame.Click(selector.CurrentCardPanel.AddToTeamButton);
			TeamElementPlayer target = teamPanel.PlayerElements.FirstOrDefault(x => x.PlayerInstance.DatabaseID == first.DatabaseID) ?? teamPanel.PlayerElements.First(x => x.PlayerInstance.PitchPosition == 9);
			PlayerInstance replaced = target.PlayerInstance;
			int place = replaced.PitchPosition;
			TestGame.Click(target);
			Assert.True(ServerFixture.RunUntil(() => teamPanel.AllowInteraction && target.PlayerInstance == first, 30));
			TestGame.Click(teamPanel.TeamElementAddPlayer.ConfirmButton);
			Assert.True(ServerFixture.RunUntil(() => selector.CurrentPlayer != first));
			Assert.Equal(place, Team.GetPlayer(first.ID).PitchPosition);
			Assert.True(Team.GetPlayer(replaced.ID).IsReserve);

			// The second to the reserves, the third sold.
			PlayerInstance second = selector.CurrentPlayer;
			TestGame.Click(selector.CurrentCardPanel.AddToTeamButton);
			TestGame.Click(MainMenu.Instance.TeamPanel.ReservePanel.GetFreeSlot());
			Assert.True(ServerFixture.RunUntil(() => selector.CurrentPlayer != second));
			Assert.True(Team.GetPlayer(second.ID).IsReserve);
			PlayerInstance third = selector.CurrentPlayer;
			Press(selector.CurrentCardPanel, "BuyBar/Sell");
			TestGame.PressPopup();
			Assert.True(ServerFixture.RunUntil(() => !selector.gameObject.activeSelf));
			Assert.True(ServerFixture.RunUntil(() => (int)OnServer().Count("coins") == 1000 + third.CoinsSellValue));
			Assert.True(MainMenu.Instance.EnableNavBar);

			// Refused on the screen: too few fury points for another pack.
			OpenMarket();
			TestGame.Click(packs.PlayerPackElements.First(e => e.PlayerPackData.ID == "premium"));
			Assert.True(ServerFixture.RunUntil(() => TestGame.Shown() == "You don't have enough currency to buy this pack"));
			TestGame.PressPopup();

			// A direct transfer for fury points; then, with none left, a refusal shows the server's message.
			int offers = User.Instance.GetDirectTransferPlayers().Count;
			TeamElementPlayer offer = Offer();
			OnServer().Add("fury_points", offer.PlayerInstance.FP - OnServer().Count("fury_points"));
			TestGame.Click(offer);
			Press(Card, "TransferBar/Transfer");
			Assert.True(ServerFixture.RunUntil(() => selector.gameObject.activeSelf && selector.CurrentPlayer.ID == offer.PlayerInstance.ID));
			Assert.Equal(0, (int)OnServer().Count("fury_points"));
			Assert.Equal(offers - 1, User.Instance.GetDirectTransferPlayers().Count);
			// Sold from the selector, the new player frees the bars again.
			Press(selector.CurrentCardPanel, "BuyBar/Sell");
			TestGame.PressPopup();
			Assert.True(ServerFixture.RunUntil(() => !selector.gameObject.activeSelf));
			OpenMarket();
			TestGame.Click(Offer());
			Press(Card, "TransferBar/Transfer");
			Assert.True(ServerFixture.RunUntil(() => TestGame.Shown() == "Not enough fury points"));
			TestGame.PressPopup();
			Press(MainMenu.Instance.HomePanel.PlayerMarket, "Back");
			Assert.True(MainMenu.Instance.HomePanel.gameObject.activeSelf && !MainMenu.Instance.HomePanel.PlayerMarket.gameObject.activeSelf);
			Assert.Empty(EngineLoop.Exceptions);
		}

		[Fact]
		public void TheTeamScreenSubstitutesSellsAndSwitchesFormation()
		{
			PlayerInstance s4 = Starter(4);
			List<PlayerInstance> copies = GivenPendingCopies(s4, s4);
			PlayerInstance reserve = ToReserve(copies[0]), copy = ToReserve(copies[1]);
			TestGame.Click(MainMenu.Instance.transform.Find("NavBar/Team"));
			TeamPanel teamPanel = MainMenu.Instance.TeamPanel.MainPanel;

			// The reserve's card, Sub, then the starter's jersey: they change places.
			TestGame.Click(Jersey(reserve));
			Assert.True(MainMenu.Instance.PlayerCardPopup.gameObject.activeSelf);
			TestGame.Click(Card.SubButton);
			TestGame.Click(Jersey(s4));
			Assert.True(ServerFixture.RunUntil(() => teamPanel.AllowInteraction && reserve.PitchPosition == 4));
			Assert.True(s4.IsReserve);

			// The card of a reserve sells it.
			int coins = User.Instance.Coins;
			TestGame.Click(Jersey(s4));
			Press(Card, "SubBar/Sell");
			TestGame.PressPopup();
			Assert.True(ServerFixture.RunUntil(() => !Team.Players.ContainsKey(s4.ID)));
			Assert.True(ServerFixture.RunUntil(() => (int)OnServer().Count("coins") == coins + s4.CoinsSellValue));

			// The upgrade tab's button: the reserve copy takes the place of the one used up, then is hurried.
			TestGame.Click(Jersey(copy));
			TestGame.Click(Card.transform.Find("Tabs/Upgrade"));
			Press(Card, "Upgrade/Button");
			Assert.True(ServerFixture.RunUntil(() => copy.IsUpgrading && copy.PitchPosition == 4));
			Assert.Contains(teamPanel.PlayerElements, x => x.PlayerInstance == copy);
			Press(Card, "Upgrade/Button");
			Assert.True(ServerFixture.RunUntil(() => copy.Level == 2));

			// The formation popup: a choice cancelled, then one confirmed.
			FormationPopup formations = MainMenu.Instance.transform.Find("FormationPopup").GetComponent<FormationPopup>();
			Press(teamPanel, "Formation");
			TestGame.Click(formations.GetComponentsInChildren<FormationElement>().First(x => x.Data.ID == "532"));
			TestGame.Click(formations.CancelButton);
			Assert.True(ServerFixture.RunUntil(() => !formations.gameObject.activeSelf));
			Press(teamPanel, "Formation");
			TestGame.Click(formations.GetComponentsInChildren<FormationElement>().First(x => x.Data.ID == "451"));
			TestGame.Click(formations.OkButton);
			Assert.True(ServerFixture.RunUntil(() => Team.Formation.ID == "451"));
			Assert.Empty(EngineLoop.Exceptions);
		}

		[Fact]
		public void SubstituteSendToReservesSwitchFormationAndCancel()
		{
			PlayerInstance s5 = Starter(5), s6 = Starter(6), s7 = Starter(7), bench = Team.GetPlayerFromPitchosition(0);
			List<PlayerInstance> pending = GivenPendingCopies(s5, s6, s7, s7, s7, s7);
			PlayerInstance reserve = ToReserve(pending[0]);
			Assert.True(reserve.IsReserve);

			// A reserve comes on for a starter, who goes to the reserves.
			Assert.Null(TestGame.Request(cb => Team.SubstitutePlayer(reserve, 5, s5, false, cb)));
			Assert.Equal(5, reserve.PitchPosition);
			Assert.True(s5.IsReserve);
			Assert.Equal(-1L, ((Dictionary<string, object>)ServerTeam()[s5.ID.ToString()])["pitchPosition"]);

			// Refused: a copy of a starter cannot join the match squad.
			PlayerInstance twin = ToReserve(pending[1]);
			Assert.Equal(s6.Name + " is already in your match squad!", TestGame.Request(cb => Team.SubstitutePlayer(twin, 0, bench, false, cb)));
			Assert.True(twin.IsReserve);

			// Refused: no reserve place left (the stadium's 5).
			ToReserve(pending[2]);
			ToReserve(pending[3]);
			PlayerInstance last = ToReserve(pending[4]);
			Assert.Equal(5, Team.Players.Values.Count(x => x.IsReserve));
			Assert.Equal("Your squad is full", TestGame.Request(cb => Team.AddPlayerToReserve(pending[5], null, cb)));
			// A replacement takes a full reserve's place.
			Assert.Null(TestGame.Request(cb => Team.AddPlayerToReserve(pending[5], last, cb)));
			Assert.False(Team.Players.ContainsKey(last.ID));
			Assert.False(User.Instance.HasPendindPlayers);

			Assert.True(Ok(cb => Team.ChangeFormation("433", cb)));
			Assert.Equal("433", Team.Formation.ID);
			Assert.Equal("433", OnServer().Map("team")["formation"]);
			Assert.False(Ok(cb => Team.ChangeFormation("999", cb)));

			// A previewed change is cancelled locally; the server's team never had it.
			PlayerInstance s8 = Starter(8);
			PlayerInstance newcomer = GivenPendingCopies(s8)[0];
			Assert.Null(TestGame.Request(cb => Team.SimuatePlayerChange(newcomer, s8, 8, cb)));
			Assert.True(Team.Players.ContainsKey(newcomer.ID));
			Team.CancelPlayerChange(newcomer);
			Assert.False(Team.Players.ContainsKey(newcomer.ID));
			Assert.Equal(8, Team.GetPlayer(s8.ID).PitchPosition);
			Assert.False(ServerTeam().ContainsKey(newcomer.ID.ToString()));
		}

		[Fact]
		public void SellRenewContractAndRestoreCondition()
		{
			PlayerInstance s2 = Starter(2);
			PlayerInstance reserve = ToReserve(GivenPendingCopies(s2)[0]);
			int coins = User.Instance.Coins;
			Assert.Null(TestGame.Request(cb => User.Instance.SellPlayer(reserve, cb)));
			Assert.Equal(coins + reserve.CoinsSellValue, (int)OnServer().Count("coins"));
			Assert.False(ServerTeam().ContainsKey(reserve.ID.ToString()));
			// Refused: a starter is not sold.
			TestGame.Request(cb => User.Instance.SellPlayer(s2, cb));
			Assert.True(ServerTeam().ContainsKey(s2.ID.ToString()));
			Assert.Equal(coins + reserve.CoinsSellValue, (int)OnServer().Count("coins"));

			// A contract dragged from the card's contracts tab onto the player adds its games; the tab shows them.
			TestGame.Click(MainMenu.Instance.transform.Find("NavBar/Team"));
			TestGame.Click(Jersey(s2));
			TestGame.Click(Card.transform.Find("Tabs/Contracts"));
			PlayerContractDropArea drop = Card.transform.Find("Contracts").GetComponent<PlayerContractDropArea>();
			int games = s2.GamesLeft;
			ContractElement contract = drop.GetComponentsInChildren<ContractElement>().First(x => x.Contract.ID == "contract_5");
			TestGame.Drag(contract, TestGame.Field<Transform>(contract, "m_draggable"));
			drop.OnDrop(null);
			Assert.True(ServerFixture.RunUntil(() => Team.GetPlayer(s2.ID).GamesLeft == games + 5));
			Assert.Equal((games + 5).ToString(), Label(drop.GetComponent<PlayerContractPanel>(), "m_gamesLeft"));
			Assert.Equal(1, (int)OnServer().Count("contract_5"));
			// Refused: no such contract in the inventory.
			Assert.False(Ok(cb => User.Instance.ApplyContractToPlayer("contract_10", s2.ID, cb)));

			// Condition bought back on the card's condition tab with fury points (50): 0.8 would cost 60, 0.6 costs 40.
			((Dictionary<string, object>)ServerTeam()[s2.ID.ToString()])["condition"] = 0.2;
			Manager.LocalPlayer.ScriptMessage("updatePlayersCondition");
			Assert.True(ServerFixture.RunUntil(() => s2.Condition < 0.3f));
			Press(MainMenu.Instance.PlayerCardPopup, "Background");
			TestGame.Click(Jersey(s2));
			for (int i = 0; i < 6; i++)
				Press(Card, "Condition/Increase");
			Press(Card, "Condition/Ok");
			Assert.True(ServerFixture.RunUntil(() => Label(Card.transform.Find("Condition").GetComponent<PlayerConditionPanel>(), "m_buttonText") == "0"));
			Assert.True(s2.Condition < 0.3f);
			for (int i = 0; i < 4; i++)
				Press(Card, "Condition/Increase");
			Press(Card, "Condition/Ok");
			Assert.True(ServerFixture.RunUntil(() => s2.Condition > 0.5f));
			Assert.Equal(0.6f, s2.Condition, 3);
			Assert.Equal(10, (int)OnServer().Count("fury_points"));
			// The card opened again shows it.
			Press(MainMenu.Instance.PlayerCardPopup, "Background");
			TestGame.Click(Jersey(s2));
			Assert.Equal("60%", Label(Card.transform.Find("Condition").GetComponent<PlayerConditionPanel>(), "m_conditionPercentage"));

			// The team screen's hourly refresh: ten minutes since the last one restore 0.1 and the screen hears of it.
			GameServer.Server.ClockOffset = 3600000 - DateTimeOffset.UtcNow.ToUnixTimeMilliseconds() % 3600000 - 2000;
			Manager.ClockSync();
			Dictionary<string, object> team = OnServer().Map("team");
			team["condition_lu"] = GameServer.Server.Now() - 10 * 60000;
			bool updated = false;
			Team.OnConditionUpdated += () => updated = true;
			Assert.True(ServerFixture.RunUntil(() => updated));
			Assert.Equal(0.7f, s2.Condition, 2);
		}

		[Fact]
		public void UpgradeWithACopyHurryAndFinishWithTheReminder()
		{
			PlayerInstance s3 = Starter(3);
			List<PlayerInstance> pending = GivenPendingCopies(s3, s3);
			PlayerInstance a = ToReserve(pending[0]), b = ToReserve(pending[1]);

			// A reserve copy is used first; the upgrade costs 500 coins and sets a local reminder.
			PlayerInstance used = null;
			Team.UpgradePlayer(a, (e, removed) => { Assert.Null(e); used = removed; });
			Assert.True(ServerFixture.RunUntil(() => used != null));
			Assert.Equal(b.ID, used.ID);
			Assert.True(a.IsUpgrading);
			Assert.Equal(500, (int)OnServer().Count("coins"));
			Assert.Contains(NotificationManager.Scheduled, n => n.id == a.NotificationId && n.message.Contains(a.FullName));

			// Hurried: the level goes up at once and the reminder is cancelled.
			PlayerInstance upgraded = null;
			Team.OnPlayerUpgraded += pi => upgraded = pi;
			int reminder = a.NotificationId;
			Assert.Null(TestGame.Request(cb => Team.HurryUpgrade(a, cb)));
			Assert.Equal(a, upgraded);
			Assert.Equal(2, a.Level);
			Assert.False(a.IsUpgrading);
			Assert.DoesNotContain(NotificationManager.Scheduled, n => n.id == reminder);

			// Refused: no other copy at level 1 is left.
			Assert.Equal("An upgrade needs another copy of the player at the same level", TestGame.Request(cb => Team.UpgradePlayer(s3, (e, r) => cb(e))));

			// A starter copy is used up: the upgraded reserve takes its place; it finishes when its time is up.
			PlayerInstance c = ToReserve(GivenPendingCopies(s3)[0]);
			Team.UpgradePlayer(c, (e, removed) => used = removed);
			Assert.True(ServerFixture.RunUntil(() => used.ID == s3.ID));
			Assert.Equal(3, c.PitchPosition);
			Assert.Equal(0, (int)OnServer().Count("coins"));
			Assert.Equal("The upgrade is not finished", TestGame.Request(cb => Team.FinishUpgrade(c, cb)));
			((Dictionary<string, object>)ServerTeam()[c.ID.ToString()])["upgrade_bt"] = GameServer.Server.Now() - 1;
			Assert.Null(TestGame.Request(cb => Team.FinishUpgrade(c, cb)));
			Assert.Equal(2, c.Level);

			// Refused: too few coins.
			PlayerInstance d = ToReserve(GivenPendingCopies(a)[0]);
			ToReserve(GivenPendingCopies(a)[0]);
			Assert.Equal("Not enough coins", TestGame.Request(cb => Team.UpgradePlayer(d, (e, r) => cb(e))));
		}
	}
}
