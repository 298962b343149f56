using System;
using System.Collections.Generic;
using System.Linq;
using GameHost;
using GameServer;
using Playground.App;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using Xunit;

namespace Game.Tests
{
	// The match requests through MatchController as the scenes call it: the league change at the end of a season
	// and of the play-offs, the refusals, a saved match resumed at sign-in; the cards of both sides played in a match;
	// the squad preview of a new player from the player selector.
	[Collection(ServerFixture.Name)]
	public class MatchTests : IDisposable
	{
		public MatchTests() { TestGame.Reset(); }

		public void Dispose() { TestGame.Stop(); }

		// Sets the signed-in player's league record on the server; the next reply brings it to the client.
		internal static Dictionary<string, object> SetLeague(string league, long won, long draw, long lost)
		{
			Dictionary<string, object> record = Server.NewLeagueRecord(league);
			record["won"] = won;
			record["draw"] = draw;
			record["lost"] = lost;
			ServerFixture.Start().FindPlayer(Manager.LocalPlayer.Key)["league"] = record;
			return record;
		}

		// A match from the challenge to the result without the simulation scene; returns the result and the points
		// the match gave.
		private static MatchResultResponse Play(out int points)
		{
			Assert.Null(TestGame.Request(cb => MatchController.Instance.RequestChallenge(null, cb)));
			Assert.Null(TestGame.Request(cb => MatchController.Instance.StartChallenge(cb)));
			MatchResultResponse result = null;
			bool done = false;
			MatchController.Instance.GetMatchResult(r => { result = r; done = true; });
			Assert.True(ServerFixture.RunUntil(() => done));
			User.Instance.UpdateLeague();
			int scored = result.goals.Count(g => g.team == 0), conceded = result.goals.Count - scored;
			points = scored > conceded ? 3 : scored == conceded ? 1 : 0;
			return result;
		}

		[Fact]
		public void TheLastGameOfASeasonPromotesSendsToThePlayOffsKeepsOrRelegates()
		{
			TestGame.StartAtMainMenu();
			int points;

			// 24 points after 9 of 10 games: promoted, with the reward of the best promotion reached.
			SetLeague("amateur", 8, 0, 1);
			MatchResultResponse r = Play(out points);
			Assert.Equal(LeagueResult.promotion, r.leagueResult);
			Assert.Equal("l2", r.leagueId);
			Assert.Equal(24 + points >= 25 ? 500 : 300, r.leagueRewards.coins);
			Assert.Equal(new List<string> { "fergie_time" }, r.unlockedCards);
			Assert.True(User.Instance.Inventory.Cards["fergie_time"].Unlocked);
			Assert.Equal("l2", User.Instance.League.ID);
			Assert.Equal(0, User.Instance.League.PlayedGames);

			// 14 points after 9: the play-offs, no reward yet.
			SetLeague("amateur", 4, 2, 3);
			r = Play(out points);
			Assert.Equal(LeagueResult.playOffs, r.leagueResult);
			Assert.Null(r.leagueRewards);
			Assert.Equal("amateur", User.Instance.League.ID);
			Assert.Equal(0, User.Instance.League.PlayOffs.GamesPlayed);

			// The fifth play-off game with 9 points already: promoted with the play-offs' reward.
			SetLeague("amateur", 4, 2, 4)["playOffs"] = new Dictionary<string, object> { { "won", 3L }, { "draw", 0L }, { "lost", 1L }, { "goalsScored", 3L }, { "goalsConceded", 1L } };
			r = Play(out points);
			Assert.Equal(LeagueResult.promotion, r.leagueResult);
			Assert.Equal(100, r.leagueRewards.coins);
			Assert.Equal("l2", User.Instance.League.ID);

			// Below the relegation points (8 in l2): a league change down, without a reward.
			SetLeague("l2", 0, 0, 9);
			r = Play(out points);
			Assert.Equal(LeagueResult.promotion, r.leagueResult);
			Assert.Null(r.leagueRewards);
			Assert.Equal("amateur", User.Instance.League.ID);

			// Between relegation and the play-offs: the same league starts again.
			SetLeague("l2", 2, 2, 5);
			r = Play(out points);
			Assert.Equal(LeagueResult.noChange, r.leagueResult);
			Assert.Equal("l2", User.Instance.League.ID);
			Assert.Equal(0, User.Instance.League.PlayedGames);
		}

		[Fact]
		public void TheServerRefusesAMatchOutOfTurn()
		{
			TestGame.StartAtMainMenu();
			MatchResultResponse result = new MatchResultResponse();
			MatchController.Instance.GetMatchResult(r => result = r);
			Assert.True(ServerFixture.RunUntil(() => result == null));

			Assert.Null(TestGame.Request(cb => MatchController.Instance.RequestChallenge(null, cb)));
			MatchController.Instance.AddUserCard(User.Instance.Inventory.Cards["total_football"]);
			Assert.Equal("card not unlocked", TestGame.Request(cb => MatchController.Instance.StartChallenge(cb)));
			MatchController.Instance.ClearUserCards();
			Assert.Null(TestGame.Request(cb => MatchController.Instance.StartChallenge(cb)));
			bool? played = null;
			MatchController.Instance.PlayCard(0, User.Instance.Inventory.Cards["super_star1"], 10, ok => played = ok);
			Assert.True(ServerFixture.RunUntil(() => played != null));
			Assert.False(played);
		}

		// Given: the cards the user played last match (the pre-match slots take them). The league panel's play button and
		// the kick-off, up to the match playing.
		private static void KickOff(params string[] cards)
		{
			Player p = ServerFixture.Start().FindPlayer(Manager.LocalPlayer.Key);
			p["usedCardsHistory0"] = cards.Cast<object>().ToList();
			p["usedCardsHistoryId"] = 0L;
			TestGame.ToPrematch();
			TestGame.Click(PrematchMenu.Instance.KickoffButton);
			Assert.True(ServerFixture.RunUntil(() => Simulation.Instance != null && Simulation.Instance.IsPlaying), "no match");
		}

		// The user drags his card onto the pitch, once play runs: it follows his finger, and the drop plays it.
		private static void Drop(string card)
		{
			Assert.True(EngineLoop.RunUntil(() => !Simulation.Instance.IsPaused, 3000));
			CardElement dragged = GameHUD.Instance.PlayerCards.First(x => x.TacticalCard != null && x.TacticalCard.ID == card);
			TestGame.Drag(dragged, dragged.transform, true);
			PointerEventData finger = new PointerEventData(EventSystem.current);
			UnityEngine.Object.FindObjectOfType<CardDropHandler>().OnDrop(finger);
			dragged.OnEndDrag(finger);
		}

		private static List<Dictionary<string, object>> PlayedCards()
		{
			Dictionary<string, object> challenge = (Dictionary<string, object>)ServerFixture.Start().FindPlayer(Manager.LocalPlayer.Key).Map("session")["challenge"];
			return ((List<object>)challenge["playedCards"]).Cast<Dictionary<string, object>>().ToList();
		}

		[Fact]
		public void TheOpponentPlaysACardTheUserHoldsAndTheUserThenPlaysHis()
		{
			TestGame.StartAtMainMenu();
			// The first league's opponent holds its two cards, the user's among them, and plays both by minute 44.
			KickOff("super_star1");
			CardElement mine = GameHUD.Instance.PlayerCards[0];
			CardElement its = GameHUD.Instance.AICards.First(x => x.TacticalCard != null && x.TacticalCard.ID == "super_star1");
			TeamEntity.CardAIData plan = Simulation.Instance.AwayTeam.AICards.First(x => x.m_TacticalCard.ID == "super_star1");
			Assert.True(EngineLoop.RunUntil(() => plan.m_playedInSession, 30000), "the opponent played no card");
			Assert.True(ServerFixture.RunUntil(() => !its.Interactable || !mine.Interactable), "no card shown played");
			Assert.True(its.gameObject.activeSelf && mine.Interactable);

			Drop("super_star1");
			Assert.True(ServerFixture.RunUntil(() => PlayedCards().Any(x => (long)x["team"] == 0 && (string)x["cardId"] == "super_star1")), "the user's card was not played");
			Assert.Contains(PlayedCards(), x => (long)x["team"] == 1 && (string)x["cardId"] == "super_star1");
			// Played, the user's card is locked for its duration, the pauses and the half-time break aside, and then
			// free again.
			Assert.True(ServerFixture.RunUntil(() => !mine.Interactable), "the played card was not locked");
			Assert.True(TestGame.RunPastHalfTime(() => mine.Interactable, 30000), "the played card stayed locked");
			Assert.Empty(EngineLoop.Exceptions);
		}

		[Fact]
		public void AMatchWhoseSecondHalfTheServerRefusesPlaysOnToTheResults()
		{
			TestGame.StartAtMainMenu();
			KickOff();
			// The server holds a second half for this match already, so it refuses the one that the half-time popup asks.
			((Dictionary<string, object>)ServerFixture.Start().FindPlayer(Manager.LocalPlayer.Key).Map("session")["challenge"])["secondHalf"] = true;
			Assert.True(TestGame.RunPastHalfTime(() => ResultsPanel.Instance != null, 200000), "the match stayed at half time");
		}

		[Fact]
		public void TheLongBallDownTheChannelsAndSuperSubCardsPutTheTeamInTheirStates()
		{
			TestGame.StartAtMainMenu();
			// Given the cards of the fifth and sixth leagues; promoted to the seventh, the user gets its card.
			Player p = ServerFixture.Start().FindPlayer(Manager.LocalPlayer.Key);
			p["long_ball"] = new Dictionary<string, object> { { "level", 1L }, { "unlocked", true } };
			p["down_the_channels"] = new Dictionary<string, object> { { "level", 1L }, { "unlocked", true } };
			SetLeague("l6", 8, 0, 1);
			int points;
			Assert.Equal(new List<string> { "super_sub" }, Play(out points).unlockedCards);
			KickOff("long_ball", "down_the_channels", "super_sub");
			TeamEntity home = Simulation.Instance.HomeTeam;
			Dictionary<string, Type> states = new Dictionary<string, Type>
			{
				{ "long_ball", typeof(StateTeamLongBall) }, { "down_the_channels", typeof(StateTeamDownTheChannels) }, { "super_sub", typeof(StateTeamSuperSub) }
			};
			foreach (KeyValuePair<string, Type> card in states)
			{
				Drop(card.Key);
				Assert.True(ServerFixture.RunUntil(() => home.FSM.CurrentState.GetType() == card.Value), card.Key);
			}
			Assert.Empty(EngineLoop.Exceptions);
		}

		[Fact]
		public void APreviewFromThePlayerSelectorIsUndoneByBackAndTheSquadIsKept()
		{
			TestGame.StartAtMainMenu();
			Team team = User.Instance.Team;
			PlayerInstance starter = team.GetPlayerFromPitchosition(9);
			List<long> squad = team.Players.Keys.OrderBy(x => x).ToList();
			long copy = SquadTests.GivenPendingCopies(starter)[0].ID;

			// The team tab shows the selector; add to team, then a tap on the starter's jersey previews the new player there.
			TestGame.Click(MainMenu.Instance.transform.Find("NavBar/Team"));
			PlayerSelectorPopup selector = MainMenu.Instance.PlayerSelectorPopup;
			Assert.True(selector.gameObject.activeSelf);
			TestGame.Click(selector.CurrentCardPanel.AddToTeamButton);
			TeamPanel panel = MainMenu.Instance.TeamPanel.MainPanel;
			TeamElementPlayer jersey = panel.PlayerElements.First(x => x.PlayerInstance == starter);
			TestGame.Click(jersey);
			Assert.True(ServerFixture.RunUntil(() => panel.AllowInteraction && jersey.PlayerInstance.ID == copy), "no preview");
			Assert.True(team.Players.ContainsKey(copy) && !team.Players.ContainsKey(starter.ID));

			// Back: the starter returns, the squad is the server's again and the selector offers the new player once more.
			TestGame.Click(panel.TeamElementAddPlayer.BackButton);
			Assert.True(ServerFixture.RunUntil(() => panel.AllowInteraction && jersey.PlayerInstance == starter), "not undone");
			Assert.Equal(squad, team.Players.Keys.OrderBy(x => x).ToList());
			Assert.True(selector.gameObject.activeSelf && selector.CurrentPlayer.ID == copy);
			Assert.Empty(EngineLoop.Exceptions);
		}

		// Signs in again through the Login scene with the saved credentials and answers its "continue" popup (the
		// engine starts afresh, with no exceptions).
		private static void Resume(string scene)
		{
			TestGame.Stop();
			SceneBuilder.Attach(SceneBuilder.FindDataDir());
			SceneManager.LoadScene("Login");
			Popup popup = null;
			Assert.True(ServerFixture.RunUntil(() => (popup = UnityEngine.Object.FindObjectOfType<Popup>()) != null && popup.OnOk != null, 30), "no popup");
			TestGame.Click(popup.OkButton);
			Assert.True(ServerFixture.RunUntil(() => SceneManager.GetActiveScene().name == scene), "not in " + scene);
		}

		[Fact]
		public void AnUnfinishedMatchResumesAtSignInInPrematchOrResults()
		{
			TestGame.StartAtMainMenu();
			Assert.Null(TestGame.Request(cb => MatchController.Instance.RequestChallenge(null, cb)));
			string opponent = MatchController.Instance.OpponentName;

			Resume("Prematch");
			Assert.Equal(opponent, MatchController.Instance.OpponentName);
			Assert.Null(TestGame.Request(cb => MatchController.Instance.StartChallenge(cb)));

			// The last game of a season, won (one goal of the user's) at 1,499 xp, a point below the top level: the
			// results screen shows the rewards, the level up to the top and the promotion, and then releases Continue.
			SetLeague("amateur", 8, 0, 1);
			Player p = ServerFixture.Start().FindPlayer(Manager.LocalPlayer.Key);
			p["xp"] = 1499L;
			p["level"] = 4L;
			Dictionary<string, object> challenge = (Dictionary<string, object>)p.Map("session")["challenge"];
			object scorer = ((Dictionary<string, object>)((Dictionary<string, object>)challenge["team"])["playerList"]).Values.Cast<Dictionary<string, object>>().First(x => Convert.ToInt64(x["pitchPosition"]) > 1)["playerID"];
			challenge["goals"] = new List<object> { new Dictionary<string, object> { { "minute", 10L }, { "playerID", scorer }, { "team", 0L } } };
			Resume("Results");
			UnityEngine.UI.Button continueButton = null;
			ResultsPanel.Instance.OnContinueButtonEnable = b => continueButton = b;
			Assert.True(ServerFixture.RunUntil(() => continueButton != null, 30), "no result");
			Assert.Empty(EngineLoop.Exceptions);
			Assert.Equal("l2", User.Instance.League.ID);
			Assert.Equal(5, User.Instance.XPLevel);
			Assert.Null(User.Instance.GetSessionData());

			// Back home, the top bar shows the top level with a full bar.
			TestGame.Click(continueButton);
			Assert.True(ServerFixture.RunUntil(() => MainMenu.Instance != null), "not back in the main menu");
			MainMenuTopBar bar = MainMenu.Instance.GetComponentInChildren<MainMenuTopBar>();
			Assert.Equal("5", TestGame.Field<UnityEngine.UI.Text>(bar, "m_xpLevel").text);
			Assert.Equal(1f, TestGame.Field<UnityEngine.UI.Slider>(bar, "m_xpBarSlider").value);
			Assert.Empty(EngineLoop.Exceptions);
		}
	}
}
