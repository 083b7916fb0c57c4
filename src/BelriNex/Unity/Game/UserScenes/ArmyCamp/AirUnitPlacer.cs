/*
 * Shared base for air-unit placers that keep units in a fixed array of numbered slots and count
 * how many are filled. A reorder runs in two steps. PrepareToReorder pulls the new model and every
 * matching camp unit into the shared Tmp dictionary, removes them from Camp.Units and empties the
 * slots. PlaceUnits then puts each unit back through a subclass's PlaceUnit, which re-adds it to
 * Camp.Units.
 */
namespace BelriNex.Unity.Game.UserScenes.ArmyCamp
{
	using UnityEngine;
	using System;
	using System.Collections.Generic;
	using BelriNex.Unity.Game.Components;

	internal abstract class AirUnitPlacer : UnitPlacer
	{
		public readonly IUnitAtHome[] Models;
		/// <summary>
		/// Holds the previous slot layout during a reorder, and only PrepareToReorder fills it.
		/// </summary>
		private readonly IUnitAtHome[] _tmpModels;

		private static readonly List<int> TmpIds = new List<int>();

		public int Placed;

		protected const float AirUnitsY = 2.5f;

		protected AirUnitPlacer(CampPlacer camp, int length, float cellSize) : base(camp, cellSize)
		{
			Models = new IUnitAtHome[length];
			_tmpModels = new IUnitAtHome[length];
		}

		protected static Dictionary<int, List<IUnitAtHome>> Tmp
		{
			get { return CampPlacer.Tmp; }
		}

		protected void PlaceUnits(List<IUnitAtHome> units, Func<int, int> getPlaceId, bool inst)
		{
			for (int i = 0; i < units.Count; i++)
			{
				var ni = getPlaceId(i);
				// A negative slot logs an error, and the unit is skipped and not re-added to
				// Camp.Units.
				if (ni >= 0)
				{
					Camp.SwapModels(units[i].DescriptionId, i, ni, Models, _tmpModels, inst);
					PlaceUnit(units[i], ni, inst);
				}
				else
				{
					Debug.LogErrorFormat("Wrong id to place air unit {0}, unit num {1}, type {2}, total num {3}", ni, i, units[i].DescriptionId, units.Count);
				}
			}
		}

		protected void PrepareToReorder(IUnitAtHome model, Func<int, bool> isTargetUnit)
		{
			Tmp.Clear();
			ArmyCampUtils.AddToDic(model, Tmp);
			TmpIds.Clear();
			for (int i = 0; i < Camp.Units.Count; i++)
			{
				if (isTargetUnit(Camp.Units[i].DescriptionId))
				{
					ArmyCampUtils.AddToDic(Camp.Units[i], Tmp);
					TmpIds.Add(i);
				}
			}
			// Removing from the highest index down keeps the stored lower indices valid.
			for (int i = TmpIds.Count - 1; i >= 0; i--)
			{
				Camp.Units.RemoveAt(TmpIds[i]);
			}
			for (int i = 0; i < Models.Length; i++)
			{
				_tmpModels[i] = Models[i];
				Models[i] = null;
			}
			Placed = 0;
		}

		public override bool RemoveUnit(IUnitAtHome model)
		{
			Placed--;
			return RemoveUnit(model, Models) >= 0;
		}

		public override void Clear()
		{
			Placed = 0;
			ArmyCampUtils.ClearUnitModels(Models);
		}

		internal override bool CanPlace(int type)
		{
			return Placed < Models.Length;
		}
	}
}
