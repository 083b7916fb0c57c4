/*
 * Tracks frame rate and stalls for each numbered scene. Each Frame call feeds a FpsSceneData
 * created on demand, which measures the real time since the previous call. Pause, for one scene or
 * all of them, clears the scene's last timestamp so the gap across a pause is not counted.
 * GlobalPause also decides whether Frame records anything. InfoString formats every scene's
 * smoothed rate and stall frequencies.
 */
using Common.Nexus;
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Unity.GameEngine
{
    public class FpsAnalyzer
    {
        bool _paused;

        readonly Dictionary<int, FpsSceneData> _data = new Dictionary<int, FpsSceneData>();

        public FpsAnalyzer(bool paused)
        {
            _paused = paused;
        }

        public void Update()
        {
        }

        /// <summary>
        /// Does nothing while globally paused. Otherwise it creates the scene's data on that
        /// scene's first frame.
        /// </summary>
        public void Frame(int scene = 0)
        {
            if (_paused)
            {
                return;
            }

            if (!_data.ContainsKey(scene))
            {
                _data[scene] = new FpsSceneData();
            }

            _data[scene].Update();
        }

        public void Pause(int scene = 0)
        {
            if (_data.ContainsKey(scene))
            {
                _data[scene].Pause();
            }
        }

        /// <summary>
        /// Clears every scene's timestamp whether pausing or resuming, so the first frame after a
        /// resume only records a new time.
        /// </summary>
        public void GlobalPause(bool paused)
        {
            _paused = paused;
            foreach (var d in _data.Values)
            {
                d.Pause();
            }
        }

        public bool Lags()
        {
            return false;
        }

        public string InfoString()
        {
            var sb = new System.Text.StringBuilder();
            sb.Append('[');
            bool firstScene = true;
            foreach (int scene in _data.Keys)
            {
                FpsSceneData data = _data[scene];
                if (!firstScene)
                {
                    sb.Append(',');
                }

                firstScene = false;
                sb.Append(string.Format("[scene: {0}, fps: {1}, lags 1s freq={2}, lags 0.5s freq={3}, lags 0.2s freq={4}]",
                    scene, data.Fps, data.Lag1s, data.Lag05s, data.Lag02s));
            }

            sb.Append(']');
            return sb.ToString();
        }

        public FpsSceneData Data(int scene)
        {
            return _data.GetOrDefault(scene, null);
        }
    }

    public class FpsSceneData
    {
        float _lastTime;

        int _lags1S;
        int _lags05S;
        int _lags02S;

        int _pauses;
        int _frames;

        float _totalTime;

        public FpsSceneData()
        {
        }

        public float Fps{ get; private set; }

        /// <summary>
        /// Number of gaps over one second per second of measured time. The 0.1 floor keeps the
        /// division defined before any time builds up, and the 0.5 s and 0.2 s versions below work
        /// the same way.
        /// </summary>
        public float Lag1s
        {
            get
            {
                return _lags1S / Math.Max(0.1f, _totalTime);
            }
        }

        public float Lag05s
        {
            get
            {
                return _lags05S / Math.Max(0.1f, _totalTime);
            }
        }

        public float Lag02s
        {
            get
            {
                return _lags02S / Math.Max(0.1f, _totalTime);
            }
        }

        internal void Update()
        {
            float now = Time.realtimeSinceStartup;
            // A _lastTime of zero means there is no previous frame, so the first call, and the
            // first after Pause, only stores the timestamp.
            if (_lastTime != 0)
            {
                // Clamped to 1 ms so that 1/delta stays finite.
                float delta = Math.Max(0.001f, now - _lastTime);

                // The first measured gap seeds Fps directly and is not counted as a lag or added
                // to _totalTime.
                if (Fps == 0)
                {
                    Fps = 1 / delta;
                }
                else
                {
                    // One long gap can count in all three totals. Example: a 1.2 s gap increments
                    // each of them.
                    if (delta > 1.0f)
                    {
                        _lags1S++;
                    }

                    if (delta > 0.5f)
                    {
                        _lags05S++;
                    }

                    if (delta > 0.2f)
                    {
                        _lags02S++;
                    }

                    // The blend weight grows with measured time. Example: with c = 0.9, Fps 60 and
                    // a 0.02 s frame, the result is 54 + 5 = 59. After 20 s only 0.5% of each new
                    // frame counts.
                    float c = 0.9f;
                    if (_totalTime > 20)
                    {
                        c = 0.995f;
                    }
                    else if (_totalTime > 10)
                    {
                        c = 0.97f;
                    }
                    else if (_totalTime > 5)
                    {
                        c = 0.94f;
                    }

                    Fps = Fps * c + (1 - c) / delta;

                    _totalTime += delta;
                }
            }
            _lastTime = now;
            _frames++;
        }

        public int Frames
        {
            get
            {
                return _frames;
            }
        }

        public void Pause()
        {
            _pauses++;
            // Zeroing _lastTime makes the next Update skip the gap that spans the pause.
            _lastTime = 0;
        }
    }
}
