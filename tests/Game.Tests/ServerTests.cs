/*
 * Signs in two new accounts in turn on the shared server: the first sets its name, the second
 * requests the first's profile by key and decodes the MessagePack reply.
 */
using MsgPack;
using Playground;
using Playground.App;
using Xunit;

namespace Game.Tests
{
	// A name set through the SDK shows in the profile another player asks for.
	[Collection(ServerFixture.Name)]
	public class ServerTests
	{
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

			// SignIn stops the first session before it creates this account, so the profile is
			// asked for by a different player.
			Assert.Equal(Error.NONE, ServerFixture.SignIn(ServerFixture.NewName(), "pw", true));
			MessagePackObjectDictionary profile = null;
			Manager.Instance.ProtoPlayer.RequestProfile(first, (data, err) => profile = Manager.Driver.Deserialize<MessagePackObjectDictionary>(data));
			Assert.True(ServerFixture.RunUntil(() => profile != null));
			Assert.Equal("Rovers", profile["name"].AsString());
			// A new account starts in the amateur league.
			Assert.Equal("amateur", profile["league"].AsString());
		}
	}
}
