/*
 * Schedules and cancels notifications, each given as an INotification object.
 */
using Common.Objects;

namespace Client.Net
{
	public interface INotificationService
	{
		void Schedule(INotification notification);

		void Cancel(INotification notification);
	}
}
