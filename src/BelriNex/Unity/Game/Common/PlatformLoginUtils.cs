/*
 * Drives sign-in to Facebook, Google Play and Game Center and keeps achievements and score in step
 * with them. A login call is throttled by CanSocnetLogin, freezes the UI under the LinkingDevice
 * reason, stores the caller's callbacks in static fields and starts the adapter. The matching
 * handler clears the throttle and reports to the caller. On success it obtains a server token,
 * registers it with ExtraCredentials and loads the platform's achievements for
 * SynchronizeAchievements, which unlocks collected levels the platform lacks. Freeze and
 * OnAppPause lift the freeze when the app resumes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Common.Nexus;
using Common.Nexus.MiniJSON;
using Common.Net;
using BelriNex.Model.Config;
using BelriNex.Model.User;
using BelriNex.Unity.Game.Ui;
using BelriNex.Unity.Game.Ui.Home;
using Unity.GameEngine;
using Unity.Social;
using Unity.Statistics;
using UnityEngine;
using UnityEngine.SocialPlatforms;

namespace BelriNex.Unity.Game.Common
{
	public static class PlatformLoginUtils
	{
		/// <summary>
		/// Realtime of the last accepted login attempt; the result handlers reset it to 0 so the
		/// next attempt is not throttled.
		/// </summary>
		private static float _lastLogin;
		/// <summary>
		/// One slot per flow: a newer login call replaces the callback of an unfinished one.
		/// </summary>
		private static Action<bool> _externalOnFacebookLogin;
		private static Action<bool> _externalOnGooglePlayLogin;
		private static Action<bool> _externalOnGooglePlayGetToken;
		private static Action<bool> _externalOnGameCenterLogin;
		private static Action<bool> _externalOnGameCenterGetToken;
		private static float _gameCenterStartLogin;
		/// <summary>
		/// -1 means the value has not been read from PlayerPrefs yet.
		/// </summary>
		private static int _scores = -1;
		private static bool _linked2GooglePlay;
		private static bool _linked2GameCenter;
		private static bool _linked2Facebook;

		public static bool Linked2GooglePlay
		{
			get
			{
				// True when set locally or when the server session lists the credential as bound;
				// the setter changes only the local flag, so false cannot hide a server-side
				// binding.
				return _linked2GooglePlay || (Share.Client != null
					&& Share.Client.Auth != null 
					&& Share.Client.Auth.BoundCredentialsTypes != null
					&& Array.IndexOf(Share.Client.Auth.BoundCredentialsTypes, UserCredentialsType.Google) >= 0);
			}
			set
			{
				_linked2GooglePlay = value;
			}
		}

		public static bool Linked2GameCenter
		{
			get
			{
				return _linked2GameCenter || (Share.Client != null
					&& Share.Client.Auth != null 
					&& Share.Client.Auth.BoundCredentialsTypes != null
					&& Array.IndexOf(Share.Client.Auth.BoundCredentialsTypes, UserCredentialsType.GameCenter) >= 0);
			}
			set
			{
				_linked2GameCenter = value;
			}
		}

		public static bool Linked2Facebook
		{
			get
			{
				// Also true whenever the current social network is Facebook.
				return _linked2Facebook || ((Share.Socnet != null && Share.Socnet.Type == SocnetPlatform.Facebook) || (Share.Client != null
					&& Share.Client.Auth != null 
					&& Share.Client.Auth.BoundCredentialsTypes != null
					&& Array.IndexOf(Share.Client.Auth.BoundCredentialsTypes, UserCredentialsType.Facebook) >= 0));
			}
			set
			{
				_linked2Facebook = value;
			}
		}

		public static bool LinkedToAny
		{
			get
			{
				return Linked2Facebook || Linked2GooglePlay || Linked2GameCenter;
			}
		}

		public static bool OpenedExternalService
		{
			get
			{
				return (FacebookAdapter.Opened
					|| GameCenterAdapter.Opened
					|| GooglePlayAdapter.Opened
					|| Billing.BillingStarted
					|| AdsHelper.IsShowLater);
			}
		}

		public static bool CanSocnetLogin()
		{
			// Allows one attempt per 3 seconds and records its time, so calling it uses the slot:
			// attempts at 10.0 s and 12.0 s give true then false, and one at 13.5 s gives true.
			if (Time.realtimeSinceStartup - _lastLogin > 3f)
			{
				_lastLogin = Time.realtimeSinceStartup;
				return true;
			}
			return false;
		}

		private static int Scores
		{
			get
			{
				if (_scores < 0)
				{
					_scores = PlayerPrefs.GetInt("LastScores");
				}
				return _scores;
			}

			set
			{
				// Negative values are stored as 0, so the -1 marker cannot return after a set.
				_scores = Mathf.Max(0, value);
				PlayerPrefs.SetInt("LastScores", _scores);
			}
		}

		public static void SetScores(int score)
		{
			// Non-positive scores and repeats of the stored score are ignored; Facebook gets the
			// score only with a Facebook session that has publish_actions.
			if (score <= 0 || Scores == score)
			{
				return;
			}
			Scores = score;
			if (SocnetUtils.FacebookLastAuthenticated()
				&& FacebookAdapter.Authenticated
				&& FacebookAdapter.HasPermission("publish_actions"))
			{
				FacebookAdapter.SetScores(score);
			}
		}

		public static void UnlockSocialAchievement(AchievementId id, int level, bool share)
		{
			BelriNex.Model.Config.Config config = Share.ConfigCity;
			// Levels come from the city config indexed by the enum value; level must be a valid
			// index into that array.
			AchievementLevel[] achieves = config.Achievement.Achievements[(int) id];
			if (achieves == null || achieves.Length <= level)
			{
				Debug.LogWarning("Undefined achieve id=" + id + " level" + level);
				return;
			}
			AchievementLevel achievedData = achieves[level];
			//PlayGames
			if (!string.IsNullOrEmpty(achievedData.GoogleId) && GooglePlayAdapter.Enabled && Linked2GooglePlay)
			{
				GooglePlayAdapter.UnlockAchievement(achievedData.GoogleId, false);
			}
			// This branch requires a non-empty GoogleId; its statistic event is sent before the
			// unlock, and the result event comes from OnFbUnlockAchievement.
			if (share && !string.IsNullOrEmpty(achievedData.GoogleId) && FacebookAdapter.Enabled && Linked2Facebook)
			{
				Share.Statistic.SendRepeatingEvent("fb_wallpost", new Dictionary<string, string>
				{
					{"content", "achieve"}
				}, true, true);
				string url = SocnetUtils.GetFacebookAchieveUrl(FacebookAdapter.AppId, id, level);
				FacebookAdapter.UnlockAchievement(url, false, success => OnFbUnlockAchievement(success));
			}
			//GameCenter
			if (!string.IsNullOrEmpty(achievedData.GameCenterId) && GameCenterAdapter.Enabled && Linked2GameCenter)
			{
				GameCenterAdapter.UnlockAchievement(achievedData.GameCenterId, false);
			}
		}

		public static void LinkedReset()
		{
			Linked2Facebook = false;
			Linked2GameCenter = false;
			Linked2GooglePlay = false;
		}

		public static void FacebookLogin(Action<bool> onLogin = null, bool forceRelogin = false)
		{
			if(CanSocnetLogin())
			{
				Freeze(true);
				_externalOnFacebookLogin = onLogin;
				// Both ReLogin and Login report to OnFacebookLogin.
				if (forceRelogin)
				{
					FacebookAdapter.ReLogin(OnFacebookLogin);
				}
				else
				{
					FacebookAdapter.Login(OnFacebookLogin);
				}
			}
			else
			{
				Debug.Log("Skip FacebookLogin by CanSocnetLogin");
			}
		}

		private static void OnFacebookLogin(bool success, string errorText)
		{
			Freeze(false);
			_lastLogin = 0;
			// The caller's callback runs before credentials are added and achievements loaded.
			if (_externalOnFacebookLogin != null)
			{
				_externalOnFacebookLogin(success);
			}
			if (success)
			{
				AchievementsScene.CheckExternal();
				ExtraCredentials.AddCredentials(UserCredentialsType.Facebook, FacebookAdapter.UserId,
                                                FacebookAdapter.ServerAuthCode);
				FacebookAdapter.LoadAchievements(OnFacebookAchievementsLoaded);	
			}
			else if (!string.IsNullOrEmpty(errorText))
			{
				MessageBoxLayer.Warning(errorText, true);
			}
		}

		private static void OnFacebookAchievementsLoaded(string[] achievements)
		{
			SynchronizeAchievements(achievements, false, false, true);
		}

		private static void OnFbUnlockAchievement(bool success)
		{
			Share.Statistic.SendRepeatingEvent("fb_wallpost_result", new Dictionary<string, string>
			{
				{"result", success ? "1" : "0"}
			}, true, true);
		}

		public static void GooglePlayLogin(Action<bool> onLogin = null, Action<bool> onGetToken = null, bool silent = false)
		{
			if(CanSocnetLogin())
			{
				_externalOnGooglePlayLogin = onLogin;
				_externalOnGooglePlayGetToken = onGetToken;
				Freeze(true);
				if (Share.IsDebug || Share.IsPre)
				{
					GooglePlayAdapter.EnableDebugLogs();
				}
				GooglePlayAdapter.Login(OnGooglePlayLogin, silent);
			}
			else
			{
				Debug.Log("Skip GooglePlayLogin by CanSocnetLogin");
			}
		}

		private static void OnGooglePlayLogin(bool success)
		{
			_lastLogin = 0;
			if (_externalOnGooglePlayLogin != null)
			{
				_externalOnGooglePlayLogin(success);
			}
			if (success)
			{
				// On success the UI stays frozen while the server auth code is requested, and
				// OnGooglePlayGetToken releases it; on failure it is released here.
				Freeze(true);
				GooglePlayAdapter.GetServerAuthCode(OnGooglePlayGetToken);
			}
			else
			{
				Freeze(false);
			}
		}

		private static void OnGooglePlayGetToken(string token)
		{
			Freeze(false);
			if (_externalOnGooglePlayGetToken != null)
			{
				// The second callback gets true only when a token came back.
				_externalOnGooglePlayGetToken(token != null);
			}
			if (token == null)
			{
				Debug.LogWarning("Googleplay error GetServerAuthCode");
				if (Share.IsDebug || Share.IsPre)
				{
					MessageBoxLayer.Warning("Error get ServerToken, try another GP account", true);
				}
			}
			else
			{
				ExtraCredentials.AddCredentials(UserCredentialsType.Google, GooglePlayAdapter.UserId, token);
				GooglePlayAdapter.LoadAchievements(OnGooglePlayAchievementsLoaded);		
			}
		}

		private static void OnGooglePlayAchievementsLoaded(IAchievement[] achievements)
		{
			// Only completed ids are passed on; a null or empty list skips synchronizing.
			if (achievements != null && achievements.Length > 0)
			{
				List<string> completedAchievements = new List<string>();
				foreach (IAchievement iAchievement in achievements)
				{
					if (iAchievement.completed)
					{
						completedAchievements.Add(iAchievement.id);
					}
				}
				SynchronizeAchievements(completedAchievements.ToArray(), true, false, false);
			}
		}

		public static void GameCenterLogin(Action<bool> onLogin = null, Action<bool> onGetToken = null)
		{
			if(CanSocnetLogin())
			{
				_gameCenterStartLogin = Time.realtimeSinceStartup;
				_externalOnGameCenterLogin = onLogin;
				_externalOnGameCenterGetToken = onGetToken;
				Freeze(true);
				GameCenterAdapter.Login(OnGameCenterLogin);
			}
			else
			{
				Debug.Log("Skip GameCenterLogin by CanSocnetLogin");
			}
		}

		private static void OnGameCenterLogin(bool success)
		{
			Freeze(false);
			// Time since GameCenterLogin, logged at error level in debug builds and as info
			// otherwise.
			float loginTime = Time.realtimeSinceStartup - _gameCenterStartLogin;
			string log = "[Gamecenter] OnGameCenterLogin.success=" + success + " loginTime=" + loginTime;
			if (Debug.isDebugBuild)
			{
				Debug.LogError(log);
			}
			else
			{
				Debug.Log(log);
			}
			_lastLogin = 0;
			if (_externalOnGameCenterLogin != null)
			{
				_externalOnGameCenterLogin(success);
			}
			if (success)
			{
				// On failure the freeze stays released; on success it is set again until
				// OnGameCenterGetToken runs.
				Freeze(true);
				GameCenterAdapter.GetServerAuthCode(OnGameCenterGetToken);
			}
		}

		private static void OnGameCenterGetToken(string id, string data, string puk, string sig)
		{
			Debug.LogWarning("[Gamecenter] OnGameCenterGetToken=" + (id ?? "<null>"));
			Freeze(false);
			if (_externalOnGameCenterGetToken != null)
			{
				_externalOnGameCenterGetToken(id != null);
			}
			// A null id means the token request failed; otherwise the four values are packed as a
			// JSON object with keys puk, data, sign and id, and sent as the credential secret with
			// id as the user id.
			if (id != null)
			{
				string fullToken = Json.Serialize(new Dictionary<string, object>
				                                  {
					{"puk", puk},
					{"data", data},
					{"sign", sig},
					{"id", id}
				                                  }, false);
				ExtraCredentials.AddCredentials(UserCredentialsType.GameCenter, id, fullToken);

				GameCenterAdapter.LoadAchievements(OnGameCenterAchievementsLoaded);	
			}
		}

		private static void OnGameCenterAchievementsLoaded(IAchievement[] achievements)
		{
			if (achievements != null && achievements.Length > 0)
			{
				List<string> completedAchievements = new List<string>();
				foreach (IAchievement iAchievement in achievements)
				{
					if (iAchievement.completed)
					{
						completedAchievements.Add(iAchievement.id);
					}
				}
				SynchronizeAchievements(completedAchievements.ToArray(), false, true, false);
			}
		}

		private static void SynchronizeAchievements(
			string[] completedAchievements, bool itsGoogle, bool itsGamecenter, bool itsFacebook)
		{
			// Each caller sets exactly one platform flag; nothing happens without remote data, an
			// active session or a link to that platform.
			if (completedAchievements == null || completedAchievements.Length == 0
			    || Share.Client == null || !Share.Client.SessionActive
			    || (itsGoogle && !Linked2GooglePlay)
			    || (itsGamecenter && !Linked2GameCenter)
			    || (itsFacebook && !Linked2Facebook)
			   )
			{
				return;
			}
			Debug.LogWarning("SynchronizeAchievements at " 
			                 + (itsGoogle ? "GooglePlay" 
				: (itsGamecenter ? "GameCenter" : (itsFacebook ? "Facebook" : "<unknown>")))
			                + ", completedAchievements=" + completedAchievements.Length);
			foreach (AchievementId achieveId in EnumUtils.Values<AchievementId>())
			{
				//data
				AchievementLevel[] achievementLevels = Share.ConfigCity.Achievement.Achievements[(int) achieveId];
				if (achievementLevels == null)
				{
					continue;
				}
				AchievementState achievementState = Share.User.Achievements[achieveId];
				// Level 0 is skipped: Collected 2 with 4 configured levels checks levels 1 and 2,
				// and Collected 5 with 3 levels also checks only 1 and 2.
				for (int levelIndex = 1; levelIndex <= achievementState.Collected && levelIndex < achievementLevels.Length; levelIndex++)
				{
					AchievementLevel achievementLevel = achievementLevels[levelIndex];
					if (itsGoogle && !string.IsNullOrEmpty(achievementLevel.GoogleId)
					    && Array.IndexOf(completedAchievements, achievementLevel.GoogleId) < 0)
					{
						GooglePlayAdapter.UnlockAchievement(achievementLevel.GoogleId, true);
					}
					if (itsGamecenter && !string.IsNullOrEmpty(achievementLevel.GameCenterId)
					    && Array.IndexOf(completedAchievements, achievementLevel.GameCenterId) < 0)
					{
						GameCenterAdapter.UnlockAchievement(achievementLevel.GameCenterId, true);
					}
					// Facebook entries are matched by their generated URL rather than by an id.
					if (itsFacebook && !string.IsNullOrEmpty(achievementLevel.GoogleId))
					{
						string url = SocnetUtils.GetFacebookAchieveUrl(FacebookAdapter.AppId, achieveId, levelIndex);
						if (Array.IndexOf(completedAchievements, url) < 0)
						{
							FacebookAdapter.UnlockAchievement(url, true, null);
						}
					}
				}
			}
		}

		private static void Freeze(bool set)
		{
			if (set)
			{
				// Removing before adding keeps one subscription however often Freeze(true) runs.
				MonoBehaviourEvents.Instance.OnAppPause -= OnAppPause;
				MonoBehaviourEvents.Instance.OnAppPause += OnAppPause;
				Share.UiEngine.Freezer.Freeze((int)Ui.FreezeReason.LinkingDevice, true);
			}
			else
			{
				MonoBehaviourEvents.Instance.OnAppPause -= OnAppPause;
				Share.UiEngine.Freezer.Unfreeze((int)Ui.FreezeReason.LinkingDevice);
			}
		}

		private static void OnAppPause(bool pause)
		{
			// Resuming releases the freeze and unsubscribes, so the UI does not stay frozen if a
			// login flow never calls back.
			if (!pause)
			{
				Freeze(false);
			}
		}
	}
}
