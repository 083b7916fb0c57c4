/*
 * Spawns EffectPrefab at this object's position and rotation each time the object starts or is
 * re-enabled. The instance comes from the pool chosen by PoolType when one exists and is
 * instantiated otherwise. DoInstantiate logs a missing prefab and asks that pool for a minimum
 * count of one.
 */
using Unity.Utils;
using Unity.Utils.Animations;
using UnityEngine;

namespace BelriNex.Unity.Game.Components.Pve
{
    public class PoolEffectOnEnable : InstantiateBase
    {
        public GameObject EffectPrefab;
        public WhatPoolUsing PoolType = WhatPoolUsing.Pve;
        /// <summary>
        /// Set in Start because Unity runs OnEnable before Start on first activation; without the
        /// flag, that first activation would play the effect twice.
        /// </summary>
        private bool _inited;

        public override GameObject PrefabLink { get { return EffectPrefab; } }

        public void Play()
        {
            GameObject effect = null;
            if (Share.Pools != null)
            {
                var manager = Share.Pools.GetPoolManager(PoolType);
                if(manager != null)
                    effect = manager.GetFromPool(EffectPrefab);
            }
            // Also covers a manager that returned no object.
            if (effect == null)
                effect = Instantiate(EffectPrefab);
            effect.transform.position = transform.position;
            effect.transform.rotation = transform.rotation;
        }

        public void Start()
        {
            _inited = true;
            Play();
        }

        public void OnEnable()
        {
            if (_inited)
            {
                Play();
            }
        }

        protected override void DoInstantiate()
        {
            if (!EffectPrefab)
            {
                Debug.LogError("Null BattleEffectOnEnable at " + gameObject.FullName(), gameObject);
                return;
            }
            if (Share.Pools != null)
            {
                var manager = Share.Pools.GetPoolManager(PoolType);
                if (manager != null)
                    manager.SetPoolMinCount(EffectPrefab, 1);
            }
        }
    }
}
