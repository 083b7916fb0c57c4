/*
 * Stores a mine-full event id and its time; Event carries a Version attribute.
 */
using System;
using Common.Nexus;

namespace BelriNex.Model.User {
    public struct MineFullEvent {
        [Version(1, 0)]
        public long Event;
        public DateTime Time;
    }
}
