/*
 * Lets an object advance its timers by a duration.
 */
using System;

namespace BelriNex.Model.User {
    public interface ISkipable {
        void SkipTime(TimeSpan duration);
    }
}
