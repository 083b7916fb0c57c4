/*
 * Turns a dying unit's model into a collapsing, spinning effect. The static entry point swaps each
 * child material whose shader name contains "building/" to a collapse shader, hides renderers with
 * any other shader, and joins the swapped renderers' bounds. It then attaches this component,
 * whose Init writes the bounds' center and a derived radius to those materials, spawns a pooled
 * trap effect at the center scaled by the radius, and calls Play on the explosion entry. Each
 * frame, Update pushes progress to the materials and rotates the object until the duration passes,
 * then deactivates the object.
 */
using System;
using System.Collections.Generic;
using BelriNex.Model.Battle;
using BelriNex.Model.Config;
using BelriNex.Unity.Game.Audio;
using Unity.Utils;
using Unity.Utils.Animations;
using UnityEngine;

namespace BelriNex.Unity.Game.Components.Battle
{
    public class TrapAirDirectEffect : MonoBehaviour
    {
        /// <summary>
        /// Seconds the collapse lasts; ShowAirDirectDeathEffect passes it to Init as the duration.
        /// </summary>
        private const float EffectDuration = 1.4f;

        private IList<Material> _animateMaterials;
        /// <summary>
        /// Time.time at Init; zero before Init and after Done, which keeps Update idle.
        /// </summary>
        private float _startTime;
        private float _duration;
        private Vector3 _center;

        #region Static methods

        /// <summary>
        /// Returns false in every case. A null or inactive model is left alone; a model with no
        /// "building/" renderer gets a warning and is deactivated instead of animated.
        /// </summary>
        public static bool ShowAirDirectDeathEffect(GameObject model, BattleUnit unit)
        {
            if (model != null && model.activeInHierarchy)
            {
                var materials = new List<Material>();
                var bounds = ChangeMaterials(model, materials);
                if (materials.Count > 0)
                {
                    var afterFx = model.AddComponent<TrapAirDirectEffect>();
                    afterFx.Init(materials, bounds, EffectDuration);
                }
                else
                {
                    Debug.LogWarning("Unit " + model + " has not Renderer", model);
                    model.SetActive(false);
                }
            }

            return false;
        }

        private static Bounds ChangeMaterials(GameObject model, List<Material> list)
        {
            var bounds = new Bounds();
            var boundsInited = false;
            foreach (var r in model.GetComponentsInChildren<Renderer>(false))
            {
                var material = r.material;
                var shaderName = material.shader.name.ToLowerInvariant();
                // The name is lowercased first, so "Building/..." also matches; names that also
                // contain "transparent" keep transparency through the transparent collapse shader.
                if (shaderName.Contains("building/"))
                {
                    material.shader = shaderName.Contains("transparent")
                        ? Share.PrefabLinks.UnitLinks.UnitCollapsingTransparent
                        : Share.PrefabLinks.UnitLinks.UnitCollapsingOpaque;
                    
                    list.Add(material);
                    // The first matching renderer's bounds replace the default empty Bounds at the
                    // origin instead of being joined with it.
                    if (!boundsInited)
                    {
                        boundsInited = true;
                        bounds = r.bounds;
                    }
                    else
                    {
                        Utils.JoinBounds(ref bounds, r.bounds);
                    }
                }
                else
                {
                    // Deactivating the renderer's GameObject also hides everything under it.
                    r.gameObject.SetActive(false);
                }
            }

            return bounds;
        }

        #endregion

        /// <summary>
        /// Radius example: extents (3, 4, 0) have magnitude 5, so radius = 5 / 1.2 ≈ 4.17.
        /// </summary>
        public void Init(IList<Material> animateMaterials, Bounds bounds, float duration)
        {
            var radius = bounds.extents.magnitude / 1.2f;
            
            _animateMaterials = animateMaterials;
            _startTime = Time.time;
            _duration = duration;
            _center = bounds.center;
            
            // Center goes in xyz and radius in w, so one vector per material carries both.
            var v = new Vector4(_center.x, _center.y, _center.z, radius);
            foreach (var material in _animateMaterials)
            {
                material.SetVector(ShaderConstants.MaterialCollapseCenterRadiusId, v);
            }

            var trapEffect = Share.Pools.BattlePool.GetTrapEffect(BulletType.TrapAirDirect);
            var effect = Share.Pools.BattlePool.GetEffect(trapEffect);
            effect.transform.position = _center;
            effect.transform.localScale = new Vector3(radius, radius, radius);
            // Called at once so the materials get progress 0 on the first frame.
            Update();

            BattlePoolManager.Effect.TrapAirDirectExplosion.Play();
        }

        public void Update()
        {
            if (_startTime > 0f)
            {
                // A zero or negative duration gives progress 1 and finishes on the first Update.
                // Example: duration 1.4 and 0.7 s elapsed give progress 0.5.
                var progress = _duration <= 0f ? 1f : (Time.time - _startTime) / _duration;
                if (progress >= 1f)
                {
                    Done();
                }
                else
                {
                    foreach (var material in _animateMaterials)
                    {
                        material.SetFloat(ShaderConstants.MaterialCollapseProgressId, progress);
                    }

                    // Turn speed grows linearly from 0 to 360 degrees per second (180 at progress
                    // 0.5); the pivot sits 0.3 along x from the center, so the model swings rather
                    // than spinning in place.
                    transform.RotateAround(_center + new Vector3(0.3f, 0f, 0f), Vector3.up, Time.deltaTime * Mathf.Lerp(0f, 360f, progress));
                }
            }
        }

        private void Done()
        {
            // Zeroing the start time stops any further Update work.
            _startTime = 0f;
            gameObject.SetActive(false);
        }
    }
}
