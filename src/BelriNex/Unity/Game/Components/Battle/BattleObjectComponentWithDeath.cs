/*
 * Names its view "Type#Id". On the first Update without a model it requests one from the pool, and
 * _createdModel keeps that request to once. Every Update moves the root to the object's view
 * position. Destroy returns the model to the pool before base teardown, and spell deaths play a
 * sound.
 */
using BelriNex.Model.Battle;
using BelriNex.Unity.Game.Audio;
using UnityEngine;
using Unity.Utils;

namespace BelriNex.Unity.Game.Components.Battle
{
	public class BattleObjectComponentWithDeath : ObjectComponentWithDeath, IUpdatableComponent, IComponent
	{
		private readonly BattleObject _obj;

		private readonly PoolManager.PoolOne _pool;

		private bool _createdModel;

		public BattleObjectComponentWithDeath(BattleObject obj, PoolManager.PoolOne pool)
			: base(obj.Type + "#" + obj.Id, null)
		{
			_obj = obj;
			_pool = pool;
		}

		public void Update()
		{
			if (!_createdModel && base.Model == null && _pool != null)
			{
				_createdModel = true;
				SetModel(_pool.GetFromPool(0));
			}
			base.Root.transform.position = View.Model2View(_obj.Position);
		}

		protected override void AnimateDeath()
		{
			base.AnimateDeath();
			if (_obj.Type == BattleObjectType.Spell)
			{
				Share.SoundManager.PlaySpellDeathSound(_obj.Id);
			}
		}

		public override void Destroy()
		{
			if (_pool != null && base.Model != null)
			{
				_pool.ReturnToPool(base.Model, true);
			}
			base.Destroy();
		}
	}
}
