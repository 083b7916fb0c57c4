/*
 * Death effect that sends a unit model spiralling upward around a pivot: the killer's converted
 * position when there is one, otherwise the model's own position. Init randomizes the
 * accelerations and start angle and disables a child Animator, so the Animator does not drive the
 * model during the scripted motion. Update grows speed, angle and radius each frame, moves toward
 * a point on a widening, rising helix, and tumbles the object. Once the target height exceeds 20,
 * the object is deactivated if it has no mesh renderer or if that renderer is no longer visible.
 */
using System;
using BelriNex.Model.Battle;
using UnityEngine;

namespace BelriNex.Unity.Game.Components.Battle
{
    public class TrapMomentoMoreEffect : MonoBehaviour
    {
        /// <summary>
        /// _speed grows by about this much per second and is used directly as the per-frame
        /// MoveTowards step.
        /// </summary>
        public float SpeedAcc = 0.5f;
        public float RadiusAcc = 3f;
        public float RadiusToHeight = 2.4f;
        public float AngleAcc = 720f;
        public float XRotate = 300f;

        private Vector3 _rotatePivot;
        private float _radius;
        private float _radiusAcc;
        private float _angle;
        private float _speed;
        private float _speedAcc;

        private Transform _transform;
        private MeshRenderer _meshRenderer;

        #region Static methods

        /// <summary>
        /// Returns false in every case; a null or inactive model is left alone.
        /// </summary>
        public static bool ShowMomentoMoreDeathEffect(GameObject model, BattleUnit unit)
        {
            if (model != null && model.activeInHierarchy)
            {
                var effect = model.AddComponent<TrapMomentoMoreEffect>();
                effect.Init(unit != null && unit.Killer != null ? View.Model2View(unit.Killer.Position) : model.transform.position);
            }

            return false;
        }

        #endregion

        public void Init(Vector3 rotatePivot)
        {
            _transform = transform;
            DisableAnimator();

            _radius = 0f;
            // A random value between 80% and 100% of RadiusAcc: with the default 3, between 2.4
            // and 3 per second.
            _radiusAcc = RadiusAcc * 0.8f + RadiusAcc * 0.2f * UnityEngine.Random.value;
            _angle = UnityEngine.Random.Range(0f, 360f);
            _speed = 0f;
            _speedAcc = SpeedAcc * 0.8f + SpeedAcc * 0.2f * UnityEngine.Random.value;
            _rotatePivot = rotatePivot;
        }

        public void Update()
        {
            var deltaTime = Time.deltaTime;
            if (deltaTime <= 0f || _transform == null)
            {
                return;
            }

            _speed += _speedAcc * deltaTime;
            _angle += AngleAcc * deltaTime;
            _radius += _radiusAcc * deltaTime;

            // Height tracks radius, so the path climbs as it widens. With the default ratio 2.4,
            // height passes 20 at a radius of about 8.33, which takes about 2.8 to 3.5 s.
            var height = _radius * RadiusToHeight;
            var relPos = Quaternion.Euler(0f, _angle, 0f) * new Vector3(0f, height, _radius);
            var pos = _rotatePivot + relPos;
            // The step is not scaled by deltaTime, so later frames can cover more distance.
            _transform.position = Vector3.MoveTowards(_transform.position, pos, _speed);

            _transform.Rotate(Vector3.one, XRotate * deltaTime, Space.World);

            // Visibility is checked only above height 20; the renderer is looked up once and then
            // kept.
            if (height > 20f)
            {
                if (_meshRenderer == null)
                {
                    _meshRenderer = GetComponentInChildren<MeshRenderer>(false);
                    if (_meshRenderer == null)
                    {
                        StopAnimation();
                    }
                }
                else if (!_meshRenderer.isVisible)
                {
                    StopAnimation();
                }
            }
        }

        /// <summary>
        /// Disabling stops Update before the object is deactivated.
        /// </summary>
        private void StopAnimation()
        {
            enabled = false;
            gameObject.SetActive(false);
        }

        private void DisableAnimator()
        {
            var animator = GetComponentInChildren<Animator>();
            if (animator != null)
            {
                animator.enabled = false;
            }
        }
    }
}
