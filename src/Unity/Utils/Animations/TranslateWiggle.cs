/*
 * Moves a transform back and forth along one local axis on a sine wave between MinPos and MaxPos,
 * leaving the other two coordinates alone. Start sets the first position even when the component
 * then disables itself. With RotateOnlyWhenVisible, Update runs only between Unity's visibility
 * callbacks.
 */
using System;
using UnityEngine;

namespace Unity.Utils.Animations {
    public class TranslateWiggle : MonoBehaviour {
        public Transform Target;

        public enum TranslateAxis {
            X,
            Y,
            Z
        }

        public TranslateAxis Axis = TranslateAxis.Y;
        public float MinPos = -1;
        public float MaxPos = 1;
        public float SpeedRpm = 4;
        public bool RandomStartPos = true;
        public bool RotateOnlyWhenVisible = true;

        private float _deltaAngleRad;
        private const float Pi2 = Mathf.PI * 2;

        public void Start() {
            if (Target == null) {
                Target = transform;
            }

            if (RandomStartPos) {
                _deltaAngleRad = UnityEngine.Random.value * Pi2;
            }

            UpdatePos();

            if (RotateOnlyWhenVisible) {
                enabled = false;
            }
        }

        public void Update() {
            // At 4 rpm one full cycle takes 15 s.
            _deltaAngleRad += Time.deltaTime * SpeedRpm * Pi2 / 60;

            // The loops wrap the phase into (-2π, 2π) even when one frame adds several turns.
            while (_deltaAngleRad >= Pi2) {
                _deltaAngleRad -= Pi2;
            }

            while (_deltaAngleRad <= -Pi2) {
                _deltaAngleRad += Pi2;
            }

            UpdatePos();
        }

        public void OnBecameVisible() {
            if (RotateOnlyWhenVisible) {
                enabled = true;
            }
        }

        public void OnBecameInvisible() {
            if (RotateOnlyWhenVisible) {
                enabled = false;
            }
        }

        private void UpdatePos() {
            Vector3 pos = Target.localPosition;
            // Maps sin from [-1, 1] onto [MinPos, MaxPos]. With the defaults of -1 and 1, phase 0
            // gives 0 and phase π/2 gives 1.
            float val = MinPos + (Mathf.Sin(_deltaAngleRad) + 1) * (MaxPos - MinPos) / 2;
            switch (Axis) {
                case TranslateAxis.X:
                    pos.x = val;
                    break;
                case TranslateAxis.Y:
                    pos.y = val;
                    break;
                case TranslateAxis.Z:
                    pos.z = val;
                    break;
                // Reached only for a value cast to TranslateAxis that is not X, Y or Z.
                default:
                    throw new ArgumentOutOfRangeException();
            }

            Target.localPosition = pos;
        }
    }
}
