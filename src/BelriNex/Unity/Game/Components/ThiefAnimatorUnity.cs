/*
 * Animates stolen resources flying from a random point near a target to AnimDestPos.
 * AnimateTheftResource takes an object from a per-resource pool filled in Awake and records its
 * start time and position in _anims. Update then moves each object by linear interpolation until
 * AnimDuration has passed, and destroys it at the end. LocalEffect is switched on with a new
 * animation and off once the list is empty or HideAnimation cancels everything.
 */
using Common.Nexus;
using BelriNex.Model.Types;
using UnityEngine;
using static Unity.Utils.PoolManager;

namespace BelriNex.Unity.Game.Components
{
	public class ThiefAnimatorUnity : MonoBehaviour
	{
		public GameObject LocalEffect;
		public Transform AnimDestPos;
		public float AnimDuration = 1.0f;

		private System.Collections.Generic.List<OneAnim> _anims;
		private PoolOne[] _pool;

		private struct OneAnim
		{
			public PooledObject Obj;
			public float StartTime;
			public Vector3 StartPos;
		}

		public void AnimateTheftResource(ResourceId res, Vector3 worldPosTarget)
		{
			// Resources without a pool are ignored, as are all resources when Awake found no
			// battle pool.
			if (_pool == null || _pool[(int)res] == null)
				return;

			var startPos = worldPosTarget + UnityEngine.Random.onUnitSphere;
			if (Share.Pools.BattlePool.SkipMassEffect.CanPlay("Thief" + res, transform.position, 0.2f, 0.1f))
			{
				_anims.Add(new OneAnim
				{
					Obj = _pool[(int) res].GetPooledObject(),
					StartTime = Time.time,
					StartPos = startPos,
				});
				if (!LocalEffect.activeSelf && global::Unity.Utils.HdManager.Hd)
					LocalEffect.SetActive(true);
			}
			// Calling Update here positions the new object now rather than on the next frame.
			Update();
		}

		public void HideAnimation()
		{
			if (_anims == null || _anims.Count == 0)
				return;

			foreach (var oneAnim in _anims)
			{
				OneAnim a = oneAnim;
				a.Obj.Destroy();
			}
			_anims.Clear();
			LocalEffect.SetActive(false);
		}

		public void Awake()
		{
			_anims = new System.Collections.Generic.List<OneAnim>(8);
			if (Share.Pools != null && Share.Pools.BattlePool != null)
			{
				// Only Gold and Steam get pools; the other slots stay null and are skipped by
				// AnimateTheftResource.
				_pool = new PoolOne[EnumUtils.MapSize<ResourceId>()];
				_pool[(int)ResourceId.Gold] = Share.Pools.BattlePool.GetPool(BattlePoolManager.Effect.UnitTheftGold, 4);
				_pool[(int)ResourceId.Steam] = Share.Pools.BattlePool.GetPool(BattlePoolManager.Effect.UnitTheftSteam, 4);
			}
		}

		public void Update()
		{
			int i = _anims.Count;
			if (i > 0)
			{
				var posTarget = AnimDestPos.position;
				// Walking backwards means RemoveAt never shifts an element that has not been
				// visited yet.
				while (i-- > 0)
				{
					var step = _anims[i];
					// This is normalized progress: with AnimDuration 1 and 0.25 s elapsed, the
					// object sits a quarter of the way to the target.
					var time = (Time.time - step.StartTime) / AnimDuration;
					if (time >= 1f)
					{
						_anims.RemoveAt(i);
						step.Obj.Destroy();
					}
					else
					{
						step.Obj.Model.transform.position = Vector3.Lerp(step.StartPos, posTarget, time);
					}
				}
			}
			else if (LocalEffect.activeSelf)
			{
				LocalEffect.SetActive(false);
			}
		}
	}
}
