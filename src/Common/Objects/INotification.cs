using System;

namespace Common.Objects
{
    /// <summary>
    /// A local notification to schedule: its kind, an id within the kind, and when it fires.
    /// </summary>
    public interface INotification
    {
        int Type { get; }
        int Id { get; }
        DateTime Time { get; }
    }

    /// <summary>
    /// A notification that is only its kind and time; there is one of each kind.
    /// </summary>
    public struct SimpleNotification : INotification
    {
        private readonly int _type;
        private readonly DateTime _time;

        public SimpleNotification(Enum type, DateTime time)
        {
            _type = Convert.ToInt32(type);
            _time = time;
        }

        public int Type { get { return _type; } }
        public int Id { get { return _type; } }
        public DateTime Time { get { return _time; } }
    }
}
