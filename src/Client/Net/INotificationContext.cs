using System;
using Common.Objects;

namespace Client.Net
{
	/// <summary>
	/// The device's own notifications. When Local is false they are scheduled by the server instead.
	/// </summary>
	public interface INotificationContext
	{
		bool Local { get; }

		string Add(int id, DateTime when, string text);

		void Remove(int id);

		/// <summary>
		/// Text for the notification, or null when there is none to show.
		/// </summary>
		string Render(INotification notification);
	}
}
