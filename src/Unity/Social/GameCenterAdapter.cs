/*
 * Reports Game Center as disabled and unauthenticated with no user id, and Login logs a warning
 * and answers the handler with false. The only persisted state is the last-authentication flag,
 * stored in PlayerPrefs as 1 or 0, which Logout clears.
 */
using System;
using UnityEngine;
using UnityEngine.SocialPlatforms;

namespace Unity.Social
{
	public static class GameCenterAdapter
	{
		private const string GamecenterKey = "GamecenterAuth";

		static bool _inited;

		public static bool Enabled { get { return false; } }
		public static bool Authenticated { get { return false; } }
		public static string UserId { get { return null; } }

		public static bool LastAuthenticate
		{
			// PlayerPrefs.GetInt returns 0 for a missing key, so the flag reads false until 1 is
			// stored under that key.
			get { return PlayerPrefs.GetInt(GamecenterKey) != 0 ; }
			private set { PlayerPrefs.SetInt(GamecenterKey, value ? 1 : 0); }
		}

		public static bool Opened { get; private set; }

		public static void Init()
		{
			if (_inited)
				return;

			_inited = true;
		}

		public static void Login(Action<bool> resultHandler)
		{
			Debug.LogWarning("[Gamecenter] Login. not enabled");
			if (resultHandler != null)
				resultHandler(false);
		}

		public static void Logout()
		{
			LastAuthenticate = false;
		}

		public static void GetServerAuthCode(Action<string, string, string, string> result)
		{
		}

		public static void UnlockAchievement(string id, bool silence)
		{
		}

		public static void LoadAchievements(Action<IAchievement[]> callback)
		{
		}
	}
}
