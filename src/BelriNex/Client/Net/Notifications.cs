using System;
using Common.Objects;
using BelriNex.Model.Types;
using BelriNex.Model.User;

namespace BelriNex.Client.Net
{
	/// <summary>
	/// One pending notification per type: the Id is always 0.
	/// </summary>
	public struct SimpleNotification : INotification
	{
		private readonly NotificationType _type;
		private readonly DateTime _time;

		public SimpleNotification(NotificationType type, DateTime time)
		{
			_type = type;
			_time = time;
		}

		public int Type { get { return (int) _type; } }
		public int Id { get { return 0; } }
		public DateTime Time { get { return _time; } }

		public override string ToString()
		{
			return string.Format("{{Type: {0}, Time: {1}}}", _type, _time);
		}
	}

	/// <summary>
	/// Research finished: the Id packs the weapon type in its high 16 bits and the weapon id in
	/// its low 16 bits, as NotificationUtils.Text reads it.
	/// </summary>
	public struct ResearchNotification : INotification
	{
		private readonly int _id;
		private readonly DateTime _time;

		public ResearchNotification(WeaponType type, int id, DateTime time)
		{
			_id = ((int) type << 16) | (id & 0xffff);
			_time = time;
		}

		public int Type { get { return (int) NotificationType.Research; } }
		public int Id { get { return _id; } }
		public DateTime Time { get { return _time; } }
	}

	/// <summary>
	/// All weapons of a type ready: the Id is the weapon type, so units and spells each have one.
	/// </summary>
	public struct WeaponReadyNotification : INotification
	{
		private readonly WeaponType _type;
		private readonly DateTime _time;

		public WeaponReadyNotification(WeaponType type, DateTime time)
		{
			_type = type;
			_time = time;
		}

		public int Type { get { return (int) NotificationType.WeaponReady; } }
		public int Id { get { return (int) _type; } }
		public DateTime Time { get { return _time; } }
	}
}
