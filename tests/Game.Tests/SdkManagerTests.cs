using System.Collections.Generic;
using Playground;
using Playground.App;
using Playground.Transport;
using Xunit;

namespace Game.Tests
{
	// Manager's session states against the server stand-in: start, a drop by the server, a new start, stop.
	[Collection(ServerFixture.Name)]
	public class SdkManagerTests : IPlaygroundDelegate
	{
		readonly List<string> mEvents = new List<string>();

		public void OnPlaygroundReady() { mEvents.Add("ready"); }
		public void OnPlaygroundDisconnect(Error err) { mEvents.Add("disconnect:" + err); }
		public void OnPlaygroundError(Error err) { mEvents.Add("error:" + err); }
		public void OnPlaygroundShutdown(Error err) { mEvents.Add("shutdown:" + err); }

		[Fact]
		public void StartGoesOnlineADropGoesOfflineWithItsReasonAndStopGoesBackToInit()
		{
			if (Manager.IsOnline)
				Manager.Stop();
			Manager.Instance.Register(this);
			var other = new ServiceManager(new BestWebsocket { Address = Manager.ServerIP, Port = 8089 });
			try {
				string name = ServerFixture.NewName();
				Assert.Equal(Error.NONE, ServerFixture.SignIn(name, "pw", true));
				Assert.Equal(Manager.States.ONLINE, Manager.Instance.State);

				// The same player signs in on another connection, so the server drops this one and says why.
				var player = new Playground.Protocol.Player(other);
				Error otherLogin = Error.GENERIC;
				other.Launch(err => player.RequestLogin(Manager.Instance.GKey, Manager.Instance.PKey, Manager.Instance.Token,
					(time, info, props, profile, groups, areas, mailbox, errLogin) => otherLogin = errLogin));
				Assert.True(ServerFixture.RunUntil(() => Manager.Instance.State == Manager.States.OFFLINE));
				Assert.Equal(Error.NONE, otherLogin);

				Assert.Equal(Error.NONE, ServerFixture.SignIn(name, "pw", false));
				Assert.Equal(Manager.States.ONLINE, Manager.Instance.State);

				Manager.Stop();
				Assert.Equal(Manager.States.INIT, Manager.Instance.State);
				Assert.Null(Manager.LocalPlayer);
				Assert.Equal(new[] { "ready", "error:NET_DISCONNECT_OTHER_DEVICE", "disconnect:NET_DISCONNECT_OTHER_DEVICE", "ready", "shutdown:NONE" }, mEvents);
			} finally {
				other.Shutdown();
				Manager.Instance.Unregister(this);
			}
		}
	}
}
