/*
 * An asset holding up to nine optional curves, one for each component of local position, scale and
 * rotation; any curve left null is skipped. The Has properties report whether a group has at least
 * one curve, which lets TransformAnimation skip the whole group.
 */
using UnityEngine;

namespace Unity.Utils.Animations {
    public class TransformAnimationCurves : ScriptableObject {
        [Header("Position")] public AnimationCurve PositionX;
        public AnimationCurve PositionY;
        public AnimationCurve PositionZ;

        [Header("Scale")] public AnimationCurve ScaleX;
        public AnimationCurve ScaleY;
        public AnimationCurve ScaleZ;

        [Header("Rotation")] public AnimationCurve RotationX;
        public AnimationCurve RotationY;
        public AnimationCurve RotationZ;

        public bool HasPositionCurve => PositionX != null || PositionY != null || PositionZ != null;
        public bool HasScaleCurve => ScaleX != null || ScaleY != null || ScaleZ != null;
        public bool HasRotationCurve => RotationX != null || RotationY != null || RotationZ != null;
    }
}
