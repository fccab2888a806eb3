// Stand-in for the Unity engine (not the engine itself): the Social API that a platform such as
// Google Play Games plugs into as Social.Active.
using System;

namespace UnityEngine.SocialPlatforms
{
	public interface ILocalUser
	{
		bool authenticated { get; }
		void Authenticate (Action<bool> callback);
	}

	public interface ISocialPlatform
	{
		ILocalUser localUser { get; }
		void ReportScore (long score, string board, Action<bool> callback);
		void ShowLeaderboardUI ();
	}
}

namespace UnityEngine
{
	using UnityEngine.SocialPlatforms;

	public static class Social
	{
		public static ISocialPlatform Active;

		public static ILocalUser localUser { get { return Active.localUser; } }

		public static void ReportScore (long score, string board, Action<bool> callback)
		{
			Active.ReportScore (score, board, callback);
		}

		public static void ShowLeaderboardUI ()
		{
			Active.ShowLeaderboardUI ();
		}
	}
}
