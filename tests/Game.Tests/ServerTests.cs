using System.Collections.Generic;
using System.Collections.Specialized;
using MsgPack;
using Playground;
using Playground.App;
using Playground.Extension;
using Xunit;

namespace Game.Tests
{
	// Sign-in against the server stand-in, through the SDK.
	[Collection(ServerFixture.Name)]
	public class ServerTests
	{
		[Fact]
		public void NewGuestSignsInAndComesOnlineWithItsStartingState()
		{
			Assert.Equal(Error.NONE, ServerFixture.SignIn(ServerFixture.NewName(), "SomePassword", true));
			Assert.True(Manager.IsOnline);
			LocalPlayer p = Manager.LocalPlayer;
			Assert.Equal("FirstGame", p.Property<string>("tutorial", "None"));
			Assert.Equal("amateur", p.Property<HybridDictionary>("league", null)["name"]);
			HybridDictionary team = p.Property<HybridDictionary>("team", null);
			Assert.Equal(15, ((HybridDictionary)team["playerList"]).Count);
			Assert.Equal(Error.NONE, InitInventory());
			Assert.Equal(1000, Inventory.GetCount("coins"));
			Assert.Equal(2, Inventory.GetCount("free_bag"));
			Assert.Equal(2, Inventory.GetRechargeMax("free_bag"));
		}

		[Fact]
		public void TheSameCredentialsSignInAgainToTheSamePlayer()
		{
			string name = ServerFixture.NewName();
			Assert.Equal(Error.NONE, ServerFixture.SignIn(name, "pw", true));
			long key = Manager.LocalPlayer.Key;
			Assert.Equal(Error.NONE, ServerFixture.SignIn(name, "pw", false));
			Assert.Equal(key, Manager.LocalPlayer.Key);
		}

		[Fact]
		public void AWrongPasswordIsRefused()
		{
			string name = ServerFixture.NewName();
			Assert.Equal(Error.NONE, ServerFixture.SignIn(name, "pw", true));
			Assert.Equal(Error.ACCOUNT_INVALID_CREDENTIALS, ServerFixture.SignIn(name, "other", false));
			Assert.False(Manager.IsOnline);
		}

		[Fact]
		public void ATakenNameIsRefused()
		{
			string name = ServerFixture.NewName();
			Assert.Equal(Error.NONE, ServerFixture.SignIn(name, "pw", true));
			Assert.Equal(Error.ACCOUNT_USERNAME_TAKEN, ServerFixture.SignIn(name, "other", true));
		}

		[Fact]
		public void AnUnknownScriptRequestAnswersAnError()
		{
			Assert.Equal(Error.NONE, ServerFixture.SignIn(ServerFixture.NewName(), "pw", true));
			Error? result = null;
			Manager.LocalPlayer.ScriptRequest<MessagePackObjectDictionary>("noSuchRequest", (type, data, err) => result = err);
			Assert.True(ServerFixture.RunUntil(() => result != null));
			Assert.Equal(Error.GENERIC, result);
		}

		[Fact]
		public void ATutorialMessageUpdatesTheProps()
		{
			Assert.Equal(Error.NONE, ServerFixture.SignIn(ServerFixture.NewName(), "pw", true));
			Manager.LocalPlayer.ScriptMessage<string>("updateTutorial", "TeamScreen");
			Assert.True(ServerFixture.RunUntil(() => Manager.LocalPlayer.Property<string>("tutorial", "") == "TeamScreen"));
		}

		[Fact]
		public void AnUnpaidPurchaseFails()
		{
			Assert.Equal(Error.NONE, ServerFixture.SignIn(ServerFixture.NewName(), "pw", true));
			Error? result = null;
			Manager.LocalPlayer.Purchase("fp_100", "", err => result = err);
			Assert.True(ServerFixture.RunUntil(() => result != null));
			Assert.NotEqual(Error.OK, result);
			Assert.Equal(Error.NONE, InitInventory());
			Assert.Equal(50, Inventory.GetCount("fury_points"));
		}

		[Fact]
		public void APaidReceiptCreditsTheBankProductOnce()
		{
			Assert.Equal(Error.NONE, ServerFixture.SignIn(ServerFixture.NewName(), "pw", true));
			string receipt = "{\"Store\":\"StandIn\",\"TransactionID\":\"test." + Manager.LocalPlayer.Key + "\",\"Payload\":\"fp_100\"}";
			var results = new List<Error>();
			Manager.LocalPlayer.Purchase("fp_100", receipt, err => results.Add(err));
			Manager.LocalPlayer.Purchase("fp_100", receipt, err => results.Add(err));
			Assert.True(ServerFixture.RunUntil(() => results.Count == 2));
			Assert.Equal(Error.OK, results[0]);
			Assert.NotEqual(Error.OK, results[1]);
			Assert.Equal(Error.NONE, InitInventory());
			Assert.Equal(150, Inventory.GetCount("fury_points"));
		}

		[Fact]
		public void TheTuningPackageServesEveryTable()
		{
			Assert.Equal(Error.NONE, ServerFixture.SignIn(ServerFixture.NewName(), "pw", true));
			Dictionary<string, object> leagues = null;
			Playground.App.Assets.Load("tuning", "leagues", (stream, err) => leagues = Manager.Driver.Deserialize<Dictionary<string, object>>(new System.IO.BinaryReader(stream).ReadBytes((int)stream.Length)));
			Assert.True(ServerFixture.RunUntil(() => leagues != null));
			Assert.Contains("amateur", leagues.Keys);
			foreach (string key in new[] { "player_db", "formations_data", "xpLevels", "card_tiers", "tactical_cards", "stadiums", "coachBuilding", "contracts", "coaches", "player_upgrades", "player_slots", "info", "shop", "drop_rate_chances", "events", "player_packs", "bank" })
				Assert.NotNull(Playground.App.Assets.LoadBytesRaw("tuning", key, false));
		}

		[Fact]
		public void ANameSetShowsInTheProfileOthersSee()
		{
			Assert.Equal(Error.NONE, ServerFixture.SignIn(ServerFixture.NewName(), "pw", true));
			long first = Manager.LocalPlayer.Key;
			Error? set = null;
			Manager.LocalPlayer.SetNameRequest("Rovers", err => set = err);
			Assert.True(ServerFixture.RunUntil(() => set != null));
			Assert.Equal(Error.NONE, set);
			Assert.True(Manager.LocalPlayer.IsNameSet);

			Assert.Equal(Error.NONE, ServerFixture.SignIn(ServerFixture.NewName(), "pw", true));
			MessagePackObjectDictionary profile = null;
			Manager.Instance.ProtoPlayer.RequestProfile(first, (data, err) => profile = Manager.Driver.Deserialize<MessagePackObjectDictionary>(data));
			Assert.True(ServerFixture.RunUntil(() => profile != null));
			Assert.Equal("Rovers", profile["name"].AsString());
			Assert.Equal("amateur", profile["league"].AsString());
		}

		[Fact]
		public void ChatRoomJoinAndMessages()
		{
			Assert.Equal(Error.NONE, ServerFixture.SignIn(ServerFixture.NewName(), "pw", true));
			long key = Manager.LocalPlayer.Key;
			Error? login = null;
			Manager.StartChat(err => login = err);
			Assert.True(ServerFixture.RunUntil(() => login != null));
			Assert.Equal(Error.NONE, login);
			ChatPlayer[] members = null;
			Manager.LocalChat.RoomJoin("Global Chat Room", (players, msgs, err) => members = players);
			Assert.True(ServerFixture.RunUntil(() => members != null));
			Assert.Contains(members, m => m.Key == key);
			string text = "hello " + key;
			Manager.LocalChat.SendRoomMessage("Global Chat Room", text, null);
			ChatMsg[] lines = null;
			Manager.LocalChat.RoomMessages("Global Chat Room", (msgs, err) => lines = msgs);
			Assert.True(ServerFixture.RunUntil(() => lines != null));
			Assert.Contains(lines, m => m.Text == text && m.Player.Key == key);
		}

		private static Error InitInventory()
		{
			Error result = Error.GENERIC;
			Inventory.Init(err => result = err);
			return result;
		}
	}
}
