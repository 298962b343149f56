// Stands in for the Google Play Games plug-in: no Play services here, so a server auth code is always refused.
using System;

namespace GooglePlayGames.BasicApi
{
	public enum CommonStatusCodes { SignInRequired = 4 }
}

namespace GooglePlayGames
{
	using GooglePlayGames.BasicApi;

	public class PlayGamesPlatform
	{
		private static readonly PlayGamesPlatform sInstance = new PlayGamesPlatform();

		public static PlayGamesPlatform Instance { get { return sInstance; } }

		public static PlayGamesPlatform Activate()
		{
			return sInstance;
		}

		public void GetServerAuthCode(Action<CommonStatusCodes, string> callback)
		{
			callback(CommonStatusCodes.SignInRequired, null);
		}
	}
}
