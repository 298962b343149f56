/*
 * Tests of the game's social screens, each driving the real UI against the shared test server and
 * resetting the game before and stopping it after. The chat test adds a second room member,
 * RawChatMember, which speaks the chat socket directly: a background thread queues every received
 * frame, and RoomMessages filters and decodes them on demand. Messages are checked in both
 * directions, from room history, from live pushes, and after the main menu scene reloads. The
 * other tests cover leaderboard order and the profile scene, settings persistence, help metadata
 * and the promotion achievement.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Net.WebSockets;
using System.Threading;
using Helpshift;
using MsgPack;
using Playground;
using Playground.App;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

namespace Game.Tests
{
	// The social jobs from the home screen: the global chat room, the leaderboard and other players' profiles,
	// settings, help and achievements.
	[Collection(ServerFixture.Name)]
	public class SocialTests : IDisposable
	{
		/// <summary>
		/// The raw member joins and posts to this room, and the game's chat window is expected to
		/// show its messages, so both sides must use the same room.
		/// </summary>
		const string Room = "Global Chat Room";

		public SocialTests()
		{
			TestGame.Reset();
		}

		public void Dispose()
		{
			TestGame.Stop();
		}

		/// <summary>
		/// Looks up a child by path and reads its Text component; a missing child or component
		/// throws instead of returning a value.
		/// </summary>
		static string TextOf(Transform t, string child)
		{
			return t.Find(child).GetComponent<Text>().text;
		}

		// A second member of the room, speaking the chat socket's frames itself (the SDK is one player per process).
		sealed class RawChatMember : IDisposable
		{
			readonly ClientWebSocket m_ws = new ClientWebSocket();
			/// <summary>
			/// Written by the receive thread and read by the test thread, so it must be concurrent;
			/// nothing removes frames, so each RoomMessages call rescans every frame from the
			/// start.
			/// </summary>
			public readonly ConcurrentQueue<byte[]> Frames = new ConcurrentQueue<byte[]>();

			public RawChatMember(long gKey, long pKey, string name)
			{
				// The connect is awaited before the receive thread starts, so ReceiveAsync always
				// runs on an open socket.
				m_ws.ConnectAsync(new Uri("ws://127.0.0.1:6554/ws"), CancellationToken.None).Wait();
				new Thread(() =>
				{
					// The buffer is reused, so each receive result is stored as its own frame of
					// at most 4096 bytes.
					byte[] buf = new byte[4096];
					try
					{
						while (true)
						{
							// Dispose aborts the socket, which fails this blocking receive with an
							// AggregateException; the catch below lets the thread end quietly.
							WebSocketReceiveResult r = m_ws.ReceiveAsync(buf, CancellationToken.None).Result;
							if (r.MessageType == WebSocketMessageType.Close)
								return;
							// Copies only the received bytes, because the next receive overwrites
							// the buffer.
							Frames.Enqueue(buf.Take(r.Count).ToArray());
						}
					}
					catch (AggregateException) { }
				}) { IsBackground = true }.Start();
				// Each Send waits for completion, so the login always reaches the server before
				// the room join.
				Send(ChatSerialize.Login(1, gKey, pKey, name));
				Send(ChatSerialize.RoomJoin(2, Room));
			}

			public void Send(byte[] frame)
			{
				m_ws.SendAsync(frame, WebSocketMessageType.Binary, true, CancellationToken.None).Wait();
			}

			// The room messages pushed to this member.
			public IEnumerable<ChatMsg> RoomMessages()
			{
				// The last two bytes of the header hold the message type; decoding starts after a
				// two-byte length at HeaderSize and the bytes it counts. With a header of H bytes
				// and a length of 16, it starts at H + 2 + 16.
				foreach (byte[] f in Frames.Where(f => BitConverter.ToUInt16(f, ChatSerialize.HeaderSize - 2) == (ushort)ChatMsgType.RM))
				{
					int offset = ChatSerialize.HeaderSize + 2 + BitConverter.ToUInt16(f, ChatSerialize.HeaderSize);
					yield return ChatDeserialize.NamedMessage(f, false, ref offset);
				}
			}

			public void Dispose()
			{
				// Abort drops the connection without a close handshake, which also ends the
				// receive thread.
				m_ws.Abort();
			}
		}

		[Fact]
		public void AChatMessageGoesFromOnePlayerToAnotherThroughTheChatWindow()
		{
			Assert.Equal(Error.NONE, ServerFixture.SignIn(ServerFixture.NewName(), "pw", true));
			// The raw member speaks for this account; its key is kept because the game may sign in
			// another player later.
			long other = Manager.LocalPlayer.Key;
			using (RawChatMember member = new RawChatMember(Manager.LocalGame.Info.GKey, other, "Rovers"))
			{
				string earlier = "earlier " + other;
				// This is sent before the game starts, so it can only reach the game through the
				// room history it loads on joining.
				member.Send(ChatSerialize.RoomMessage(Room, earlier, null, 0));
				// The member's own echo shows the server has stored the message before the game
				// joins.
				Assert.True(ServerFixture.RunUntil(() => member.RoomMessages().Any(m => m.Text == earlier)));

				// Signed in, the game starts the chat and joins the room with its last messages.
				TestGame.StartAtMainMenu();
				Assert.True(ServerFixture.RunUntil(() => ChatManager.Instance.SyncMessages != null));
				Assert.Contains(ChatManager.Instance.SyncMessages, m => m.Text == earlier && m.Player.Key == other);

				TestGame.Click(MainMenu.Instance.HomePanel.transform.Find("ChatButton"));
				ChatWindow window = UnityEngine.Object.FindObjectOfType<ChatWindow>();
				Transform rows = window.transform.Find("Scroll/Messages");
				Assert.True(ServerFixture.RunUntil(() => rows.childCount > 0));
				Assert.Contains(rows.Cast<Transform>(), r => TextOf(r, "Text") == earlier && TextOf(r, "User") == "Rovers");

				string text = "hello " + Manager.LocalPlayer.Key;
				window.transform.Find("Input").GetComponent<InputField>().text = text;
				TestGame.Click(window.transform.Find("Send"));
				Assert.True(ServerFixture.RunUntil(() => member.RoomMessages().Any(m => m.Text == text)));
				Assert.Equal(Manager.LocalPlayer.Key, member.RoomMessages().First(m => m.Text == text).Player.Key);
				// Back from the server, the sender's own message shows in its window too, as its own.
				Assert.True(ServerFixture.RunUntil(() => rows.Cast<Transform>().Any(r => TextOf(r, "Text") == text)));
				// A row for the player's own message uses a name starting with MyMessage, which
				// distinguishes it from other members' rows.
				Assert.StartsWith("MyMessage", rows.Cast<Transform>().Last().name);
				Assert.Equal(string.Empty, window.transform.Find("Input").GetComponent<InputField>().text);

				// Back in the main menu from another scene, the new window shows what the other member says next.
				SceneManager.LoadScene("MainMenu");
				Assert.True(ServerFixture.RunUntil(() => MainMenu.Instance != null && MainMenu.Instance.HomePanel != null));
				TestGame.Click(MainMenu.Instance.HomePanel.transform.Find("ChatButton"));
				rows = UnityEngine.Object.FindObjectOfType<ChatWindow>().transform.Find("Scroll/Messages");
				string later = "later " + other;
				member.Send(ChatSerialize.RoomMessage(Room, later, null, 0));
				Assert.True(ServerFixture.RunUntil(() => rows.Cast<Transform>().Any(r => TextOf(r, "Text") == later && TextOf(r, "User") == "Rovers")));
			}
		}

		/// <summary>
		/// Runs a server script with empty arguments and pumps until its callback fires; it passes
		/// only when there is no transport error and the result reports success.
		/// </summary>
		static void Request(string name)
		{
			bool ok = false, done = false;
			Manager.LocalPlayer.ScriptRequest<MessagePackObjectDictionary, MessagePackObjectDictionary>(name, new MessagePackObjectDictionary(), (type, results, err) =>
			{
				ok = err == Error.NONE && results.GetSuccess();
				done = true;
			});
			Assert.True(ServerFixture.RunUntil(() => done));
			Assert.True(ok, name);
		}

		[Fact]
		public void TheLeaderboardRanksThePlayersByXpAndAPlayerChosenThereShowsItsProfile()
		{
			// The restart leaves only this test's accounts, which is why exactly three rows are
			// expected.
			ServerFixture.Restart();
			Assert.Equal(Error.NONE, ServerFixture.SignIn(ServerFixture.NewName(), "pw", true));
			long first = Manager.LocalPlayer.Key;
			Assert.Equal(Error.NONE, ServerFixture.SignIn(ServerFixture.NewName(), "pw", true));
			long played = Manager.LocalPlayer.Key;
			// A match played gives xp whatever the result.
			Request("requestChallenge");
			Request("startChallenge");
			Request("getMatchResult");
			TestGame.StartAtMainMenu();
			long me = Manager.LocalPlayer.Key;

			TestGame.Click(MainMenu.Instance.HomePanel.transform.Find("LeaderboardButton"));
			Transform content = MainMenu.Instance.HomePanel.transform.Find("LeaderboardPanel/Content");
			Assert.True(ServerFixture.RunUntil(() => content.childCount == 3));
			LeaderboardElement[] rows = content.Cast<Transform>().Select(t => t.GetComponent<LeaderboardElement>()).ToArray();
			Assert.Equal(new[] { played, first, me }, rows.Select(r => r.Entity.IKey));
			Assert.Equal(new[] { "1", "2", "3" }, rows.Select(r => TextOf(r.transform, "Rank")));
			Assert.NotEqual("0", TextOf(rows[0].transform, "Score"));

			// -1 is a key no account has, so the profile request returns an error string.
			Assert.Equal("no such player", TestGame.Request(cb => User.Instance.RequestPlayerProfile(-1, (err, profile) => cb(err))));
			TestGame.Click(rows[0]);
			Assert.True(ServerFixture.RunUntil(() => SceneManager.GetActiveScene().name == "PlayerProfile"));
			EngineLoop.Frame();
			Transform profile = UIManager.Instance.transform;
			Assert.Equal("1", TextOf(profile, "Played"));
			Assert.Equal(15, UnityEngine.Object.FindObjectsOfType<TeamElementPlayer>().Length);
			Assert.Equal(User.Instance.League.Name, TextOf(profile, "League"));
			// The profile lists one child for each coach in the game data.
			Assert.Equal(GameData.Instance.DBCoaches.Count, profile.Find("Coaches").childCount);

			TestGame.Click(profile.Find("Back"));
			Assert.True(ServerFixture.RunUntil(() => SceneManager.GetActiveScene().name == "MainMenu"));
		}

		[Fact]
		public void SettingsKeepTheVolumeAndNotificationsAndHelpShowsTheFaqsWithThePlayersData()
		{
			TestGame.StartAtMainMenu();
			HomePanel home = MainMenu.Instance.HomePanel;
			TestGame.Click(home.transform.Find("SettingsButton"));
			// The slider's change is applied at once to the listener volume and saved in
			// PlayerPrefs.
			home.transform.Find("SettingsPanel/Sound").GetComponent<Slider>().value = 0.25f;
			TestGame.Click(home.transform.Find("SettingsPanel/Notifications"));
			Assert.Equal(0.25f, AudioListener.volume);
			Assert.Equal(0.25f, PlayerPrefs.GetFloat("sound"));
			Assert.False(PushNotificationController.EnableNotifications);
			Assert.Equal(0, PlayerPrefs.GetInt("notifications"));

			TestGame.Click(home.transform.Find("HelpButton"));
			// The metadata of the most recent FAQ call must carry the player's coins and league.
			Dictionary<string, object> meta = HelpshiftSdk.FaqsShown.Last();
			Assert.Equal(User.Instance.Coins, meta["coins"]);
			Assert.Equal(User.Instance.League.Name, meta["league"]);
		}

		[Fact]
		public void OnlyAPromotionToTheTopLeagueReportsItsAchievement()
		{
			TestGame.StartAtMainMenu();
			// Promotion into l9 reports nothing; only l10 reports league10_promo, at 100.
			ResultsPanel.OnLeaguePromoted("l9");
			Assert.Empty(Social.ReportedProgress);
			ResultsPanel.OnLeaguePromoted("l10");
			Assert.Equal(new KeyValuePair<string, double>("league10_promo", 100), Assert.Single(Social.ReportedProgress));
		}
	}
}
