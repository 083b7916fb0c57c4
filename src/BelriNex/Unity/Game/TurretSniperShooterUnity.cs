/*
 * Turret shooter view that animates a reload after each shot. ShowFlash starts the reload and
 * records start and target rotations for up to three optional transforms. Update then interpolates
 * them over the base class's ReloadTime and snaps them to their targets once it elapses. Holder
 * steps around RotationAxis through ReloadPositions evenly spaced stops, Holder2 steps 90 degrees
 * about the up axis through four stops, and RotatedArrow is shown and swung from -90 degrees to
 * identity for the duration. Reloading relies on Start having run, since Start computes the step
 * angle and Holder's starting angle.
 */
#region Using Directives

using UnityEngine;

#endregion

namespace BelriNex.Unity.Game
{
    public class TurretSniperShooterUnity : BelriNex.Unity.Game.Components.ShoterRocketUnity
    {
        /// <summary>
        /// Number of evenly spaced holder stops; must be positive, since Start divides by it and
        /// StartReloading takes a modulo by it.
        /// </summary>
        public int ReloadPositions = 2;
        public Vector3 RotationAxis = Vector3.back;
        public Transform Holder;

        private int _currentPosition;
        /// <summary>
        /// Equals 360 / ReloadPositions: 2 positions give 180 degrees per shot, and 6 give 60.
        /// </summary>
        private float _angleBetweenBullets;
        private Quaternion _nextRotation;
        private Quaternion _startRotation;
        /// <summary>
        /// Non-zero means a reload animation is running; Update resets it to 0 when the animation
        /// ends.
        /// </summary>
        private float _stopReloadTime;
        private float _startReloadTime;
        /// <summary>
        /// Holder's local Z Euler angle at Start, added as an offset to every computed holder
        /// rotation.
        /// </summary>
        private float _startAngle;
        
        public Transform Holder2;
        private Quaternion _holder2StartRotation;
        private Quaternion _holder2NextRotation;
        private int _currentHolder2Position;
        private const float Holder2RotateAngle = 90f;
        private const int TotalHolder2Positions = 4;
        
        public Transform RotatedArrow;
        private readonly Quaternion _arrowStartRotation = Quaternion.AngleAxis(-90f, Vector3.up);
        private readonly Quaternion _arrowEndRotation = Quaternion.identity;

        public void Start()
        {
            _angleBetweenBullets = 360f / ReloadPositions;
            if (Holder != null)
            {
                _startAngle = Holder.localRotation.eulerAngles.z;
            }
            if (RotatedArrow != null)
            {
                RotatedArrow.gameObject.SetActive(false);
            }
        }

        public override float ShowFlash(BelriNex.Model.Battle.LiveBattleObject target = null)
        {
            StartReloading();
            return base.ShowFlash(target);
        }

        public void Update()
        {
            base.Update();
            if (_stopReloadTime > 0f)
            {
                // Once the reload time has passed, every transform is snapped to its exact target,
                // which covers frames that overshoot, and the arrow is hidden again.
                if (_stopReloadTime <= Time.time)
                {
                    if (Holder != null)
                    {
                        Holder.localRotation = _nextRotation;
                    }
                    if (Holder2 != null)
                    {
                        Holder2.localRotation = _holder2NextRotation;
                    }
                    if (RotatedArrow != null)
                    {
                        RotatedArrow.localRotation = _arrowEndRotation;
                        RotatedArrow.gameObject.SetActive(false);
                    }
                    _stopReloadTime = 0f;
                }
                else
                {
                    // Normalised progress: with a 2 s reload started at 10 s, t is 0.25 at 10.5 s.
                    // A ReloadTime of 0 never reaches this branch because the snap branch runs
                    // first, so the divisor is never zero here.
                    float t = (Time.time - _startReloadTime)/(_stopReloadTime - _startReloadTime);
                    if (Holder != null)
                    {
                        Holder.localRotation = Quaternion.Lerp(_startRotation, _nextRotation, t);
                    }
                    if (Holder2 != null)
                    {
                        Holder2.localRotation = Quaternion.Lerp(_holder2StartRotation, _holder2NextRotation, t);
                    }
                    if (RotatedArrow != null)
                    {
                        RotatedArrow.localRotation = Quaternion.Lerp(_arrowStartRotation, _arrowEndRotation, t);
                    }
                }
            }
        }

        private void StartReloading()
        {
            if (Holder != null)
            {
                // The start rotation is rebuilt from the position index rather than read from
                // Holder; a shot during a running reload restarts the animation from the next
                // computed stop. With 4 positions (90 degrees), start angle 0 and index 1, the
                // holder animates from 90 to 180 degrees and the index moves to 2; after index 3
                // it wraps to 0.
                _startRotation = Quaternion.AngleAxis(_currentPosition*_angleBetweenBullets + _startAngle,
                    RotationAxis);
                _nextRotation = _startRotation*Quaternion.AngleAxis(_angleBetweenBullets, RotationAxis);
                _currentPosition = (_currentPosition + 1)%ReloadPositions;
            }
            _startReloadTime = Time.time;
            // ReloadTime comes from the base shooter, and the same window drives all three
            // transforms.
            _stopReloadTime = _startReloadTime + ReloadTime;
            if (Holder2 != null)
            {
                // Holder2 steps a quarter turn about the up axis per shot, cycling through 0, 90,
                // 180 and 270 degrees as start angles.
                _holder2StartRotation = Quaternion.AngleAxis(_currentHolder2Position*Holder2RotateAngle, Vector3.up);
                _holder2NextRotation = _holder2StartRotation*Quaternion.AngleAxis(Holder2RotateAngle, Vector3.up);
                _currentHolder2Position = (_currentHolder2Position + 1)%TotalHolder2Positions;
            }
            if (RotatedArrow != null)
            {
                // The arrow is reset and shown at the start of each reload; Update hides it when
                // the reload ends.
                RotatedArrow.localRotation = _arrowStartRotation;
                RotatedArrow.gameObject.SetActive(true);
            }
        }
    }
}
