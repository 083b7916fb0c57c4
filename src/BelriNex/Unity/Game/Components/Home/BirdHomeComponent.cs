/*
 * Drives one bird model wandering over the home city; the owner must call Update every frame. The
 * bird starts at a random city position and height, steers toward targets supplied by
 * UnitsHomeAnimation, and banks in turns. Each new target re-rolls the height, speed and turn
 * rate. Hurt plays an animation, feathers and a sound. After HurtDelay, Update switches to a
 * fly-away burst, whose speed decays every frame until it drops below MaxSpeed; wandering then
 * resumes with a fresh target.
 */
using BelriNex.Model.Config;
using BelriNex.Unity.Game.Ui.Home;
using UnityEngine;
using Unity.Utils;
using BelriNex.Unity.Game.Audio;

namespace BelriNex.Unity.Game.Components.Home
{
    public class BirdHomeComponent : IUpdatableComponent
    {
        // ============================================================
        // === CONSTANT ===============================================
        // ============================================================

        private const float MaxSpeed = 1.8f;
        private const float MinSpeed = 1.4f;

        private const float MaxRotateSpeed = 15f;
        private const float MinRotateSpeed = 12f;

        private const float MinFlyHeight = 7f;
        private const float MaxFlyHeight = 11f;
        
        private const float Bank = 35;

        private const float HurtDelay = 0.45f;

        private const float FlyAwaySpeedMul = 7f;
        private const float FlyAwayBrakingCoeff = 0.99f;

        private const string SpeedMulParamName = "FlySpeedMul";
        /// <summary>
        /// _animator may be null. In that case Hurt does nothing and the speed-multiplier writes
        /// are skipped.
        /// </summary>
        private readonly UnityEngine.Transform _modelTransform;
        private readonly UnitsHomeAnimation _unitsHomeAnimation;
        private readonly UnityEngine.Animator _animator;

        // ============================================================
        // === FIELDS =================================================
        // ============================================================

        private Vector3 _targetPosition;

        /// <summary>
        /// _hurted covers the delay window after a hit, and _flyAway covers the braking phase that
        /// follows.
        /// </summary>
        private bool _hurted;
        private bool _flyAway;

        private float _nextTimeCanBeHurted;

        private float _currentSpeed;
        private float _currentRotateSpeed;

        // ============================================================
        // === CONSTRUCTOR ============================================
        // ============================================================

        public BirdHomeComponent(GameObject obj, UnitsHomeAnimation unitsAnimation)
        {
            _modelTransform = obj.transform;
            _unitsHomeAnimation = unitsAnimation;
            _animator = _modelTransform.GetComponentInChildren<Animator>();
            Init();
        }

        // ============================================================
        // === INT FUNCTIONS ==========================================
        // ============================================================
        
        public void Init()
        {
            // Init can be called again to respawn the bird at a new random spot and heading.
            _modelTransform.position = SetHeight(_unitsHomeAnimation.GetCityRandomPosition());
            _modelTransform.localRotation = Quaternion.AngleAxis(Random.Range(0, 360), Vector3.up);
            SetTargetPosition();
        }

        public void Update()
        {
            if (_hurted)
            {
                // During the delay, Update returns before the movement step, so the bird holds
                // still.
                if (Time.time < _nextTimeCanBeHurted)
                    return;

                _hurted = false;
                _flyAway = true;

                if (_animator != null)
                {
                    _animator.SetFloat(SpeedMulParamName, 3.5f);
                }

                // The burst starts at 1.8 × 7 = 12.6 units per second.
                _currentSpeed = MaxSpeed * FlyAwaySpeedMul;
            }

            var curDir = _modelTransform.forward;
            if (_flyAway)
            {
                // The decay is per frame. Going from 12.6 to below 1.8 at 0.99 per frame takes
                // about 194 frames, and the current forward direction is kept unchanged
                // throughout.
                _currentSpeed *= FlyAwayBrakingCoeff;
                if (_currentSpeed < MaxSpeed)
                {
                    _flyAway = false;

                    if (_animator != null)
                        _animator.SetFloat(SpeedMulParamName, 1f);

                    SetTargetPosition();
                }
            }
            else
            {
                // Estimation of the target direction
                var dir = _targetPosition - _modelTransform.position;
                // The normalized direction is taken before y is zeroed, so it keeps the vertical
                // part that later sets the climb or descent. The flattened dir drives the heading
                // and the arrival test.
                var normDir = dir.normalized;
                dir.y = 0;

                // A horizontal distance within about 0.22 units (0.05 squared) counts as arrival.
                // The new target takes effect next frame, and this frame still steers with the old
                // dir.
                if (dir.sqrMagnitude <= .05)
                {
                    SetTargetPosition();
                }

                var targetRotation = Quaternion.LookRotation(dir);

                // Banking over the Z axis inside turns
                var angleDif = targetRotation.eulerAngles.y - _modelTransform.rotation.eulerAngles.y;
                // Differences of the yaw Euler angles in degrees. Beyond ±1 degree, the target
                // gets a roll of Bank degrees, with the sign picking the side.
                if (angleDif > 1.0f)
                {
                    targetRotation *= Quaternion.Euler(0f, 0f, -Bank);
                }
                else if (angleDif < -1.0f)
                {
                    targetRotation *= Quaternion.Euler(0f, 0f, Bank);
                }

                // Turn
                _modelTransform.localRotation = Quaternion.RotateTowards(
                    _modelTransform.localRotation,
                    targetRotation,
                    _currentRotateSpeed*Time.deltaTime);

                // change cur dir
                curDir = _modelTransform.forward;
                // The horizontal movement follows the bird's facing, while y follows the target's
                // height. The vector is not renormalised, so climbing adds to the overall speed.
                curDir.y = normDir.y;
            }

            // Fly
            _modelTransform.position += curDir * _currentSpeed * Time.deltaTime;
        }

        public void Hurt()
        {
            // Hits are ignored while _hurted is set. During the fly-away phase it is already
            // cleared, so a new hit restarts the sequence.
            if (_animator != null && !_hurted)
            {
                _hurted = true;
                _animator.SetTrigger("Hurt");
                _nextTimeCanBeHurted = Time.time + HurtDelay;

                var featherPref = Share.PrefabLinks.BirdFeathersPrefab;
                if (featherPref != null)
                {
                    var pos = _modelTransform.position;
                    pos.y += 0.5f;
                    _unitsHomeAnimation.ShowEffectFromPool(featherPref, pos);
                }

                AudioSoundExt.Play(AudioSounds.BirdQuacking);
            }
        }

        private void SetTargetPosition()
        {
            // Picks the next target from the current position with a range of 20, and gives it a
            // new random height.
            _targetPosition = SetHeight(_unitsHomeAnimation.GetNextPositionForBird(_modelTransform.position, 20f));

            _currentSpeed = Random.Range(MinSpeed, MaxSpeed);
            _currentRotateSpeed = Random.Range(MinRotateSpeed, MaxRotateSpeed);
        }

        private Vector3 SetHeight(Vector3 pos)
        {
            pos.y = Random.Range(MinFlyHeight, MaxFlyHeight);
            return pos;
        }
    }
}
