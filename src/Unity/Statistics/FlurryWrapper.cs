/*
 * Exposes a static analytics API of session, user and event calls with their option enums, but
 * every method body is empty or returns a fixed value. IsSessionActive gives false and
 * GetAgentVersion gives null, so callers can invoke any of it on any platform with no effect.
 */
using System.Collections.Generic;

namespace Unity.Statistics
{
	public static class FlurryWrapper
	{
		public enum LogLevel
		{
			None,
			CriticalOnly,
			Debug,
			All
		}

		public enum UserGender
		{
			None,
			Male,
			Female
		}

		/// <summary>
		/// Result codes for event recording; no method here returns them.
		/// </summary>
		public enum EventRecordStatus
		{
			Failed,
			Recorded,
			UniqueCountExceeded,
			ParamsCountExceeded,
			LogCountExceeded,
			LoggingDelayed
		}

		public static void OnStartSession(string apiKey)
		{}

		public static void setContinueSessionMillis(long milliseconds)
		{}

		public static void onPageView()
		{}

		public static void SetLogEnabled(bool enabled)
		{}

		public static void SetUserId(string userId)
		{}

		public static void SetAge(int age)
		{}

		public static void Dispose()
		{}

		public static void SetVersionName(string appVersion)
		{
		}

		public static void SetLogEvents(bool p)
		{
		}

		public static bool IsSessionActive()
		{
			return false;
		}

		public static string GetAgentVersion()
		{
			return null;
		}

		public static void OnEndSession()
		{
		}

		public static void LogEvent(string eventId)
		{
		}

		public static void LogEvent(string action, Dictionary<string, string> dictionary)
		{
		}

		public static void OnError(string errorId, string message)
		{
		}

		public static void SetCaptureUncaughtExceptions(bool value)
		{
		}

		public static void SetLogLevel(LogLevel level)
		{
		}

		public static void OnPageView()
		{
		}
	}
}
