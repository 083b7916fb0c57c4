/*
 * Holds a user's notification state: a map from integer id to a long value, mine-full events
 * indexed by resource id, and one fake-defence event with its time. Every mutator marks the
 * Notifications block of the owning user as modified. Reads and `TryGetValue` leave that flag
 * alone.
 */
using System;
using System.Collections.Generic;
using Common.Nexus;
using BelriNex.Model.Types;

namespace BelriNex.Model.User
{
    public class Notifications
    {
        private readonly IUserContext _user;

        [Version(1, 0)] public IDictionary<int, long> Value = new Dictionary<int, long>();
        [Version(3, 0)] public MineFullEvent[] MineEvents;
        [Version(4, 0)] public long FakeDefenceEvent;
        [Version(5, 0)] public DateTime FakeDefenceTime;

        public Notifications(IUserContext user)
        {
            _user = user;
        }

        /// <summary>
        /// With the `Dictionary` the field starts with, reading an id that is not present throws;
        /// use `TryGetValue` when the id may be missing.
        /// </summary>
        public long this[int id]
        {
            get { return Value[id]; }
            set
            {
                Value[id] = value;
                Modified();
            }
        }

        public void Remove(int id)
        {
            Value.Remove(id);
            Modified();
        }

        /// <summary>
        /// Falls back to the default event when the array is null or too short for this resource
        /// id, so callers never index past its end.
        /// </summary>
        public MineFullEvent MineEvent(ResourceId res)
        {
            var i = (int) res;
            return MineEvents == null || MineEvents.Length <= i
                    ? default(MineFullEvent)
                    : MineEvents[i];
        }

        public void SetMineEvent(ResourceId res, MineFullEvent value)
        {
            ArrayUtils.SetAt(ref MineEvents, (int) res, value);
            Modified();
        }

        public void SetFakeDefenceEvent(long evt, DateTime time)
        {
            FakeDefenceEvent = evt;
            FakeDefenceTime = time;
            Modified();
        }

        private void Modified()
        {
            _user.SetModified(UserBlock.Notifications);
        }

        public bool TryGetValue(int id, out long evt)
        {
            return Value.TryGetValue(id, out evt);
        }
    }
}
