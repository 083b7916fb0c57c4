/*
 * Decides when to ask the player to rate the game and opens the matching store page. PlayerPrefs
 * holds the state: rateme_rated marks a rating, and rateme_postponed counts postponements and
 * picks the wait in Pauses, always measured from regTime.
 */
using System;
using Common.Nexus;
using UnityEngine;
using Unity.GameEngine;
using Object = UnityEngine.Object;

namespace BelriNex.Unity.Game.Common
{
	public static class RateBelriNex
	{
		public static readonly string ItunesId = "YOUR_APP_STORE_ID";
		public static readonly string GooglePlayId = "YOUR_GOOGLE_PLAY_PACKAGE_ID";

		private static readonly TimeSpan[] Pauses = new[]
		                                            {
			TimeSpan.FromMinutes(40),
			TimeSpan.FromDays(2),
			TimeSpan.FromDays(7),
			TimeSpan.FromDays(30),
			TimeSpan.FromDays(360),
			TimeSpan.FromDays(36000)
		};

		/// <summary>
		/// With rate false the store opens without setting the rated flag.
		/// </summary>
		public static void DoRate(bool rate = true)
		{
			if (rate)
			{
				SetRated();
			}
			if (Application.platform == RuntimePlatform.Android)
			{
				if (GamePlatform.Amazon)
				{
					RateMeUtils.GotoAmazonMarket();
				}
				else if (GamePlatform.Samsung)
				{
					RateMeUtils.GotoSamsungMarket();
				}
				else
				{
					RateMeUtils.GotoGooglePlayMarket();
				}
			}
			else if (Application.platform == RuntimePlatform.IPhonePlayer)
			{
				RateMeUtils.GotoAppStore(ItunesId);
			}
			else
			{
				Debug.LogError("Wrong platform for Rate me");
			}
		}

		public static void SetRated()
		{
			PlayerPrefs.SetInt("rateme_rated", 1);
		}

		public static bool CanRate()
		{
			// True only on Android or iOS devices outside the editor, and false for Samsung
			// builds.
			return !Application.isEditor
			       && !GamePlatform.Samsung
					&& (Application.platform == RuntimePlatform.Android || Application.platform == RuntimePlatform.IPhonePlayer);
		}

		public static bool Rated()
		{
			return PlayerPrefs.GetInt("rateme_rated", 0) != 0;
		}

		public static bool TimeToRate(DateTime regTime)
		{
			if (Rated())
			{
				return false;
			}
			int postponed = PlayerPrefs.GetInt("rateme_postponed", 0);
			// With no postponement the prompt is due 40 minutes after regTime; after one, 2 days
			// after.
			return DateTime.UtcNow - regTime > Pauses.GetOrLast(postponed);
		}

		public static void Postpone(DateTime regTime)
		{
			// Raises the count until the prompt is no longer due, at most 5 times: with regTime 10
			// days ago and count 0 it goes to 1 (2 days, due), 2 (7 days, due), then 3 (30 days)
			// and stops.
			int loop = 0;
			do
			{
				++loop;
				int postponed = PlayerPrefs.GetInt("rateme_postponed", 0) + 1;
				Debug.LogWarningFormat("postpone rate {0}", postponed);
				PlayerPrefs.SetInt("rateme_postponed", postponed);
			} while (TimeToRate(regTime) && loop < 5);
		}

		public static void OpenAppStoreWin()
		{
			RateMeUtils.OpenAppStoreWin(ItunesId);
		}

		public static void OpenGooglePlayWin()
		{
			RateMeUtils.OpenGooglePlayWin(GooglePlayId);
		}
	}
}
