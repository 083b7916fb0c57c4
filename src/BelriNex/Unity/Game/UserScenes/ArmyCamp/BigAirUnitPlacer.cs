/*
 * Places up to four big air units in a two-by-two grid, filling slots in the order 3, 2, 0, 1 as
 * the placed count grows. A reorder re-places every big air unit in that same order.
 */
namespace BelriNex.Unity.Game.UserScenes.ArmyCamp
{
	using UnityEngine;
	using Game.Components;
	using System.Collections.Generic;
	using System.Linq;

	internal class BigAirUnitPlacer : AirUnitPlacer
	{
		public BigAirUnitPlacer(CampPlacer camp, float cellSize) : base(camp, 4, cellSize) { }

		public override void PlaceUnit(IUnitAtHome model, int id, bool inst)
		{
			// Slots 2 and 3 go to the far row and odd slots to the right column. For example, slot
			// 3 gives x 6.5 and z 6 cells, and its column is stored as 6.
			var z = id / 2 != 0 ? 6 : 1;
			var x = id % 2 != 0 ? 6.5f : 1;
			var position = new Vector3(x * CellSize, AirUnitsY, z * CellSize);
			model.SetPosition(Camp.Camp, Camp.BottomLeft + position, inst);
			Camp.UnitInfos[model.DescriptionId].Add(id, (int)x, z);
			Models[id] = model;
			Camp.Units.Add(model);
			Placed++;
		}

		public override int GetNewPlaceId(int type)
		{
			return 3;
		}

		public override int GetPlaceId(int type, bool fill)
		{
			switch (Placed)
			{
				case 0:
					return 3;
				case 1:
					return 2;
				case 2:
					return 0;
				case 3:
					return 1;
				default:
					Debug.LogErrorFormat("Placed {0} big air units, camp units {1}", Placed, string.Join(", ", Camp.Units.Select(u => u.DescriptionId.ToString()).ToArray()));
					return 0;
			}
		}

		public override bool Reorder(IUnitAtHome model, bool inst)
		{
			PrepareToReorder(model, ArmyCampUtils.IsBigAir);
			Camp.UnitInfos[9].Clear();
			List<IUnitAtHome> list;
			if (Tmp.TryGetValue(9, out list))
			{
				// Each PlaceUnit raises Placed, so repeated calls walk the fill order.
				PlaceUnits(list, n => GetPlaceId(9, true), inst);
			}
			return true;
		}
	}
}
