/*
 * Converts times between the local clock and the server's by adding or subtracting the provider's
 * ServerDelta.
 */
using System;

namespace Client.Net
{
	public static class ServerDeltaProviderUtils
	{
		public static DateTime LocalToServer(this IServerDeltaProvider provider, DateTime time)
		{
			// MinValue and MaxValue pass through unchanged as limits and are never shifted out of
			// range. With a delta of +2 hours, 10:00 local becomes 12:00 server.
			if (time == DateTime.MinValue || time == DateTime.MaxValue)
				return time;
			return time + provider.ServerDelta;
		}

		public static DateTime ServerToLocal(this IServerDeltaProvider provider, DateTime time)
		{
			if (time == DateTime.MinValue || time == DateTime.MaxValue)
				return time;
			return time - provider.ServerDelta;
		}
	}
}
