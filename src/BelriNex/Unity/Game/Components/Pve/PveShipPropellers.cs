/*
 * Adds secondary motion to a PvE ship: the propeller spins from the ship's measured horizontal
 * speed and turn rate, the body bobs and tilts while idle, and the body scales in or out when
 * visibility changes. Update derives motion from how far the transform moved since the last frame,
 * so Reset re-takes that snapshot after the ship is placed instantly.
 */
using UnityEngine;

namespace BelriNex.Unity.Game.Components.Pve
{
    public class PveShipPropellers : MonoBehaviour
    {
        public GameObject ShipBody;

        public Transform Propeller;
        public float WiggleMaxZangle = 4f;
        public float WiggleMaxXangle = 6f;
        public float WiggleMaxDeltaY = 0.15f;
        public float MaxForwardXangle = 10f;
        public Vector3 PropellerAxis = Vector3.forward;
        public float PropellerMaxRpm = 15;
        public float PropellerMaxDeltaDistance = 1.0f;

        public bool WiggleOff { get; set; }

        private Transform _transform;
        private Vector3 _lastBodyPosition;
        private Quaternion _lastRotation;
        private Transform _bodyTransform;
        private float _lastSpeed;

        private bool _lastVisible = true;
        private float _scaleStartTime;
        private float _scaleDuration;

        public void Reset()
        {
            if (_transform == null)
            {
                _transform = transform;
            }

            if (_bodyTransform == null)
            {
                _bodyTransform = ShipBody.transform;
            }

            _lastBodyPosition = _bodyTransform.position;
            _lastRotation = _transform.localRotation;
            _lastSpeed = 0;
        }

        /// <summary>
        /// Ignored when visibility is unchanged. With a duration the body is hidden and Update
        /// scales it after the pause over duration seconds; without one the change is immediate at
        /// full scale.
        /// </summary>
        public void AnimateVisible(bool visible, float duration = 0, float pause = 0)
        {
            if (_lastVisible == visible) return;
            _lastVisible = visible;

            if (duration > 0)
            {
                _scaleStartTime = Time.time + pause;
                _scaleDuration = duration;
                ShipBody.SetActive(false);
            }
            else
            {
                ShipBody.SetActive(visible);
                ShipBody.transform.localScale = Vector3.one;
            }
        }

        public void Awake()
        {
            Reset();
        }

        public void Update()
        {
            // A non-zero start time marks a running scale animation. During the pause sct is held
            // at 0, so a showing body sits at scale 0.001 and a hiding one at full size.
            if (_scaleStartTime > 0)
            {
                var sct = (Time.time - _scaleStartTime)/_scaleDuration;
                if (sct >= 1f)
                {
                    _scaleStartTime = 0;
                    sct = 1f;
                    ShipBody.SetActive(_lastVisible);
                }
                else
                {
                    if (!ShipBody.activeSelf)
                    {
                        ShipBody.SetActive(true);
                    }

                    if (sct < 0)
                    {
                        sct = 0;
                    }
                }

                var sc = _lastVisible ? sct : 1 - sct;
                if (sc <= 0) sc = 0.001f;
                _bodyTransform.localScale = new Vector3(sc, sc, sc);
            }

            Vector3 pos = _transform.position;
            var deltaMove = pos - _lastBodyPosition;
            _lastBodyPosition = pos;

            var deltaRotate = Quaternion.Angle(_lastRotation, _transform.localRotation);
            _lastRotation = _transform.localRotation;

            // Horizontal speed per second, capped at PropellerMaxDeltaDistance, then smoothed: it
            // falls at 5 and rises at 3 times that value per second.
            var sp = Time.deltaTime > 0 ? Mathf.Clamp(Mathf.Sqrt(deltaMove.x*deltaMove.x + deltaMove.z*deltaMove.z)/Time.deltaTime, 0, PropellerMaxDeltaDistance) : 0;
            _lastSpeed = Mathf.MoveTowards(_lastSpeed, sp, PropellerMaxDeltaDistance*Time.deltaTime*(_lastSpeed > sp ? 5 : 3));
            var propSpeed = Mathf.Clamp01(_lastSpeed/PropellerMaxDeltaDistance);
            // Degrees per second over 180, so a 90°/s turn adds 0.5; Lerp clamps the sum to 1,
            // capping spin at PropellerMaxRpm.
            var percentRotate = Time.deltaTime > 0 ? deltaRotate/Time.deltaTime/180 : 0;
            var r = Mathf.Lerp(0, PropellerMaxRpm, propSpeed + percentRotate);
            // rpm × 6 is degrees per second: 15 rpm turns 90° per second.
            Propeller.Rotate(PropellerAxis, r*Time.deltaTime*6);

            if (WiggleOff)
            {
                _bodyTransform.localPosition = Vector3.zero;
                _bodyTransform.localRotation = Quaternion.identity;
            }
            else
            {
                var t = Time.time;
                // Wiggle fades as propSpeed rises; at full speed the body only pitches forward by
                // MaxForwardXangle. Sin-1 keeps the bob between -2×WiggleMaxDeltaY and 0.
                var wN = 1f - propSpeed;

                _bodyTransform.localPosition = new Vector3(0,
                    (Mathf.Sin(t*0.9f) - 1)*wN*WiggleMaxDeltaY, 0);

                _bodyTransform.localRotation = Quaternion.Euler(
                    Mathf.Sin(t*1.1f)*wN*WiggleMaxXangle - MaxForwardXangle*propSpeed,
                    0,
                    Mathf.Sin(t*1.5f)*wN*WiggleMaxZangle);
            }
        }
    }
}
