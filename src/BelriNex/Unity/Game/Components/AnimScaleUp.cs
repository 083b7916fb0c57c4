/*
 * Grows an object from zero scale with an EaseOutBack curve, lasting Duration seconds after a
 * Delay. When done it switches itself off, unless RestartOnEnable is set; in that case re-enabling
 * the component plays it again.
 */
using UnityEngine;
using Unity.Utils;

namespace BelriNex.Unity.Game.Components {
    /// <summary>
    /// резиновая анимация увеличения в размере
    /// </summary>
    public class AnimScaleUp : MonoBehaviour {
        public Transform ScaledObject;
        public float Delay;
        public float Duration = 0.4f;
        public bool RestartOnEnable;

        private float _beginTime;
        private float _endTime;

        public static AnimScaleUp Create(GameObject obj) {
            // Reuses an existing component by restarting it. A newly added one restarts in Start,
            // because its _endTime of 0 is already past.
            var amc = obj.GetComponent<AnimScaleUp>();
            if (amc != null) {
                amc.Restart();
            } else {
                amc = obj.AddComponent<AnimScaleUp>();
            }
            return amc;
        }

        public void Restart() {
            enabled = true;
            if (ScaledObject == null) {
                ScaledObject = gameObject.transform;
            }
            _beginTime = Time.time + Delay;
            _endTime = _beginTime + Duration;
            ScaledObject.localScale = Vector3.zero;
        }

        public void Start() {
            if (Time.time > _endTime) {
                Restart();
            }
        }

        public void OnEnable() {
            if (RestartOnEnable) {
                // Restarts only after the previous run has ended, so re-enabling mid-animation
                // lets the current run continue.
                if (Time.time > _endTime) {
                    Restart();
                }
            }
        }

        public void Update() {
            if (_endTime > 0) {
                // InverseLerp clamps t to 0..1, so t stays 0 during Delay and is exactly 1 at the
                // end.
                var t = Mathf.InverseLerp(_beginTime, _endTime, Time.time);
                var s = EaseFuctions.EaseOutBack(t);
                ScaledObject.localScale = new Vector3(s, s, s);
                if (t >= 1) {
                    if (!RestartOnEnable) {
                        enabled = false;
                    }
                    // A zero end time stops Update and lets Start or OnEnable restart the
                    // animation later.
                    _endTime = 0;
                }
            }
        }
    }

}
