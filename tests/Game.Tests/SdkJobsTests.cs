using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using MsgPack;
using Playground;
using Playground.App;
using Playground.Extension;
using UnityEngine;
using Xunit;
using GuestAccount = Playground.App.Account.Playground;

namespace Game.Tests
{
	// The SDK's jobs that the game screens don't reach, through its public calls against the server stand-in.
	[Collection(ServerFixture.Name)]
	public class SdkJobsTests
	{
		/// <summary>
		/// Records each callback of interest as a "kind:detail" string; the empty handlers record
		/// nothing, so player updates, resets and game or player dispatches can't be asserted on
		/// through it.
		/// </summary>
		class Listener : IPlaygroundDelegate, IGameDelegate, IMailboxDelegate, IPlayerDelegate
		{
			public readonly List<string> Events = new List<string>();
			public void OnPlaygroundReady() { Events.Add("ready"); }
			public void OnPlaygroundDisconnect(Error err) { Events.Add("disconnect:" + err); }
			public void OnPlaygroundError(Error err) { Events.Add("error:" + err); }
			public void OnPlaygroundShutdown(Error err) { Events.Add("shutdown:" + err); }
			/// <summary>
			/// The recorded detail is the profile's "announcement" entry, which lets the game test
			/// tie a profile update to the exact text it announced.
			/// </summary>
			public void OnGameUpdated(Playground.App.Game game) { Events.Add("game:" + ((MessagePackObjectDictionary)game.Profile)["announcement"]); }
			public void OnGameShuttingDown(string msg, long time) { Events.Add("shuttingDown:" + msg); }
			public void OnGameAnnouncement(string msg) { Events.Add("announcement:" + msg); }
			public void OnGameDispatch(string type, object data) { }
			public void OnMailUpdated() { Events.Add("mail"); }
			public void OnPlayerUpdated() { }
			public void OnPlayerReset() { }
			public void OnPlayerDispatch(string type, object data) { }
			/// <summary>
			/// Group events carry the group's name, so a test can match on the unique name it
			/// created and ignore other groups.
			/// </summary>
			public void OnGroupUpdated(string name) { Events.Add("group:" + name); }
			public void OnGroupDispatch(string name, string type, object data) { Events.Add("dispatch:" + name + ":" + type); }
		}

		/// <summary>
		/// Starts a call and runs frames until its callback answers; returns the first answer.
		/// </summary>
		static T Await<T>(Action<Action<T>> call)
		{
			// The done guard keeps only the first answer: if a callback fires twice, the later
			// value is dropped instead of overwriting the result.
			bool done = false;
			T result = default(T);
			call(r => { if (!done) { result = r; done = true; } });
			// If the callback never fires within RunUntil's wait, the test fails here with "no
			// answer" rather than returning a default value.
			Assert.True(ServerFixture.RunUntil(() => done), "no answer");
			return result;
		}

		static long SignInNew()
		{
			// Signing in again replaces the local player, so the returned key is the newest
			// player's and earlier keys must be saved by the caller.
			Assert.Equal(Error.NONE, ServerFixture.SignIn(ServerFixture.NewName(), "pw", true));
			return Manager.LocalPlayer.Key;
		}

		static string Unique(string prefix)
		{
			// The "N" format writes the GUID as 32 hex digits without hyphens, so two names with
			// the same prefix never match.
			return prefix + Guid.NewGuid().ToString("N");
		}

		[Fact]
		public void TheCachedGuestResumesLinksAreDeclinedAndALinkTokenOpensThePlayerElsewhere()
		{
			long key = SignInNew();
			// A sign-in leaves its guest account cached, which is what the later Stop and Start
			// pairs resume.
			Assert.True(Manager.HasCachedAccount());
			Assert.Equal(AccountType.PLAYGROUND, Manager.CachedAccountType());
			// Game Center and Google answer not signed in: no link, the guest stays cached.
			Assert.Equal(Error.NET_GENERIC, Await<Error>(cb => Manager.LinkAccount(AccountType.GAME_CENTER, e => cb(e))));
			Assert.Equal(Error.NET_GENERIC, Await<Error>(cb => Manager.LinkAccount(AccountType.GOOGLE, e => cb(e))));
			var guest = (GuestAccount)Manager.Instance.Account;
			// The genCode callback gets the code and an error; only the code is kept here, and a
			// null code fails the next check.
			string code = Await<string>(cb => guest.genCode((c, e) => cb(c)));
			Assert.NotNull(code);
			// A code asked with a wrong password is refused as a failed sign-in.
			guest.Pass = "wrong";
			Assert.Equal(Error.PLAYER_LOGIN_FAILED, Await<Error>(cb => guest.genCode((c, e) => cb(e))));
			guest.Pass = "pw";
			Manager.Stop();
			Assert.Equal(Error.NONE, Await<Error>(cb => Manager.Start(e => cb(e))));
			// Start without credentials reopens the cached account, so the key is the same
			// player's.
			Assert.Equal(key, Manager.LocalPlayer.Key);

			// Another guest uses the code once: its account now opens the first player.
			SignInNew();
			// The second sign-in replaced Manager.Instance.Account, so this is the new guest, not
			// the first.
			var other = (GuestAccount)Manager.Instance.Account;
			Assert.Equal(Error.NONE, Await<Error>(cb => other.linkToken(code, e => cb(e))));
			// A code links once: the same code used again is refused as a failed sign-in.
			Assert.Equal(Error.PLAYER_LOGIN_FAILED, Await<Error>(cb => other.linkToken(code, e => cb(e))));
			Manager.Stop();
			Assert.Equal(Error.NONE, Await<Error>(cb => Manager.Start(e => cb(e))));
			// After the link, the second guest's cached account opens the first player, so the
			// first key comes back.
			Assert.Equal(key, Manager.LocalPlayer.Key);
			// Stopped with its account set, a start by Game Center or a new guest starts that account again.
			Manager.Stop();
			// The fresh name given here is not the player that opens; the account already set is
			// started instead.
			Assert.Equal(Error.NONE, Await<Error>(cb => Manager.StartGameCenterOrGuest(ServerFixture.NewName(), "pw", e => cb(e))));
			Assert.Equal(key, Manager.LocalPlayer.Key);

			Manager.Stop();
			Manager.ClearCachedAccount();
			Assert.False(Manager.HasCachedAccount());
			// With no cached account left, Start has nothing to sign in with and answers
			// ACCOUNT_EMPTY.
			Assert.Equal(Error.ACCOUNT_EMPTY, Await<Error>(cb => Manager.Start(e => cb(e))));
			// Offline, a chat start with no callback is refused quietly.
			Manager.StartChat();
		}

		[Fact]
		public void GroupsAreCreatedJoinedListenedToMessagedAndLeft()
		{
			string club = Unique("club-");
			long founder = SignInNew();
			var props = new MessagePackObjectDictionary { { "motto", "onwards" } };
			Assert.Equal(Error.NONE, Await<Error>(cb => Group.CreateRequest<MessagePackObjectDictionary, MessagePackObjectDictionary>(club, "club", props, (r, e) => cb(e))));
			Assert.Contains(club, Manager.LocalPlayer.Groups);
			// A second create with the same name fails with GENERIC.
			Assert.Equal(Error.GENERIC, Await<Error>(cb => Group.CreateRequest<MessagePackObjectDictionary>(club, "club", (r, e) => cb(e))));

			long member = SignInNew();
			var l = new Listener();
			// The listener is registered on the member, so later group pushes are heard on the
			// joining player's side.
			Manager.LocalPlayer.Register(l);
			Assert.Equal(Error.GROUP_DOES_NOT_EXISTS, Await<Error>(cb => Group.JoinRequest<object, object>(Unique("none-"), null, (r, e) => cb(e))));
			Assert.Equal(Error.NONE, Await<Error>(cb => Group.JoinRequest<object, object>(club, null, (r, e) => cb(e))));
			Assert.Equal(Error.NONE, Await<Error>(cb => Group.Register(club, e => cb(e))));
			// Group.Instance returns the group only after Register; after Unregister it returns
			// null again.
			Group g = Group.Instance(club);
			// Members come in join order: founder first, then the member.
			Assert.Equal(new[] { founder, member }, g.Members);
			Assert.Equal("onwards", g.Property<string>("motto", null));

			// A message reaches the group's listeners; an invite reaches a player, not a key nobody has.
			Group.ScriptMessage(club, "cheer");
			Assert.True(ServerFixture.RunUntil(() => l.Events.Contains("dispatch:" + club + ":cheer")));
			Assert.Equal(Error.NONE, Await<Error>(cb => Manager.Instance.ProtoGroup.RequestScriptInvite(club, founder, null, e => cb(e))));
			// An invite to key -1, which no player has, is refused with GENERIC.
			Assert.Equal(Error.GENERIC, Await<Error>(cb => Manager.Instance.ProtoGroup.RequestScriptInvite(club, -1, null, e => cb(e))));
			Assert.Equal(Error.GENERIC, Await<Error>(cb => Group.ScriptRequest<object>(club, "club", (r, e) => cb(e))));

			Assert.Equal(Error.NONE, Await<Error>(cb => Group.Unregister(club, e => cb(e))));
			Assert.Null(Group.Instance(club));
			Group.ScriptMessage(club, "hush");
			// Pumps frames for half a second with a condition that never holds, giving a stray
			// dispatch time to arrive; its result is not checked.
			ServerFixture.RunUntil(() => false, 0.5);
			Assert.DoesNotContain("dispatch:" + club + ":hush", l.Events);
			// Sync still works for an unregistered group and raises OnGroupUpdated, which the next
			// check looks for.
			Assert.Equal(Error.NONE, Await<Error>(cb => Group.Sync(club, e => cb(e))));
			Assert.Contains("group:" + club, l.Events);
			Assert.Equal(Error.NONE, Await<Error>(cb => Group.LeaveRequest<object, object>(club, null, (r, e) => cb(e))));
			Assert.DoesNotContain(club, Manager.LocalPlayer.Groups);
			Assert.Null(Group.Instance(club));
		}

		[Fact]
		public void GuildsAreGroupsThatAPlayerCreatesAsksJoinsAndLeaves()
		{
			string open = Unique("guild-"), closed = Unique("guild-");
			SignInNew();
			// Not in a guild yet: that is a good answer too.
			Assert.Equal(Error.OK, Await<Error>(cb => GuildManager.Init(e => cb(e))));
			GuildManager guilds = GuildManager.Instance;
			Assert.False(guilds.IsInGuild());
			Assert.Equal(Error.OK, Await<Error>(cb => guilds.CreateGuild(open, "Rovers", true, (r, e) => cb(e))));
			// The callback can come before the guild state is ready, so readiness and membership
			// are awaited separately.
			Assert.True(ServerFixture.RunUntil(() => GuildManager.isReady && guilds.IsInGuild(open)));
			Assert.NotNull(guilds.guild.tuning);
			MessagePackObjectDictionary info = Await<MessagePackObjectDictionary>(cb => guilds.GuildRequest("info", (r, e) => cb(r)));
			// The info reply wraps the guild's data; its displayName is the name given at
			// creation.
			Assert.Equal("Rovers", info.GetData().AsDictionary()["displayName"].AsString());
			Assert.Equal(Error.GENERIC, Await<Error>(cb => guilds.GuildRequest("noSuchCommand", (r, e) => cb(e))));
			Assert.Equal(Error.OK, Await<Error>(cb => guilds.LeaveGuild((r, e) => cb(e))));
			Assert.False(guilds.IsInGuild());
			// The player left the first guild, so it can found the private one; false makes it not
			// open to joins.
			Assert.Equal(Error.OK, Await<Error>(cb => guilds.CreateGuild(closed, "Private", false, (r, e) => cb(e))));

			// Another player: the private guild refuses, the public one takes it in.
			SignInNew();
			// A refusal arrives as a reply whose success flag is false, so the reply is read
			// rather than the error.
			MessagePackObjectDictionary refused = Await<MessagePackObjectDictionary>(cb => guilds.JoinGuild(closed, (r, e) => cb(r)));
			Assert.False(refused.GetSuccess());
			Assert.Equal(Error.OK, Await<Error>(cb => guilds.JoinGuild(open, (r, e) => cb(e))));
			Assert.True(ServerFixture.RunUntil(() => guilds.IsInGuild(open)));
		}

		[Fact]
		public void TheGameSyncsAnswersScriptsAndPushesAnnouncementsUpdatesAndItsShutdown()
		{
			SignInNew();
			var l = new Listener();
			Manager.LocalGame.Register(l);
			Assert.Equal(Error.NONE, Await<Error>(cb => Manager.LocalGame.Sync(e => cb(e))));
			// Sync fills the game profile; a positive players count shows at least the signed-in
			// player is counted.
			Assert.True(((MessagePackObjectDictionary)Manager.LocalGame.Profile)["players"].AsInt64() > 0);

			string first = Unique("hello "), second = Unique("hello ");
			var args = new MessagePackObjectDictionary { { "text", first } };
			MessagePackObjectDictionary reply = Await<MessagePackObjectDictionary>(cb => Manager.LocalGame.ScriptRequest<MessagePackObjectDictionary, MessagePackObjectDictionary>("announce", args, (t, d, e) => cb(d)));
			Assert.True(reply.GetSuccess());
			// One announce request yields two pushes: the announcement itself and a game update
			// whose profile carries the same text.
			Assert.True(ServerFixture.RunUntil(() => l.Events.Contains("announcement:" + first) && l.Events.Contains("game:" + first)));
			// ScriptMessage gets no reply, so only the pushed announcement shows it reached the
			// server.
			Manager.LocalGame.ScriptMessage("announce", new MessagePackObjectDictionary { { "text", second } });
			Assert.True(ServerFixture.RunUntil(() => l.Events.Contains("announcement:" + second)));
			Assert.Equal(Error.GENERIC, Await<Error>(cb => Manager.LocalGame.ScriptRequest<MessagePackObjectDictionary>("noSuchScript", (t, d, e) => cb(e))));

			// The server stops: the game tells its players, then the socket drops.
			ServerFixture.Restart();
			Assert.True(ServerFixture.RunUntil(() => Manager.Instance.State == Manager.States.OFFLINE));
			// The shutdown notice is heard before the socket drops, so it is already recorded once
			// the state is OFFLINE.
			Assert.Contains("shuttingDown:server stopping", l.Events);
		}

		[Fact]
		public void MailIsSentPushedReadExecutedAndDeleted()
		{
			long me = SignInNew();
			var l = new Listener();
			Manager.LocalMailbox.Register(l);
			var mail = Manager.Instance.ProtoMailbox;
			// Mail sent to one's own key reaches the listener on this same mailbox; "coins:10" is
			// the payload that execution returns.
			Assert.Equal(Error.NONE, Await<Error>(cb => mail.RequestSend(me, "Prize", "Well played", "coins:10", 0, null, e => cb(e))));
			Assert.True(ServerFixture.RunUntil(() => l.Events.Contains("mail")));
			// A fresh player's mailbox holds only this mail, so Single both finds it and checks
			// the count.
			long key = Assert.Single(Manager.LocalMailbox.Info.Mails).MailKey;
			Assert.Equal("Well played", Await<string>(cb => mail.RequestMailBody(key, (m, d, e) => cb(m))));
			// The execute callback's last-but-one argument is the payload bytes, decoded back as
			// UTF-8 on the next line.
			byte[] data = Await<byte[]>(cb => mail.RequestExecute(key, (i, p, pr, g, a, d, e) => cb(d)));
			Assert.Equal("coins:10", Encoding.UTF8.GetString(data));
			// Executing a mail removes it: the reloaded mailbox is empty.
			Assert.Empty(Await<InfoMailbox>(cb => mail.RequestLoad((box, e) => cb(box))).Mails);

			Assert.Equal(Error.NONE, Await<Error>(cb => mail.RequestSend(me, "Note", "Hi", "", 0, null, e => cb(e))));
			key = Await<InfoMailbox>(cb => mail.RequestLoad((box, e) => cb(box))).Mails.Single().MailKey;
			Assert.Equal(Error.NONE, Await<Error>(cb => mail.RequestDelete(key, e => cb(e))));
			// Deleting a mail that is already gone answers NULL_DATA; sending to key -1 answers
			// GENERIC.
			Assert.Equal(Error.NULL_DATA, Await<Error>(cb => mail.RequestDelete(key, e => cb(e))));
			Assert.Equal(Error.GENERIC, Await<Error>(cb => mail.RequestSend(-1, "Lost", "Nobody", "", 0, null, e => cb(e))));
		}

		[Fact]
		public void AreasAreListedListenedToEnteredMovedInAndLeft()
		{
			long me = SignInNew();
			string park = Unique("park-");
			var area = Manager.Instance.ProtoArea;
			// Area.Instance(park) used below depends on this registration.
			Assert.Equal(Error.NONE, Await<Error>(cb => Area.Register(park, null, e => cb(e))));
			Assert.Contains(park, Await<List<string>>(cb => area.RequestList((names, e) => cb(names))));
			Assert.Equal(Error.NONE, Await<Error>(cb => area.RequestEnter(park, 0, new byte[] { 1 }, null, (r, i, p, pr, g, a, e) => cb(e))));
			// Loc holds the location bytes sent with the request; its first byte tells the entry
			// position from the move position.
			Assert.True(ServerFixture.RunUntil(() => Area.Instance(park).Entities(0).Any(x => x.Key == me && x.Loc[0] == 1)));
			Assert.Equal(Error.NONE, Await<Error>(cb => area.RequestMove(park, 0, new byte[] { 2 }, null, (r, i, p, pr, g, a, e) => cb(e))));
			Assert.True(ServerFixture.RunUntil(() => Area.Instance(park).Entities(0).Any(x => x.Key == me && x.Loc[0] == 2)));
			Assert.Equal(Error.GENERIC, Await<Error>(cb => area.RequestScriptRequest(park, "kick", (i, p, pr, d, e) => cb(e))));
			Assert.Equal(Error.NONE, Await<Error>(cb => area.RequestExit(park, 0, null, (r, i, p, pr, g, a, e) => cb(e))));
			Assert.True(ServerFixture.RunUntil(() => Area.Instance(park).Entities(0).Count == 0));
			// Exiting an area already left answers INVALID_STATE.
			Assert.Equal(Error.INVALID_STATE, Await<Error>(cb => area.RequestExit(park, 0, null, (r, i, p, pr, g, a, e) => cb(e))));
		}

		[Fact]
		public void LeaderboardsAnswerInfoListMembersAndRangesAndTheClockSyncs()
		{
			long me = SignInNew();
			const string board = "global_leaderboard";
			var boards = Manager.Instance.ProtoLeaderboard;
			Assert.Equal("player", Await<InfoLeaderboard>(cb => boards.RequestLeaderboardInfo(board, (b, e) => cb(b))).Type);
			Assert.Contains(Await<List<InfoLeaderboard>>(cb => boards.RequestLeaderboardsInfo((b, e) => cb(b))), b => b.Name == board);
			Assert.Equal(Error.NULL_DATA, Await<Error>(cb => boards.RequestLeaderboardInfo("noSuchBoard", (b, e) => cb(e))));
			LeaderboardEntity entry = Await<LeaderboardEntity>(cb => boards.RequestLeaderboardEntityInfo(board, me, true, (x, e) => cb(x)));
			Assert.NotNull(entry.Profile);
			// A rank range of one rank, the player's own, returns exactly this player.
			List<LeaderboardEntity> ranked = Await<List<LeaderboardEntity>>(cb => boards.RequestLeaderboardQueryRank(board, false, false, entry.Rank, entry.Rank, (x, e) => cb(x)));
			Assert.Equal(me, Assert.Single(ranked).IKey);
			// The score range is the player's own score cast to int, so the player must be among
			// the results.
			List<LeaderboardEntity> scored = Await<List<LeaderboardEntity>>(cb => boards.RequestLeaderboardQueryScore(board, false, true, (int)entry.Score, (int)entry.Score, (x, e) => cb(x)));
			Assert.Contains(scored, x => x.IKey == me);

			Assert.False(string.IsNullOrEmpty(Await<string>(cb => Manager.Instance.ProtoSys.RequestSysInfo((v, e) => cb(v)))));
			Assert.Equal(Error.NONE, Await<Error>(cb => Manager.ClockSync(100, 3, e => cb(e))));
			// ServerDelta must stay within ±1000 of zero after the sync.
			Assert.InRange(Manager.ServerDelta, -1000, 1000);
		}

		[Fact]
		public void ARequestNotAnsweredInTimeFailsOnceWithATimeout()
		{
			SignInNew();
			// The interval is saved and put back in finally, so a failing assertion can't leave
			// later tests with a zero timeout.
			float interval = Manager.TimeOutInterval;
			var errors = new List<Error>();
			try {
				// No wait at all: the timer is due in the next frame, before the reply can be there.
				Manager.TimeOutInterval = 0;
				Manager.Instance.ProtoMailbox.RequestLoad((box, e) => errors.Add(e));
				EngineLoop.Frame();
			} finally {
				Manager.TimeOutInterval = interval;
			}
			// Exactly one error reached the callback, and it is the timeout.
			Assert.Equal(new[] { Error.NET_TIMEOUT }, errors);
			// The late reply finds no request waiting for it.
			Assert.Equal(Error.NONE, Await<Error>(cb => Manager.Instance.ProtoMailbox.RequestLoad((box, e) => cb(e))));
			// The late reply to the timed-out request added nothing: the list still holds the one
			// timeout.
			Assert.Single(errors);

			// A sign-in whose login is not answered in time tells its start callback the timeout, once and only that.
			Manager.Stop();
			var heard = new List<Error>();
			try {
				Manager.TimeOutInterval = 0;
				Manager.StartPlayground(ServerFixture.NewName(), "pw", true, e => heard.Add(e));
				Assert.True(ServerFixture.RunUntil(() => Manager.Instance.State == Manager.States.OFFLINE), "no answer");
				// One more frame after going offline gives a second answer a chance to arrive, so
				// the next check proves the callback fired once.
				EngineLoop.Frame();
			} finally {
				Manager.TimeOutInterval = interval;
			}
			Assert.Equal(new[] { Error.NET_TIMEOUT }, heard);
		}
	}
}
