/*
 * Adds a switch between the normal rotation speed and an extra one. The getter is true whenever
 * the current speed exactly equals ExtraSpeedRpm, including when SpeedRpm has that same value.
 */
using UnityEngine;

namespace Unity.Utils.Animations {
    public class UniformExtraSpeedRotateBehaviour : UniformRotateBehaviour, IExtraSpeedRotateBehaviour {
        public float ExtraSpeedRpm = 20;

        public bool ExtraSpeed {
            get { return _speed.Equals(ExtraSpeedRpm); }
            set { _speed = value ? ExtraSpeedRpm : SpeedRpm; }
        }
    }
}
