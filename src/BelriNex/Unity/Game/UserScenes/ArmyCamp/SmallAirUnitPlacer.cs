/*
 * Places up to twelve small air units in rows of slots, taking the next slot from a fill order
 * indexed by the placed count. A reorder keeps the existing unit types in their current sequence
 * and appends any default types not yet present. It then re-places each type's group one after
 * another.
 */
namespace BelriNex.Unity.Game.UserScenes.ArmyCamp
{
	using UnityEngine;
	using Game.Components;
	using System.Collections.Generic;

	internal class SmallAirUnitPlacer : AirUnitPlacer
	{
		public SmallAirUnitPlacer(CampPlacer camp, float cellSize) : base(camp, 12, cellSize) { }

		private static readonly int[] WideOrder = new[] { 3, 2, 1, 0, 4, 5, 6, 7, 8, 9, 10, 11 };
		private static readonly int[] TightOrder = new[] { 3, 2, 1, 0, 4, 5, 10, 11, 9, 8, 7, 6 };

		private static readonly List<int> TmpOrder = new List<int>(); 

		private int[] GetOrder(int placed)
		{
			return placed >= 11 ? TightOrder : WideOrder;
		} 

		public override void PlaceUnit(IUnitAtHome model, int id, bool inst)
		{
			// Slots 0-3 form the first row, 4-5 and 10-11 the middle row, and 6-9 the last. For
			// example, slot 5 gives row 1, z 1 and a position of 2.75 by 4.5 cells.
			int row, z;
			if (id < 4)
			{
				row = id;
				z = 0;
			} else if (id < 6)
			{
				row = id - 4;
				z = 1;
			} else if (id < 10)
			{
				row = id - 6;
				z = 2;
			} else if (id < 12)
			{
				row = id - 8;
				z = 1;
			}
			else
			{
				Debug.LogErrorFormat("Wrong small air units place: {0}", id);
				return;
			}
			var position = new Vector3((row * AirUnitsY + 0.25f) * CellSize, AirUnitsY, (z * 3 + 1.5f) * CellSize);
			model.SetPosition(Camp.Camp, Camp.BottomLeft + position, inst);
			Camp.UnitInfos[model.DescriptionId].Add(id, row, z);
			Models[id] = model;
			Camp.Units.Add(model);
			Placed++;
		}

		public override int GetNewPlaceId(int type)
		{
			var order = GetOrder(Placed);
			return order[Placed];
		}

		public override int GetPlaceId(int type, bool fill)
		{
			if (Placed == 10) return -1;

			bool found = false;
			var order = GetOrder(Placed);
			// A type may be added only if its units form the last run in the fill order. An empty
			// slot, or another type after it, returns -1, while a type not yet present gets the
			// next slot.
			for (int i = 0; i < Placed; i++)
			{
				var oi = order[i];
				if (Models[oi] == null) return -1;
				if (Models[oi].DescriptionId == type)
				{
					found = true;
				}
				else if (found)
				{
					return -1;
				}
			}
			return GetNewPlaceId(type);
		}

		private static readonly int[] DefaultOrder = new int[] { 18, 8, 6 };

		public override bool Reorder(IUnitAtHome model, bool inst)
		{
			TmpOrder.Clear();
			// Uses the count that includes the new model to pick the order the refill will follow.
			var wide = GetOrder(Placed + 1);
			for (int i = 0; i < Models.Length; i++)
			{
				var m = Models[wide[i]];
				if (m != null && !TmpOrder.Contains(m.DescriptionId))
				{
					TmpOrder.Add(m.DescriptionId);
				}
			}
			for (int i = 0; i < DefaultOrder.Length; i++)
			{
				if (!TmpOrder.Contains(DefaultOrder[i]))
				{
					TmpOrder.Add(DefaultOrder[i]);
				}
			}
			PrepareToReorder(model, ArmyCampUtils.IsSmallAir);
			Camp.UnitInfos[6].Clear();
			Camp.UnitInfos[8].Clear();
			Camp.UnitInfos[18].Clear();
			for (int i = 0; i < TmpOrder.Count; i++)
			{
				List<IUnitAtHome> list;
				if (Tmp.TryGetValue(TmpOrder[i], out list))
				{
					// Placed is read at call time and rises with each PlaceUnit, so the units take
					// successive slots.
					PlaceUnits(list, n => wide[Placed], inst);
				}
			}
			return true;
		}
	}
}
