using System;
using Common.Net;
using Common.Nexus;
using Common.Objects;

namespace Client.Net
{
	/// <summary>
	/// Schedules notifications on the device when the context is local, otherwise through the
	/// server. One id per notification: its type in the top 8 bits, its own id below.
	/// </summary>
	public class NotificationService : INotificationService
	{
		private readonly ILogger _log;
		private readonly INotificationContext _context;
		private readonly IUserBase _user;

		public NotificationService(LogMaker.Factory logFactory, INotificationContext context, IUserBase user)
		{
			_log = LogMaker.GetClassLogger(logFactory, typeof(NotificationService));
			_context = context;
			_user = user;
		}

		public void Setup(NotificationData data)
		{
			_user.SetupNotification(data);
		}

		public void Schedule(INotification notification)
		{
			var text = _context.Render(notification);
			if (text == null)
			{
				_log.Warn("No text for notification {0}/{1}", notification.Type, notification.Id);
				return;
			}
			if (_context.Local)
				_context.Add(MakeId(notification), notification.Time, text);
			else
				_user.ScheduleNotification(MakeId(notification), notification.Time, text);
		}

		public void Cancel(INotification notification)
		{
			if (_context.Local)
				_context.Remove(MakeId(notification));
			else
				_user.CancelNotification(MakeId(notification));
		}

		private static int MakeId(INotification notification)
		{
			return (notification.Type << 24) | (notification.Id & 0xFFFFFF);
		}
	}
}
