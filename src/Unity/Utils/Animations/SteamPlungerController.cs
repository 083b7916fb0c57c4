/*
 * Animates a crank. A wheel turns at the inherited rotation speed, and a point on its rim moves
 * around a circle in the local y-z plane. The plunger and the forcer are both aimed at that point,
 * and the plunger is slid back so its far end sits on it.
 */
using UnityEngine;

namespace Unity.Utils.Animations {
    public class SteamPlungerController : UniformExtraSpeedRotateBehaviour {
        public Transform Wheel;
        public Transform Plunger;
        public Transform Forcer;
        public float PlungerLength;

        private Vector3 _anchorPoint;
        private float _radius;

        private float _angle;

        public void Start() {
            // The rim point starts at the plunger's tip, one PlungerLength along its local
            // forward. Its distance from the wheel centre becomes the crank radius.
            _anchorPoint = Plunger.localRotation * Vector3.forward * PlungerLength + Plunger.localPosition;
            _radius = (_anchorPoint - Wheel.localPosition).magnitude;
            _angle = Random.Range(-Mathf.PI, Mathf.PI);
        }

        public void Update() {
            // _speed is treated as rpm, and rpm * 6 gives degrees per second. 10 rpm is 60
            // deg/s.
            float deltaAngle = Time.deltaTime * _speed * 6 * Mathf.Deg2Rad;
            _angle += deltaAngle;

            float x = Mathf.Cos(_angle);
            float y = Mathf.Sin(_angle);
            // Atan2 returns the angle wrapped to (-π, π], so the wheel pose stays correct even
            // though _angle grows without bound.
            Wheel.localRotation = Quaternion.AngleAxis(Mathf.Atan2(y, x) * Mathf.Rad2Deg, Vector3.left);

            // Only y and z follow the circle, and x keeps the tip's starting value.
            _anchorPoint.z = Wheel.localPosition.z + _radius * x;
            _anchorPoint.y = Wheel.localPosition.y + _radius * y;

            Vector3 dir = _anchorPoint - Forcer.localPosition;
            var quat = Quaternion.LookRotation(dir);

            Plunger.localRotation = Forcer.localRotation = quat;

            Plunger.localPosition = _anchorPoint - Vector3.Normalize(dir) * PlungerLength;
        }
    }
}
