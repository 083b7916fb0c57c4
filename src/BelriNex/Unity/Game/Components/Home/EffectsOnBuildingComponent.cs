/*
 * Registers a decoration building with an EffectsOnBuildingsController. It keeps the
 * EffectsOnBuildingScript from the building's current model, looked up again on every ModelUpdated
 * event, so PlayEffects uses the newest model.
 */
using BelriNex.Model.Config;
using BelriNex.Unity.Game.Ui.Home;
using Unity.Utils;
using UnityEngine;

namespace BelriNex.Unity.Game.Components.Home
{
	public class EffectsOnBuildingComponent : IDestroyableComponent
	{
		private ObjectComponent _modelComponent;
		private EffectsOnBuildingScript _effects;
		private Model.User.IBuilding _building;
		private EffectsOnBuildingsController _controller;

		public EffectsOnBuildingComponent(Model.User.IBuilding building, ObjectComponent modelCompoent, EffectsOnBuildingsController controller)
		{
			_building = building;
			_controller = controller;
			_controller.Add(this);

			_modelComponent = modelCompoent;
			_modelComponent.ModelUpdated += OnModelUpdated;
		}

		public static EffectsOnBuildingComponent Create(Model.User.IBuilding building, ObjectComponent modelComponent, EffectsOnBuildingsController controller)
		{
			// Callers get null for any non-decoration building.
			if(building.Description.SpecialType == SpecialBuilding.Decoration)
				return new EffectsOnBuildingComponent(building, modelComponent, controller);
			return null;
		}

		public void PlayEffects()
		{
			// Nothing plays until a model update has supplied a script.
			if (_effects != null)
				_effects.PlayEffects();
		}

		private void OnModelUpdated()
		{
			_effects = _modelComponent.Model.GetComponent<EffectsOnBuildingScript>();
		}

		public void Destroy()
		{
			if (_modelComponent != null)
			{
				_modelComponent.ModelUpdated -= OnModelUpdated;
				_modelComponent = null;
			}
		}
	}
}
