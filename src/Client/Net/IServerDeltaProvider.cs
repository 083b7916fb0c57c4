using System;

namespace Client.Net
{
	public interface IServerDeltaProvider
	{
		/// <summary>
		/// Server time less local time.
		/// </summary>
		TimeSpan ServerDelta { get; }
	}
}
