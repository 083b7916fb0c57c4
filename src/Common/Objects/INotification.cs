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
}
