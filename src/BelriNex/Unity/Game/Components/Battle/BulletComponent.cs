/*
 * Moves a pooled bullet model from a start point to a target along the given trajectory, timed in
 * battle ticks, through MoverTransform. Update feeds the mover the current tick plus its
 * fractional progress. When the mover finishes, OnDone may spawn an impact effect (subject to
 * mass-effect throttling), hides the model or starts its smooth particle fade, and can shake the
 * camera. The container may be removed once the mover is done, Death is set and any particles have
 * ended; Destroy returns the model to the battle pool.
 */
using System;
using BelriNex.Model.Battle;
using BelriNex.Unity.Game.Audio;
using BelriNex.Unity.Game.Ui.Battle;
using Unity.Utils;
using Unity.Utils.Animations;
using UnityEngine;

namespace BelriNex.Unity.Game.Components.Battle {
    public class BulletComponent : IDestroyableComponent, IUpdatableComponent, IShowDeath {
        /// <summary>
        /// This optional component is found on the model; when present, the bullet is not removed
        /// until it reports Done.
        /// </summary>
        private readonly ISmothHideAnimation _waitParticles;
        private readonly Model.Battle.Battle _battle;

        private readonly MoverTransform _mover;
        private BattlePoolManager.Effect _effectAtTargetPos;
        private GameObject _model;
        private bool _particlesEnded;

        public BulletComponent(
            Model.Battle.Battle battle,
            GameObject model,
            Vector3 startPos, Vector3 targetPos, Quaternion startRotation,
            float pauseTick, float lengthTick,
            MoverTransform.MoverTrajectory trajectory,
            MoverTransform.MoverRotate rotate,
            MoverTransform.MoverTrajectory scale = null) {

            _battle = battle;
            _model = model;

            _waitParticles = _model.GetComponent<ISmothHideAnimation>();

            _mover = new MoverTransform(model.transform, Space.World, lengthTick, trajectory, rotate, scale);
            // The flight starts pauseTick after now; for example, at tick 10 with progress 0.5 and
            // pauseTick 2, it begins at 12.5.
            _mover.SetStart(battle.CurrentTick + Share.Tick.CurrentTickProgress + pauseTick, startPos, startRotation);
            _mover.SetTarget(targetPos);
            _mover.OnDone += OnDone;
            // With a pause, the model stays inactive until the mover raises OnStart, and the
            // handler is attached only in that case.
            if (pauseTick > 0) {
                model.SetActive(false);
                _mover.OnStart += OnStart;
            }
        }

        /// <summary>
        /// When set, the impact effect plays only if SkipMassEffect allows this id at the landing
        /// point.
        /// </summary>
        public String MassEffectId { get; set; }

        public bool ShakeCameraAtTarget { get; set; }

        public void AddEffectAtTargetPos(BattlePoolManager.Effect effectAtTargetPos) {
            _effectAtTargetPos = effectAtTargetPos;
        }

        public void SetTargetModel(Transform targetModel, Vector3 worldOffset) {
            _mover.SetTarget(targetModel, worldOffset, Vector3.zero);
        }

        public bool Death { get; set; }

        public bool NeedDestroyContainer {
            get {
                // All three conditions must hold; a model without particle fade needs only the
                // first two.
                return _mover.Done && Death && (_particlesEnded || _waitParticles == null);
            }
        }

        public void PrepareForBattle() {
        }

        public void Update() {
            if (_mover.Done) {
                // After arrival, the mover is no longer updated, and Update only checks whether
                // the particle fade has ended.
                if (!_particlesEnded && _waitParticles != null && _waitParticles.Done) {
                    _particlesEnded = true;
                }
                return;
            }
            _mover.Update(_battle.CurrentTick + Share.Tick.CurrentTickProgress);
        }

        public void Destroy() {
            if (_model != null) {
                Share.Pools.BattlePool.ReturnToPool(_model, false);
                _model = null;
            }
        }

        private void OnStart() {
            _model.SetActive(true);
        }

        private void OnDone() {
            if (PlayFinalEffect) {
                // The impact effect is placed at the mover's last position.
                var effect = Share.Pools.BattlePool.GetEffect(_effectAtTargetPos, 2);
                effect.transform.position = _mover.LastPos;

                _effectAtTargetPos.Play();
            }
            if (_waitParticles != null) {
                _waitParticles.Hide();
            }
            else {
                _model.SetActive(false);
            }

            if (ShakeCameraAtTarget) {
                Share.Graphics.Camera3D.Shake();
            }
        }

        private bool PlayFinalEffect {
            get {
                // Undefined means no impact effect at all; with no MassEffectId, throttling is not
                // consulted.
                return (_effectAtTargetPos != BattlePoolManager.Effect.Undefined && (String.IsNullOrEmpty(MassEffectId) || Share.Pools.BattlePool.SkipMassEffect.CanPlay(MassEffectId, _mover.LastPos))
                    );
            }
        }
    }
}
