// Stands in for UnityEngine.Social and UnityEngine.SocialPlatforms: no sign-in service, so the local user stays signed out.
using System;
using System.Collections.Generic;
using UnityEngine.SocialPlatforms;

namespace UnityEngine
{
	public static class Social
	{
		class LocalUser : ILocalUser
		{
			public string id { get { return "0"; } }
			public bool authenticated { get { return false; } }
			public void Authenticate(Action<bool> callback) { Engine.Later(() => callback(false)); }
		}

		static readonly LocalUser s_user = new LocalUser();

		// Every ReportProgress call, in order (for tests): achievement id and progress.
		public static readonly List<KeyValuePair<string, double>> ReportedProgress = new List<KeyValuePair<string, double>>();

		public static ILocalUser localUser { get { return s_user; } }

		// Recorded, but not signed in: the callback answers false.
		public static void ReportProgress(string achievementID, double progress, Action<bool> callback)
		{
			ReportedProgress.Add(new KeyValuePair<string, double>(achievementID, progress));
			if (callback != null)
				Engine.Later(() => callback(false));
		}

		public static void LoadAchievements(Action<IAchievement[]> callback) { Engine.Later(() => callback(new IAchievement[0])); }

		public static void ShowAchievementsUI() { }

		internal static void ResetState() { ReportedProgress.Clear(); }
	}
}

namespace UnityEngine.SocialPlatforms
{
	public interface IUserProfile
	{
		string id { get; }
	}

	public interface ILocalUser : IUserProfile
	{
		bool authenticated { get; }
		void Authenticate(Action<bool> callback);
	}

	public interface IAchievement
	{
		string id { get; }
		bool completed { get; }
	}
}

namespace UnityEngine.SocialPlatforms.GameCenter
{
	public static class GameCenterPlatform
	{
	}
}
