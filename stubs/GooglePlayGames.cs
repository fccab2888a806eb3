// Plain stand-in for the Google Play Games service (sign-in and leaderboards are not rebuilt):
// it plugs into Social as Social.Active, signs the local user in and out, keeps the best score per
// leaderboard, and its leaderboard screen prints the board and takes the app away and back.
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SocialPlatforms;

namespace GooglePlayGames
{
	public class PlayGamesPlatform : ISocialPlatform, ILocalUser
	{
		static PlayGamesPlatform s_instance;
		public static bool DebugLogEnabled;

		bool m_authenticated;
		string m_defaultLeaderboard;
		Dictionary<string, long> m_best = new Dictionary<string, long> ();

		public static PlayGamesPlatform Instance {
			get {
				if (s_instance == null) s_instance = new PlayGamesPlatform ();
				return s_instance;
			}
		}

		public static PlayGamesPlatform Activate ()
		{
			Social.Active = Instance;
			return Instance;
		}

		public ILocalUser localUser { get { return this; } }
		public bool authenticated { get { return m_authenticated; } }

		public void SetDefaultLeaderboardForUI (string leaderboardId)
		{
			m_defaultLeaderboard = leaderboardId;
		}

		public void Authenticate (Action<bool> callback)
		{
			m_authenticated = true;
			callback (true);
		}

		public void SignOut ()
		{
			m_authenticated = false;
		}

		public long BestScore (string board)
		{
			long best;
			return m_best.TryGetValue (board, out best) ? best : 0;
		}

		public void ReportScore (long score, string board, Action<bool> callback)
		{
			if (score > BestScore (board)) m_best[board] = score;
			callback (true);
		}

		public void ShowLeaderboardUI ()
		{
			Console.WriteLine ("leaderboard " + m_defaultLeaderboard + ": you " + BestScore (m_defaultLeaderboard));
			Engine.Broadcast ("OnApplicationPause", true);
			Engine.Broadcast ("OnApplicationFocus", false);
			Engine.Broadcast ("OnApplicationPause", false);
			Engine.Broadcast ("OnApplicationFocus", true);
		}
	}
}
