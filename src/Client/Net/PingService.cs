using System;

namespace Client.Net
{
	/// <summary>
	/// Keeps the round trip of the last acknowledged command.
	/// </summary>
	public class PingService
	{
		private TimeSpan _lastRoundTrip;

		/// <summary>
		/// A command sent at sent (UTC) has just been acknowledged.
		/// </summary>
		public void External(DateTime sent)
		{
			_lastRoundTrip = DateTime.UtcNow - sent;
		}

		public bool IsLagAbove(TimeSpan limit)
		{
			return _lastRoundTrip > limit;
		}
	}
}
