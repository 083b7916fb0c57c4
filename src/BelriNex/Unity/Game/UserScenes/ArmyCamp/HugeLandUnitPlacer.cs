/*
 * Supplies slot ids for huge land units from fixed tables, using the tight table when the land
 * placer is tight and the wide one otherwise. GetPlaceId gives a slot only while nothing is placed
 * and the first table slot is empty.
 */
namespace BelriNex.Unity.Game.UserScenes.ArmyCamp
{
	using UnityEngine;
	using System.Collections.Generic;
	using BelriNex.Unity.Game.Components;

	internal class HugeLandUnitPlacer : LandUnitPlacer
	{
		public HugeLandUnitPlacer(LandPlacer placer, int cols, int rows, float cellSize) : base (placer, cols, rows, cellSize, false) { }

		protected override UnitSize Size
		{
			get { return UnitSize.Huge; }
		}

		private static readonly int[][] WidePlaces = new int[][]
		{
			new[] { 17 },
			new[] { 0, 32 },
			new[] { 16, 3, 35 },
		};

		private static readonly int[][] TightPlaces = new[]
		{
			new[] { 31 },
			new[] { 0, 50 },
			new[] { 30, 4, 54 },
		};

		private int GetFirstPlaceId()
		{
			return GetPlaceIds(1)[0];
		}

		public override int GetNewPlaceId(int type)
		{
			var id = GetFirstPlaceId();
			return IsEmptyPlace(id) ? id : -1;
		}

		public override int GetPlaceId(int type, bool fill)
		{
			return Placed > 0 ? -1 : GetNewPlaceId(type);
		}

		public int[] GetPlaceIds(int cnt)
		{
			// Counts outside 1 to 3 log an error and yield that many zero slots, or an empty array
			// for zero or less.
			if (cnt <= 0 || cnt > 3)
			{
				Debug.LogErrorFormat("Wrong number of huge units: {0}", cnt);
				var res = new List<int>();
				for (int i = 0; i < cnt; i++)
				{
					res.Add(0);
				}
				return res.ToArray();
			}
			// Row cnt - 1 is used, so two units in a wide camp get slots 0 and 32.
			return Placer.Type != LandPlacerType.Tight ? WidePlaces[cnt - 1] : TightPlaces[cnt - 1];
		}

		protected override bool IsBorderPlace(int x, int y)
		{
			return false;
		}
	}
}
