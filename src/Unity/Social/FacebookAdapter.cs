/*
 * A static Facebook API that always reports a disabled, signed-out state. Status properties return
 * fixed false, null or empty values, and callbacks that are invoked get a failure or an empty
 * result. The remaining calls do nothing. The only state it keeps is LastAuthenticate, held in
 * PlayerPrefs under one key, and Login resets it to false.
 */
using System;
using UnityEngine;

namespace Unity.Social
{
	/// <summary>
	/// Facebook sign-in, friends, sharing and payments. No Facebook SDK is built in, so every caller
	/// sees Facebook as off and signed out: logins and purchases fail, nothing is shared.
	/// </summary>
	public static class FacebookAdapter
	{
		private const string FacebookKey = "FacebookAuth";

		public struct UserShortInfo
		{
			public string Id;
			public string Name;
			public string LastName;
			public string Image;
		}

		public static bool Enabled { get { return false; } }
		public static bool Authenticated { get { return false; } }
		public static string UserId { get { return null; } }
		public static string AppId { get { return string.Empty; } }
		public static string ServerAuthCode { get { return null; } }
		public static string Email { get { return null; } }
		public static bool Opened { get; private set; }
		public static UserShortInfo? MyInfo { get { return null; } }

		public static event Action<string> OnEmailChanged;

		public static bool LastAuthenticate
		{
			// PlayerPrefs.GetInt gives 0 for a missing key, so a fresh install reads as not
			// authenticated.
			get { return PlayerPrefs.GetInt(FacebookKey) != 0; }
			private set { PlayerPrefs.SetInt(FacebookKey, value ? 1 : 0); }
		}

		public static void ActivateApp()
		{
		}

		public static void Login(Action<bool, string> resultHandler)
		{
			Debug.LogWarning("[FB] Login. not enabled");
			// Every login attempt is recorded as failed before the handler is answered.
			LastAuthenticate = false;
			// A null handler is allowed; the failure is then only logged.
			if (resultHandler != null)
				resultHandler(false, "not enabled");
		}

		public static void ReLogin(Action<bool, string> resultHandler)
		{
			Login(resultHandler);
		}

		public static bool HasPermission(string permission)
		{
			return false;
		}

		/// <summary>
		/// GetPlayerInfo, GetFriendsInApp and LoadAchievements never invoke their callbacks.
		/// </summary>
		public static void GetPlayerInfo(Action<UserShortInfo> callback)
		{
		}

		public static void GetFriendsInApp(Action<UserShortInfo[]> callback)
		{
		}

		/// <summary>
		/// A purchase always fails: there is no payment service to pay through.
		/// </summary>
		public static void BuyItem(string payUrl, Action onSuccess, Action onError, int repeatCount)
		{
			if (onError != null)
				onError();
		}

		public static void FeedShare(string link, string title, string text, string imageUri)
		{
		}

		public static void InviteFriend(Action<string[]> callback)
		{
			// The invite reports an empty array of invited ids rather than null.
			if (callback != null)
				callback(new string[0]);
		}

		public static void PostVictory(string url, bool delayFirst, Action<bool> callback)
		{
			// false means nothing was posted.
			if (callback != null)
				callback(false);
		}

		public static void UnlockAchievement(string url, bool silent, Action<bool> callback)
		{
			if (callback != null)
				callback(false);
		}

		public static void LoadAchievements(Action<string[]> callback)
		{
		}

		public static void SetScores(int score)
		{
		}
	}
}
