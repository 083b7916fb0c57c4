/*
 * Implements IStatisticClient without sending anything: session, scene, id and exception calls do
 * nothing, and LastActions returns null. The only state kept is LastEventTime, which every
 * SendEvent and SendRepeatingEvent overload sets to the current UTC time, so readers of it still
 * see when an event was last requested.
 */
using System;
using System.Collections.Generic;

namespace Unity.Statistics
{
	public class StatisticClientEmpty : IStatisticClient
	{
		/// <summary>
		/// Stored but not read anywhere here.
		/// </summary>
		public string TrackingId { get; set; }
		public DateTime LastEventTime { get; private set; }

		public void SessionStart(string appVersion, string deviceUniqueIdentifier, string language)
		{}

		public void SessionEnd()
		{}

		public void Split(string s)
		{}

		public void SendSystemStatistics()
		{}

		public void SetUserId(string id)
		{}

		public void SetDeviceId(string id)
		{}

		public void SendEvent(string action, bool withTime = true)
		{
			LastEventTime = DateTime.UtcNow;
		}

		public void SendEvent(string action, string param, string value, bool withTime = true)
		{
			LastEventTime = DateTime.UtcNow;
		}

		public void SendEvent(string action, Dictionary<string, string> param, bool withTime = true)
		{
			LastEventTime = DateTime.UtcNow;
		}

		public void SendRepeatingEvent(string action, Dictionary<string, string> param = null, bool withTime = true, bool withNum = true)
		{
			LastEventTime = DateTime.UtcNow;
		}

		public void SetScene(string sceneName)
		{}

		public void SendException(string errorId, string message)
		{}

		public IEnumerable<string> LastActions()
		{
			return null;
		}
	}
}
