/*
 * Wraps PlayGamesPlatform sign-in and achievements behind static calls, configuring the platform
 * lazily on first use. Login keeps at most one authentication in flight through _logining, and
 * OnAuthenticate is its completion point: it clears that flag, persists the result and time in
 * PlayerPrefs, calls the stored handler and flushes achievements queued while signed out. The
 * persisted flag feeds back into Init, which asks for a server auth code only when no successful
 * login is recorded. Opened is raised while a platform operation is pending and lowered by its
 * completion callback.
 */
using GooglePlayGames;
using GooglePlayGames.BasicApi;
using GooglePlayGames.OurUtils;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SocialPlatforms;

namespace Unity.Social
{
	public static class GooglePlayAdapter
	{
		const string GoogleplusKey = "GooglePlayAuth";

		static bool _inited;

		/// <summary>
		/// Ids queued by UnlockAchievement while not signed in; flushed and reset only after a
		/// successful sign-in, kept after a failed one, and may hold the same id more than once.
		/// </summary>
		static List<string> _pendingAchievements;
		/// <summary>
		/// Single completion handler; a Login made while another is in flight fills it only if it
		/// is empty, so an earlier non-null handler is kept.
		/// </summary>
		static Action<bool> _onLoginHandler;
		static Action<string> _onGetToken;
		static bool _logining;

		public static bool Enabled { get { return true; } }
		public static bool Authenticated
		{
			get
			{
				if (!_inited)
					Init();
				return PlayGamesPlatform.Instance.IsAuthenticated();
			}
		}
		public static string UserId { get { return PlayGamesPlatform.Instance.GetUserId(); } }

		public static bool LastAuthenticate
		{
			get { return PlayerPrefs.GetInt(GoogleplusKey) != 0; }
			private set { PlayerPrefs.SetInt(GoogleplusKey, value ? 1 : 0); }
		}

		public static DateTime LastSuccessLoginDate
		{
			get
			{
				const string gGooglePlayDate = GoogleplusKey + "_date";
				string v = PlayerPrefs.GetString(gGooglePlayDate);
				long l;
				// An empty or unparsable value yields default(DateTime); ToBinary and FromBinary
				// round-trip the value with its Kind, so the UTC stamp from OnAuthenticate reads
				// back as UTC.
				if (!string.IsNullOrEmpty(v) && long.TryParse(v, out l))
					return DateTime.FromBinary(l);
				return new DateTime();
			}
			private set
			{
				const string gGooglePlayDate = GoogleplusKey + "_date";
				PlayerPrefs.SetString(gGooglePlayDate, value.ToBinary().ToString());
			}
		}

		public static bool Opened { get; private set; }

		public static void Init()
		{
			if (_inited)
				return;

			_inited = true;
			PlayGamesPlatform.DebugLogEnabled = Debug.isDebugBuild;

			// On a first run the flag reads false, so a server auth code is requested; after a
			// recorded success the next launch's Init skips it.
			var config = new PlayGamesClientConfiguration.Builder()
				.RequestServerAuthCode(!LastAuthenticate)
				.RequestIdToken()
				.Build();

			PlayGamesPlatform.InitializeInstance(config);
		}

		public static void Login(Action<bool> resultHandler, bool silent)
		{
			if (_logining)
				Debug.Log("[Googleplay] Login" + (!silent ? String.Empty : " silent") + " but already in logining...");
			else
				Debug.LogWarning("[Googleplay] Login" + (!silent ? String.Empty : " silent") + " LastAuthenticate=" + LastAuthenticate);
			Opened = true;
			if (!_inited)
				Init();

			if (_logining)
			{
				if (_onLoginHandler == null)
					_onLoginHandler = resultHandler;
				return;
			}

			_logining = true;
			_onLoginHandler = resultHandler;
			PlayGamesPlatform.Instance.Authenticate(OnAuthenticate, silent);
		}

		public static void Logout()
		{
			Debug.LogWarning("[Googleplay] Logout");
			LastAuthenticate = false;
			if (!_inited)
				Init();

			PlayGamesPlatform.Instance.SignOut();
			Opened = false;
		}

		public static void UnlockAchievement(string id, bool silence)
		{
			// No silent login is attempted unless the last recorded sign-in succeeded, so after
			// Logout or a failed sign-in the unlock is dropped rather than queued.
			if (!LastAuthenticate)
			{
				Debug.Log("[Googleplay] not last authenticate. Unlock id=" + id + " failed");
				return;
			}
			if (!Authenticated)
			{
				Debug.Log("[Googleplay] Try logging for unlock achievement=" + id);
				if (_pendingAchievements == null)
					_pendingAchievements = new List<string>();
				_pendingAchievements.Add(id);

				if (!_logining)
					Login(null, silent: true);
				return;
			}
			
			DoUnlockAchievement(id);
		}

		public static void LoadAchievements(Action<IAchievement[]> callback)
		{
			PlayGamesPlatform.Instance.LoadAchievements(callback);
		}

		public static void GetServerAuthCode(Action<string> result)
		{
			Opened = true;
			_onGetToken = result;
			PlayGamesHelperObject.RunCoroutine(WaitServerToken());
		}

		static void OnAuthenticate(bool success)
		{
			Debug.LogWarning("[Googleplay] OnAuthenticate=" + success + " IsAuthenticated=" + PlayGamesPlatform.Instance.IsAuthenticated());
			Opened = false;
			_logining = false;
			// The flag and date are written before the handler runs, so the handler already sees
			// the new LastAuthenticate.
			LastAuthenticate = success;
			if (success)
				LastSuccessLoginDate = DateTime.UtcNow;
			if (_onLoginHandler != null)
				_onLoginHandler(success);
			if (success && _pendingAchievements != null)
			{
				foreach (var id in _pendingAchievements)
					DoUnlockAchievement(id);
				_pendingAchievements = null;
			}
		}

		static IEnumerator WaitServerToken()
		{
			// Polls up to 7 times, 0.1 s apart in real time unaffected by Time.timeScale, so it
			// gives up after about 0.7 s; on failure the flag is cleared so the next launch's Init
			// requests a server auth code again.
			for (int i = 0; i < 7; i++)
			{
				var token = PlayGamesPlatform.Instance.GetServerAuthCode();
				bool success = !string.IsNullOrEmpty(token);
				if (success)
				{
					if (_onGetToken != null)
						_onGetToken(token);
					yield break;
				}
				Debug.Log("[Googleplay] Wait ServerAuthCode...");
				yield return new WaitForSecondsRealtime(0.1f);
			}
			Debug.LogWarning("[Googleplay] Error get ServerAuthCode");
			LastAuthenticate = false;
			if (_onGetToken != null)
				_onGetToken(null);
		}

		static void DoUnlockAchievement(string id)
		{
			Debug.LogWarning("[Googleplay] Unlock achievement id=" + id);
			Opened = true;
			PlayGamesPlatform.Instance.ReportProgress(id, 100.0f, OnUnlockAchievement);
		}

		static void OnUnlockAchievement(bool b)
		{
			Opened = false;
			if (!b)
			{
				Debug.LogWarning("[Googleplay] Error unlock achievement");
			}
		}

		public static void EnableDebugLogs()
		{
			GooglePlayGames.OurUtils.Logger.DebugLogEnabled = true;
		}
	}
}
