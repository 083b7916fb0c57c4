/*
 * Computes frames per second over the last second. Each Tick writes the real time into a 1024-slot
 * ring, moves the tail past entries a second or more old, and divides the number of intervals kept
 * by their time span.
 */
using Common.Nexus;
using UnityEngine;
using UnityEngine.UI;

namespace Unity.GameEngine
{
    public class FpsCounter
    {
        int _head;
        int _tail;

        readonly float[] _times = new float[1024];

        public FpsCounter()
        {
        }

        public string Tick()
        {
            float time = Time.realtimeSinceStartup;
            _head = (_head + 1) % _times.Length;
            _times[_head] = time;

            while (time - _times[_tail] >= 1)
            {
                _tail = (_tail + 1) % _times.Length;
            }


            float dt = time - _times[_tail];
            if (dt >= 1e-5)
            {
                // Example: 60 intervals spanning 0.99 s give "60.6". Time spans under 1e-5 s, as
                // on the first tick, return "None".
                float fps = (_head - _tail + _times.Length) % _times.Length / dt;
                return fps.ToString("F1");
            }

            return "None";
        }
    }
}
