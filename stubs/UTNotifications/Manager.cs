// Stands in for the UTNotifications plugin (device push and local notifications): there is no
// device here, so notifications are only kept as scheduled, and no push registration id or
// click ever arrives.
using System;
using System.Collections.Generic;

namespace UTNotifications
{
	public class ReceivedNotification
	{
		public int id;
		public string title;
		public string text;
	}

	public class Manager
	{
		private static Manager _instance;
		private readonly Dictionary<int, ReceivedNotification> _scheduled = new Dictionary<int, ReceivedNotification>();

		public static Manager Instance { get { return _instance ?? (_instance = new Manager()); } }

		public event Action<string, string> OnSendRegistrationId;
		public event Action<ReceivedNotification> OnNotificationClicked;

		public bool Initialized { get; private set; }

		public bool Initialize(bool willHandleReceivedNotifications, int startId, bool incrementalId)
		{
			Initialized = true;
			return true;
		}

		public void ScheduleNotification(DateTime triggerDateTime, string title, string text, int id, IDictionary<string, string> userData, string notificationProfile)
		{
			_scheduled[id] = new ReceivedNotification { id = id, title = title, text = text };
		}

		public void CancelNotification(int id)
		{
			_scheduled.Remove(id);
		}

		public void HideAllNotifications()
		{
		}

		public IEnumerable<ReceivedNotification> Scheduled { get { return _scheduled.Values; } }
	}
}
