/*
 * Base for per-building components that react to a building's mode. It subscribes to the model's
 * ModelUpdated event and calls the abstract UpdateMode on every update. Create picks the concrete
 * subclass by the building's special type.
 */
using BelriNex.Model.Battle;
using BelriNex.Model.Config;
using BelriNex.Model.User;
using BelriNex.Unity.Game.Components.Battle;
using BelriNex.Unity.Game.Components.Home;
using Unity.Utils;
using UnityEngine;

namespace BelriNex.Unity.Game.Components
{
    public abstract class BuildingWithModeComponentBase : IDestroyableComponent
	{
		protected readonly IBuildingWithMode Building;
		protected ObjectComponent ModelComponent;

		public BuildingWithModeComponentBase(IBuildingWithMode building, ObjectComponent modelComponent)
		{
			Building = building;
			ModelComponent = modelComponent;
			ModelComponent.ModelUpdated += OnModelUpdated;
			// This runs UpdateMode from the base constructor, before a subclass constructor body
			// has run, so overrides must not depend on fields that the subclass constructor sets.
			OnModelUpdated();
		}

		private void OnModelUpdated()
		{
			UpdateMode();
		}

		public virtual void Destroy()
		{
			// The null check makes a second Destroy call do nothing.
			if (ModelComponent != null)
			{
				ModelComponent.ModelUpdated -= OnModelUpdated;
				ModelComponent = null;
			}
		}

		/// <summary>
		/// Returns null for buildings that are not IBuildingWithMode or that are neither
		/// TurretAirSweeper nor TurretXBow. An air sweeper gets the battle variant only when it is
		/// a BattleBuilding.
		/// </summary>
		public static BuildingWithModeComponentBase Create(IBuilding building, ObjectComponent modelComponent, ITurretComponent turretComponent)
		{
			var withMode = building as IBuildingWithMode;
			if (withMode != null)
			{
				if (((IBuilding)building).Description.SpecialType == SpecialBuilding.TurretAirSweeper)
				{
                    return building is BattleBuilding ? (BuildingWithModeComponentBase)new AirSweeperBattleComponent((BattleBuilding)building, modelComponent) : new AirSweeperComponent(withMode, modelComponent);
				}

                if (((IBuilding)building).Description.SpecialType == SpecialBuilding.TurretXBow)
                {
                    return new TurretBowComponent((IBuildingWithMode)(building), modelComponent, turretComponent);
                }
			}

			return null;
		}

		public abstract void UpdateMode();
	}
}
