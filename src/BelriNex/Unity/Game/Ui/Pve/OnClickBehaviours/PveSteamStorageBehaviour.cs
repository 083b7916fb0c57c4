/*
 * Switches the storage between a full and an empty material. Enabling marks it full at once; a
 * click marks it empty, spawns effects immediately and swaps in the empty material 0.2 s later
 * through a coroutine. Becoming full again stops that pending swap, so the full material stays.
 * The Filled setter acts only when the value changes.
 */
using System.Collections;
using Unity.Utils;
using UnityEngine;

namespace BelriNex.Unity.Game.Ui.Pve.OnClickBehaviours
{
    public class PveSteamStorageBehaviour : MonoBehaviour, IPveClickBehaviour
    {
        #region Fields
        public Renderer StorageRenderer;
        public Material EmptyMaterial;
        public Material FullMaterial;
        /// <summary>
        /// Local offsets matched by index with EffectsPrefabs; this array needs at least as many
        /// entries.
        /// </summary>
        public Vector3[] EffectsPositions;
        private bool _filled;
        public GameObject[] EffectsPrefabs;
        #endregion

        #region Main Logic
        private bool Filled
        {
            get { return _filled; }
            set
            {
                // Repeated clicks while the storage is empty do nothing, so the effects do not
                // stack.
                if (_filled != value)
                {
                    _filled = value;
                    if (!_filled)
                    {
                        StartCoroutine(DelayedUpdateMaterial(0.2f));
                        ShowEffects();
                    }
                    else
                    {
                        // Cancels a pending empty swap that would otherwise overwrite the full
                        // material.
                        StopAllCoroutines();
                        UpdateMaterial();
                    }
                }
            }
        }

        private IEnumerator DelayedUpdateMaterial(float delay)
        {
            yield return new WaitForSeconds(delay);
            UpdateMaterial();
        }

        private void UpdateMaterial()
        {
            if (StorageRenderer != null && FullMaterial != null && EmptyMaterial != null)
            {
                // Sets sharedMaterial, so the renderer keeps using the material asset rather than
                // a per-renderer copy.
                StorageRenderer.sharedMaterial = (!_filled) ? EmptyMaterial : FullMaterial;
            }
            else
            {
                // The same missing-reference message is logged as an error in debug builds and as
                // a warning otherwise.
                if (Share.IsDebug)
                {
                    Debug.LogError("[PVE] Null links at " + gameObject.FullName());
                }
                else
                {
                    Debug.LogWarning("[PVE] Null links at " + gameObject.FullName());
                }
            }
        }
        #endregion

        #region Impliment IPveClickBehaviour
        public void OnEnable()
        {
            // _filled starts false, so the first enable always applies the full material.
            Filled = true;
        }

        bool IPveClickBehaviour.enabled
        {
            get { return enabled; }
            set { enabled = value; }
        }

        public void Run(Collider targetCollider = null)
        {
            Filled = false;
        }

        private void ShowEffects()
        {
            if (EffectsPrefabs == null)
            {
                return;
            }
            var poolsExist = Share.Pools != null && Share.Pools.PvePool != null;
            for (var i = 0; i < EffectsPrefabs.Length; i++)
            {
                var effect = (!poolsExist) ?
                    Instantiate(EffectsPrefabs[i]) :
                    Share.Pools.PvePool.GetFromPool(EffectsPrefabs[i], 1);
                // The offsets are given in this object's local space and converted to world
                // positions.
                effect.transform.position = transform.TransformPoint(EffectsPositions[i]);
            }
        }
        #endregion
    }
}
