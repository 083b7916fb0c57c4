using System;
using Common.Net;
using Common.Nexus;
using LocalStorage;

namespace Client.Net
{
	/// <summary>
	/// What the host program gives the client: its queue, storage, logs and the connector.
	/// </summary>
	public interface IClientContextBase
	{
		event Action<IConnection> SendHandshake;

		string DeviceId { get; }

		void Enqueue(Action action, TimeSpan delay);

		/// <summary>
		/// Connects to the redirect address or, when it is null, to the configured endpoints. The
		/// callback gets the connection, its host and the server's first packet, or nulls once
		/// every endpoint has failed.
		/// </summary>
		void Connect(string redirect, Action<IConnection, string, byte[]> callback);

		IStorage CreateStorage();

		INotificationContext CreateNotificationContext();

		LogMaker.Factory CreateLogFactory();
	}
}
