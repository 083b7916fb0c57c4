/*
 * Bobs a transform up and down by sampling a curve at real seconds since startup, so the motion
 * ignores time scale. Local x and z stay at zero.
 */
using UnityEngine;

namespace Unity.Utils.Animations {
    public class TutorialArrow3DAnimator : MonoBehaviour {
        public AnimationCurve Curve;

        public Transform TargetTransform;

        private Vector3 _position;

        public void Update() {
            _position.y = Curve.Evaluate(Time.realtimeSinceStartup);

            TargetTransform.localPosition = _position;
        }
    }
}
