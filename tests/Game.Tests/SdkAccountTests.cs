/*
 * Both tests hand a sign-in reply straight to the protected HandleLoginResponse through a small
 * subclass, then check the Error it returns and the session fields it leaves on Manager.Instance.
 */
using System.Text;
using Playground;
using Playground.App;
using Xunit;

namespace Game.Tests
{
	// Account's reading of the auth server's comma-separated sign-in reply.
	public class SdkAccountTests
	{
		class Reader : Playground.App.Account.Account
		{
			/// <summary>
			/// Encodes the reply as UTF-8 bytes, the form HandleLoginResponse takes, and returns
			/// its Error unchanged.
			/// </summary>
			public Error Read(string reply) { return HandleLoginResponse(Encoding.UTF8.GetBytes(reply)); }
		}

		[Fact]
		public void SuccessSetsTheSession()
		{
			// The version field is taken from ServiceManager.ProtocolVersion so that it matches;
			// the asserts below show the other fields as token, socket address, GKey, PKey and,
			// last, the chat host.
			Error err = new Reader().Read("tok,10.0.0.9,5,7," + Playground.Transport.ServiceManager.ProtocolVersion + ",0,chat.host");
			Assert.Equal(Error.NONE, err);
			Assert.Equal("tok", Manager.Instance.Token);
			Assert.Equal("10.0.0.9", Manager.Instance.SocketIP);
			Assert.Equal(5, Manager.Instance.GKey);
			Assert.Equal(7, Manager.Instance.PKey);
			Assert.Equal("chat.host", Manager.ChatIP);
		}

		/// <summary>
		/// A bare word, or "failed" with a reason, maps to its own Error, and a bare "failed" falls
		/// to GENERIC; a full reply carrying version 99 is refused as out of date.
		/// </summary>
		[Theory]
		[InlineData("down", Error.GAME_SERVER_UNAVAILABLE)]
		[InlineData("failed,invalid_auth_inuse", Error.ACCOUNT_USERNAME_TAKEN)]
		[InlineData("failed,invalid_user", Error.ACCOUNT_INVALID_CREDENTIALS)]
		[InlineData("failed,invalid_auth_type", Error.ACCOUNT_EMPTY)]
		[InlineData("failed", Error.GENERIC)]
		[InlineData("tok,10.0.0.9,5,7,99,0,none", Error.SDK_PROTOCOL_OUT_OF_DATE)]
		public void FailuresClearTheSession(string reply, Error expected)
		{
			// A full reply is read first, so the asserts below follow the failing reply given to a
			// second Reader.
			new Reader().Read("tok,10.0.0.9,5,7,1,0,none");
			Assert.Equal(expected, new Reader().Read(reply));
			Assert.Null(Manager.Instance.Token);
			Assert.Equal(0, Manager.Instance.PKey);
		}
	}
}
