/*
 * Spawns a copy of EffectPrefab at this transform's position and rotation on Start and on every
 * later enable. It takes the copy from the battle pool when one exists and calls Instantiate
 * otherwise. _inited stops the OnEnable that Unity runs before Start from playing twice.
 * DoInstantiate pre-warms the pool with one copy, or logs a missing prefab.
 */
using UnityEngine;
using Unity.Utils;
using Unity.Utils.Animations;

namespace BelriNex.Unity.Game.Components.Battle
{
	public class BattleEffectOnEnable : InstantiateBase
	{
		public GameObject EffectPrefab;

		private bool _inited;

		public override GameObject PrefabLink => EffectPrefab;

		public void Play()
		{
			GameObject gameObject = ((Share.Pools == null || Share.Pools.BattlePool == null) ? Object.Instantiate(EffectPrefab) : Share.Pools.BattlePool.GetFromPool(EffectPrefab, 1));
			gameObject.transform.position = base.transform.position;
			gameObject.transform.rotation = base.transform.rotation;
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
			if (EffectPrefab == null)
			{
				Debug.LogError("Null BattleEffectOnEnable at " + global::Unity.Utils.Utils.FullName(base.gameObject), base.gameObject);
			}
			else if (Share.Pools != null && Share.Pools.BattlePool != null)
			{
				Share.Pools.BattlePool.SetPoolMinCount(EffectPrefab, 1, null);
			}
		}
	}
}
