/*
 * Plays a unit's death on its model. DoDeath fires the configured animator trigger and/or bool,
 * stores the unit type and id, and starts the StartDeath coroutine when the object is active.
 * StartDeath waits PauseBeforeEnableDeathEffect, then shows the death submesh, takes an explosion
 * from the battle pool, creates the optional grave and plays the death sound. After a further
 * PauseBeforeHideModel it disables the animator, the mesh renderer and each direct child except
 * the death effect and the grave. Awake and DoPreRenderEffects collect materials and set pool
 * counts before any death happens.
 */
using UnityEngine;
using System.Collections;
using Unity.Utils;
using BelriNex.Model.Battle;
using Unity.GameEngine;
using Unity.Utils.Animations;

namespace BelriNex.Unity.Game.Components.Battle {
    public class BattleUnitDeath : MonoBehaviour, IBattlePrerender {
        public Animator Animator;
        public string DeathAnimTriggerName;
        public string DeathAnimBooleanName;
        public float PauseBeforeEnableDeathEffect;
        /// <summary>
        /// Measured from the moment the death effect is enabled, so with 0.5 and 0.2 the model is
        /// hidden 0.7 s after StartDeath begins.
        /// </summary>
        public float PauseBeforeHideModel = 0.2f;

        public GameObject DeathExplosionPrefab;
        public GameObject DeathEffectSubmesh;
        public GameObject GravePrefab;

        /// <summary>
        /// Kept so the hiding loop in StartDeath can leave the grave visible.
        /// </summary>
        private GameObject _graveModel;
        /// <summary>
        /// Stored by DoDeath and forwarded to the sound manager when the death effect starts.
        /// </summary>
        private int _unitType;
        private int _unitId;

        /// <summary>
        /// Passing withGrave false clears GravePrefab on this instance for good, so neither
        /// StartDeath nor later calls create a grave.
        /// </summary>
        public void DoDeath(bool withGrave, int unitType, int unitId) {
            if (!withGrave) {
                GravePrefab = null;
            }
            // Both animator parameters are optional; an empty name skips that parameter.
            if (Animator != null) {
                if (!string.IsNullOrEmpty(DeathAnimTriggerName)) {
                    Animator.SetTrigger(DeathAnimTriggerName);
                }
                if (!string.IsNullOrEmpty(DeathAnimBooleanName)) {
                    Animator.SetBool(DeathAnimBooleanName, true);
                }
            }
            _unitType = unitType;
            _unitId = unitId;
            // StartCoroutine needs an active object. When the object is inactive, only the
            // animator parameters take effect, and in the editor a warning is logged.
            if (gameObject.activeInHierarchy) {
                StartCoroutine(StartDeath());
            }
            else if (Application.isEditor) {
                UnityEngine.Debug.LogWarningFormat("Doing death for unit {0}, but script's gameObject is inactive in hierarchy", this.gameObject.FullName());
            }
        }

        /// <summary>
        /// The pool minimum is count capped at 50, so count 80 gives 50. Without a battle pool,
        /// only the explosion's materials are collected.
        /// </summary>
        public void DoPreRenderEffects(int count) {
            MaterialWarmUp.CollectMaterialsFromObject(GravePrefab);

            if (DeathExplosionPrefab != null) {
                if (Share.Pools.BattlePool != null) {
                    Share.Pools.BattlePool.SetPoolMinCount(DeathExplosionPrefab, Mathf.Min(count, 50));
                }
                else {
                    MaterialWarmUp.CollectMaterialsFromObject(DeathExplosionPrefab);
                }
            }
        }

        /// <summary>
        /// Hides the death submesh so it first appears when StartDeath enables it, then
        /// pre-instantiates it and collects the materials of its prefab link.
        /// </summary>
        public void Awake() {
            if (DeathEffectSubmesh != null) {
                if (DeathEffectSubmesh.activeSelf) {
                    DeathEffectSubmesh.SetActive(false);
                }
                var inst = InstantiateBase.PreInstantiate(DeathEffectSubmesh);
                if (inst != null) {
                    MaterialWarmUp.CollectMaterialsFromObject(inst.PrefabLink);
                }
            }
        }

        private IEnumerator StartDeath() {
            // Both deadlines are fixed when the coroutine starts; endTime2 is endTime plus
            // PauseBeforeHideModel.
            var endTime = Time.time + PauseBeforeEnableDeathEffect;
            var endTime2 = endTime + PauseBeforeHideModel;

            // Waits frame by frame until the first deadline passes.
            while (Time.time < endTime) {
                yield return null;
            }

            var trmf = transform;
            if (DeathEffectSubmesh != null) {
                DeathEffectSubmesh.SetActive(true);
            }
            if (DeathExplosionPrefab != null && Share.Pools.BattlePool != null) {
                // When the pool returns nothing, the explosion is skipped and the rest of the
                // sequence still runs.
                var fromPool = Share.Pools.BattlePool.GetFromPool(DeathExplosionPrefab, 4);
                if (fromPool != null) {
                    fromPool.transform.position = trmf.position;
                }
            }
            if (GravePrefab != null) {
                _graveModel = Instantiate(GravePrefab);
                _graveModel.transform.SetParent(trmf, false);
                // The integer Random.Range excludes its maximum, so the grave's yaw is a whole
                // degree from -180 to 179.
                _graveModel.transform.localRotation = Quaternion.Euler(0, Random.Range(-180, 180), 0);
            }
            Share.SoundManager.PlayUnitDeathSound(_unitType, _unitId);
            while (Time.time < endTime2) {
                yield return null;
            }
            // Disabling the animator stops it from posing the model after it is hidden.
            if (Animator != null) {
                Animator.enabled = false;
            }

            var mr = GetComponent<MeshRenderer>();
            if (mr != null) {
                mr.enabled = false;
            }

            //skip deathEffect & grave
            Transform skipChild1 = null, skipChild2 = null;
            if (DeathEffectSubmesh != null) {
                skipChild1 = DeathEffectSubmesh.transform;
            }
            if (_graveModel != null) {
                skipChild2 = _graveModel.transform;
            }
            // Only direct children are deactivated; their own children are hidden through the
            // hierarchy.
            for (var i = trmf.childCount - 1; i >= 0; i--) {
                var child = trmf.GetChild(i);
                if (child == skipChild1 || child == skipChild2) {
                    continue;
                }
                child.gameObject.SetActive(false);
            }
            // Disables this behaviour once the sequence is finished.
            enabled = false;
        }
    }
}
