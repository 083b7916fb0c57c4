/*
 * Whenever a model is set, for example by the pooled model in the base Update, it pushes the outer
 * and inner radii into every IRadiusEffect on that model. It warns when the model has none and
 * skips a null model. The inner radius defaults to 0.
 */
using BelriNex.Model.Battle;
using UnityEngine;
using Unity.Utils;

namespace BelriNex.Unity.Game.Components.Battle
{
	public class BattleObjectComponentWithRadius : BattleObjectComponentWithDeath
	{
		private readonly float _radiusInner;

		private readonly float _radiusOuter;

		public BattleObjectComponentWithRadius(BattleObject obj, PoolManager.PoolOne pool, float radiusOuter, float radiusInner = 0f)
			: base(obj, pool)
		{
			_radiusInner = radiusInner;
			_radiusOuter = radiusOuter;
		}

		protected override void SetModel(GameObject model)
		{
			base.SetModel(model);
			UpdateRadius();
		}

		private void UpdateRadius()
		{
			if (!(base.Model == null))
			{
				IRadiusEffect[] components = base.Model.GetComponents<IRadiusEffect>();
				if (components != null && components.Length > 0)
				{
					IRadiusEffect[] array = components;
					foreach (IRadiusEffect radiusEffect in array)
					{
						radiusEffect.SetRadius(_radiusOuter, _radiusInner);
					}
				}
				else
				{
					Debug.LogWarning("Undefined IRadiusEffect at " + global::Unity.Utils.Utils.FullName(base.Model), base.Model);
				}
			}
		}
	}
}
