/*
 * Makes melee units bob in flight. While moving and away from the target, height rises toward
 * FlyHeight + 0.25 at 0.6 per second. At the top, or near the target, it falls back to FlyHeight
 * at 0.3 per second. Jump-wall height and a sine wiggle are added on top. Pitch tilts toward
 * Config.JetMaxPitchAngle while moving and levels out when near the target or standing still.
 * Random flourishes run every 4 to 7 s per unit, with a static 1 s gate shared across all melee
 * units.
 */
using System;
using BelriNex.Model.Battle;
using BelriNex.Model.Config;
using BelriNex.Unity.Game.Ui.Battle;
using UnityEngine;

namespace BelriNex.Unity.Game.Components.Battle
{
    public class UnitMeleePositionAndRotationComponent : UnitPositionAndRotationComponent
    {
        private float _nextFlyRandomTime;
        private static float _nextGlobalFlyRandomTime;

        /// <summary>
        /// Set at the top of a rise; it forces descent to FlyHeight even while the unit keeps
        /// moving.
        /// </summary>
        private bool _moveDown;
        private float _currentHeight;
        private readonly float _maxFlyHeight;
        private MeleeAnimatorUnity _animator;

        private const float MaxHeightDelta = 0.25f;
        private const float YoyoSpeedUp = 0.6f;
        private const float YoyoSpeedDown = 0.3f;

        public UnitMeleePositionAndRotationComponent(BattleScene scene, GameObject obj, IUnit unit)
            : base(scene, obj, unit)
        {
            _currentHeight = FlyHeight;
            _maxFlyHeight = FlyHeight + MaxHeightDelta;
            _nextFlyRandomTime = Time.time + UnityEngine.Random.Range(1f, 5f);
        }

        private MeleeAnimatorUnity UnityAnimator
        {
            get
            {
                if (_animator == null && ModelTransform != null && ModelTransform.childCount > 0)
                {
                    _animator = ModelTransform.GetComponentInChildren<MeleeAnimatorUnity>();
                }

                return _animator;
            }
        }

        protected override void UpdatePitch()
        {
            // The target pitch is 0 when near the target or when the position did not change since
            // the last step.
            Pitch = Mathf.MoveTowardsAngle(Pitch, Unit.NearTarget || Unit.PrevPosition == Unit.Position ? 0f : Config.JetMaxPitchAngle, Config.JetPitchSpeed * Time.deltaTime);
        }

        protected override Vector3 PatchHeight(Vector3 pos)
        {
            // Example: a full rise of 0.25 at 0.6/s takes about 0.42 s, and the fall at 0.3/s
            // takes about 0.83 s; a unit that stops mid-air keeps its height.
            if (Unit.NearTarget || _moveDown)
            {
                _currentHeight = Mathf.MoveTowards(_currentHeight, FlyHeight, YoyoSpeedDown*Time.deltaTime);
                if (_moveDown && _currentHeight <= FlyHeight)
                {
                    _moveDown = false;
                }
            }
            else if (Unit.PrevPosition != Unit.Position)
            {
                _currentHeight = Mathf.MoveTowards(_currentHeight, _maxFlyHeight, YoyoSpeedUp*Time.deltaTime);
                if (_currentHeight >= _maxFlyHeight)
                {
                    _moveDown = true;
                }
            }

            pos.y = _currentHeight + JumpWallHeight + Config.WiggleHeight*Mathf.Sin(_wiggleTime*1f);

            var now = Time.time;
            if (_nextFlyRandomTime <= now && _nextGlobalFlyRandomTime <= now)
            {
                _nextFlyRandomTime = now + UnityEngine.Random.Range(4f, 7f);

                // The per-unit timer resets even when no flourish runs; the shared gate moves only
                // after DoFlyRandom returns true.
                if (!Unit.NearTarget && UnityAnimator != null && UnityAnimator.DoFlyRandom())
                {
                    _nextGlobalFlyRandomTime = now + 1f;
                }
            }

            return pos;
        }
    }
}
