/*
 * These tests step animation components frame by frame through FrameLoop.Step with fixed deltas
 * and compare positions and angles with curve values and rpm arithmetic, where 1 rpm is 6 degrees
 * a second. Each test builds its own GameObject and sets fields, some while the object is inactive
 * so that they are in place before it enables. It then steps, asserts and destroys the object.
 */
using BelriNex.Unity.Game.Components.Pve;
using Unity.Utils.Animations;
using UnityEngine;
using Xunit;

namespace Game.Tests.Unity
{
    public class AnimationsTests
    {
        [Fact]
        public void TransformAnimationMovesItsTargetAlongTheCurveThenIdlesAtTheStartPose()
        {
            var curves = ScriptableObject.CreateInstance<TransformAnimationCurves>();
            // The curve raises y linearly from 0 to 2 over one second.
            curves.PositionY = AnimationCurve.Linear(0f, 0f, 1f, 2f);
            var go = new GameObject("animated");
            go.transform.localPosition = new Vector3(1f, 5f, 0f);
            var animation = go.AddComponent<TransformAnimation>();
            animation.Curves = curves;
            animation.IdleDuration = 10f;

            // 25 × 0.02 s is 0.5 s, where the curve gives 1; added to the start y of 5, this gives
            // 6.
            for (var i = 0; i < 25; i++)
                FrameLoop.Step(0.02f);
            Assert.Equal(6f, go.transform.localPosition.y, 3);
            Assert.Equal(1f, go.transform.localPosition.x);

            // the frame a repeat ends shows the pose at t = 0, and idling keeps it
            for (var i = 0; i < 40; i++)
                FrameLoop.Step(0.02f);
            Assert.Equal(5f, go.transform.localPosition.y, 3);

            Object.DestroyImmediate(go);
        }

        [Fact]
        public void ExtraSpeedDoublesHowFastARotatorTurns()
        {
            var go = new GameObject("propeller");
            go.SetActive(false);
            var rotator = go.AddComponent<RotateAroundAxis>();
            rotator.RandomStartAngle = false;
            rotator.RotateOnlyWhenVisible = false;
            rotator.SpeedRpm = 1f;
            rotator.ExtraSpeedRpm = 2f;
            go.SetActive(true);
            // A zero step lets the component start before any time is counted.
            FrameLoop.Step(0f);

            FrameLoop.Step(0.25f);
            var normal = go.transform.localEulerAngles.y;
            ((IExtraSpeedRotateBehaviour)rotator).ExtraSpeed = true;
            FrameLoop.Step(0.25f);
            var fast = go.transform.localEulerAngles.y - normal;

            // 1 rpm for 0.25 s is 6 × 0.25 = 1.5 degrees; with ExtraSpeed on, 2 rpm gives 12 ×
            // 0.25 = 3, so ExtraSpeedRpm takes the place of SpeedRpm rather than adding to it.
            Assert.Equal(1.5f, normal, 2);
            Assert.Equal(3f, fast, 2);
            Object.DestroyImmediate(go);
        }

        [Fact]
        public void RotateBySpeedTurnsSixDegreesPerSecondPerRpm()
        {
            var go = new GameObject("wheel");
            var rotator = go.AddComponent<RotateBySpeed>();
            rotator.SpeedRpmMin = 2f;
            FrameLoop.Step(0f);
            var start = go.transform.localEulerAngles.y;

            FrameLoop.Step(0.25f);

            // standing still it turns at SpeedRpmMin: 2 rpm is 12 degrees a second
            Assert.Equal(3f, Mathf.DeltaAngle(start, go.transform.localEulerAngles.y), 2);
            Object.DestroyImmediate(go);
        }

        [Fact]
        public void SteamPlungerTurnsItsWheelSixDegreesPerSecondPerRpm()
        {
            var go = new GameObject("engine");
            var plunger = go.AddComponent<SteamPlungerController>();
            // The wheel is the root itself, with the rod and forcer placed at different depths
            // under it.
            plunger.Wheel = go.transform;
            plunger.Plunger = new GameObject("rod").transform;
            plunger.Forcer = new GameObject("forcer").transform;
            plunger.Plunger.SetParent(go.transform);
            plunger.Forcer.SetParent(go.transform);
            plunger.Plunger.localPosition = new Vector3(0f, 0f, 1f);
            plunger.Forcer.localPosition = new Vector3(0f, 0f, 5f);
            FrameLoop.Step(0f);
            var start = plunger.Wheel.localRotation;

            FrameLoop.Step(0.1f);

            // SpeedRpm 10 is 60 degrees a second
            Assert.Equal(6f, Quaternion.Angle(start, plunger.Wheel.localRotation), 2);
            Object.DestroyImmediate(go);
        }

        [Fact]
        public void AShipTurningAtFullRateSpinsItsPropellerAtPropellerMaxRpm()
        {
            var go = new GameObject("ship");
            go.SetActive(false);
            var ship = go.AddComponent<PveShipPropellers>();
            ship.ShipBody = new GameObject("body");
            ship.Propeller = new GameObject("propeller").transform;
            ship.ShipBody.transform.SetParent(go.transform);
            ship.Propeller.SetParent(go.transform);
            go.SetActive(true);
            FrameLoop.Step(0f);

            // 180 degrees a second of turning is full rate: 15 rpm is 90 degrees a second
            go.transform.Rotate(Vector3.up, 18f);
            FrameLoop.Step(0.1f);

            Assert.Equal(9f, Quaternion.Angle(Quaternion.identity, ship.Propeller.localRotation), 2);
            Object.DestroyImmediate(go);
        }
    }
}
