/*
 * Shows an icon over a building model only while the building is finished and its Fill is Filled,
 * re-evaluated before every base update.
 */
using UnityEngine;
using BelriNex.Model.User;
using static Unity.Utils.PoolManager;

namespace BelriNex.Unity.Game.Components.Ui
{
	public class CrowdedComponent : Unity.Game.Ui.UiOverModel
	{
		private readonly Building _building;

		public CrowdedComponent(GameObject buildingModel, Building building, PooledObject icon)
			: base(buildingModel, icon)
		{
			_building = building;
		}

		public override void Update()
		{
			Enabled = !_building.UnderConstruction && _building.Fill == BuildingFill.Filled;
			base.Update();
		}
	}
}
