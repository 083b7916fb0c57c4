/*
 * Throttles events by time and place: a new event is accepted only if the global pause has passed
 * since the last accepted one and no event accepted within the local pause lies within the local
 * distance.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Unity.GameEngine
{
    public class NearbyCheck
    {
        private struct EventTime
        {
            public Vector3 Position;
            public float Time;
        }

        private readonly List<EventTime> _events;
        private float _lastTime;

        public NearbyCheck(float localDistance, float localPause, float globalPause)
        {
            LocalDistance = localDistance;
            LocalPause = localPause;
            GlobalPause = globalPause;
            _events = new List<EventTime>(4);
        }

        public float LocalDistance { get; private set; }
        public float LocalPause { get; private set; }
        public float GlobalPause { get; private set; }

        public bool CanPlayEvent(Vector3 position)
        {
            var currentTime = Time.realtimeSinceStartup;
            // _lastTime starts at zero, so calls in the first GlobalPause seconds after startup
            // are rejected.
            if (currentTime - _lastTime < GlobalPause)
                return false;

            var breakTime = currentTime - LocalPause;

            var count = _events.Count;
            var sqrRadius = LocalDistance * LocalDistance;

            // Walks backwards so that RemoveAt skips no entries; expired events are pruned as they
            // are reached.
            while (count-- > 0)
            {
                var e = _events[count];
                if (e.Time < breakTime)
                {
                    _events.RemoveAt(count);
                    continue;
                }

                // Example: with distance 2 and local pause 5, an event at the origin at t=10
                // blocks one at (1,0,0) at t=12, but by t=16 it has expired and is removed.
                if ((e.Position - position).sqrMagnitude <= sqrRadius)
                {
                    return false;
                }
            }

            // Only accepted events are recorded and restart the global pause.
            _lastTime = currentTime;

            _events.Add(new EventTime
                {
                    Time = currentTime,
                    Position = position
                });

            return true;
        }
    }
}
