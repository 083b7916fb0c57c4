using static Unity.Utils.PoolManager;
using Unity.Utils;
using BelriNex.Model.User;

namespace BelriNex.Unity.Game.Components
{
	public class TurretBowComponent : BuildingWithModeComponentBase, IUpdatableComponent
	{
		private ITurretComponent _turretComponent;
		private int _lastTargetId;

		public TurretBowComponent(IBuildingWithMode building, ObjectComponent modelComponent, ITurretComponent turretComponent)
			: base(building, modelComponent)
		{
			_turretComponent = turretComponent;
		}

		public void Update()
		{
			if(_turretComponent != null)
			{
				var targetId = _turretComponent.LastTargetId;
				if ((_lastTargetId == 0 && targetId > 0)
				    || (_lastTargetId > 0 && targetId == 0))
				{
					_lastTargetId = targetId;
					UpdateMode();
				}
			}
		}

		public override void UpdateMode()
		{
			if(_turretComponent != null
				&& ModelComponent != null && ModelComponent.Model != null
				&& Building != null && !Building.UnderConstruction)
			{
				var target = ModelComponent.Model.GetComponent<AnimWeaponBow>();
				if (target != null)
					target.Mode = _turretComponent.LastTargetId <= 0 ? Building.Mode : -1;
				else
#if !NO_UNITY
					UnityEngine.Debug.LogWarning("Undefined AnimWeaponBow at " + ModelComponent.Model.FullName(), ModelComponent.Model);
#endif
			}
		}
	}
}
