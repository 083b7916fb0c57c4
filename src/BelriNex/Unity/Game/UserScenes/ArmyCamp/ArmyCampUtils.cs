/*
 * Classifies unit type ids into land or air and into small, big or huge groups, and gives each
 * type its capacity cost and grid footprint. It also holds the helpers the placers use to group
 * units by type and to pick which type to lay out first. Ids missing from a switch log a warning
 * and fall back to Small or to a cost of 0.
 */
using System;
using System.Collections.Generic;
using BelriNex.Model.User;
using BelriNex.Unity.Game.Components;
using UnityEngine;

namespace BelriNex.Unity.Game.UserScenes.ArmyCamp
{
	// ReSharper disable once InconsistentNaming
	public static class ArmyCampUtils
	{
		public const int FakeUnit = -1;
		public const int NoneUnit = 0;
		public const int BarbarianUnit = 1;
		public const int ArcherUnit = 2;
		public const int ThiefUnit = 4;
		public const int KamikadzeUnit = 5;
		public const int TitanUnit = 3;
		public const int GirocopterUnit = 7;
		public const int ZeppelinUnit = 6;
		public const int HealerUnit = 8;
		public const int DragonUnit = 9;
		public const int LeTank = 17;
		public const int BabyDragon = 18;

		/// <summary>
		/// Every type id, FakeUnit and NoneUnit included; CampPlacer makes one scratch list and one
		/// info object per entry.
		/// </summary>
		public static readonly int[] Units = { FakeUnit, NoneUnit, BarbarianUnit, ArcherUnit, ThiefUnit, KamikadzeUnit,
			TitanUnit, GirocopterUnit, ZeppelinUnit, HealerUnit, DragonUnit, LeTank, BabyDragon };

		/// <summary>
		/// Out slot shared by CheckUnitToReorder calls; it keeps the last list found.
		/// </summary>
		private static List<IUnitAtHome> _tmpList;

		public static bool IsLand(this int unit)
		{
			return IsSmallLand(unit) || IsBigLand(unit);
		}

		public static bool IsAir(int unit)
		{
			return IsSmallAir(unit) || IsBigAir(unit);
		}


		public static bool IsSmall(this int unit)
		{
			return IsSmallAir(unit) || IsSmallLand(unit);
		}

		public static bool IsBig(int unit)
		{
			return IsBigAir(unit) || IsBigLand(unit);
		}

		public static bool IsHuge(this int unit)
		{
			return unit == LeTank;
		}




		public static bool IsBigAir(int unit)
		{
			return unit == DragonUnit;
		}

		public static bool IsSmallAir(int unit)
		{
			return unit == ZeppelinUnit || unit == HealerUnit || unit == BabyDragon;
		}

		public static bool IsHugeLand(this int unit)
		{
			return unit == LeTank;
		}

		public static bool IsBigLand(this int unit)
		{
			// LeTank is listed here too, so IsLand and IsBig are true for it as well as IsHuge.
			return unit == TitanUnit || unit == GirocopterUnit || unit == LeTank;
		}

		public static bool IsSmallLand(this int unit)
		{
			return unit == BarbarianUnit || unit == ArcherUnit || unit == ThiefUnit || unit == KamikadzeUnit;
		}


		internal static UnitSize Size(this int unit)
		{
			switch (unit)
			{
				case BarbarianUnit:
				case ArcherUnit:
				case ThiefUnit:
				case KamikadzeUnit:
				case ZeppelinUnit:
				case HealerUnit:
				case BabyDragon:
					return BelriNex.Unity.Game.UserScenes.ArmyCamp.UnitSize.Small;
				case TitanUnit:
				case GirocopterUnit:
				case DragonUnit:
					return BelriNex.Unity.Game.UserScenes.ArmyCamp.UnitSize.Big;
				case LeTank:
					return BelriNex.Unity.Game.UserScenes.ArmyCamp.UnitSize.Huge;
			}
			Debug.LogWarningFormat("Unknown unit {0}", unit);
			return BelriNex.Unity.Game.UserScenes.ArmyCamp.UnitSize.Small;
		}


		/// <summary>
		/// Room a unit takes in a camp, used by ArmyCampManager.AddUnits to track what is left; an
		/// unknown id costs 0, so it always fits.
		/// </summary>
		public static int UnitSize(int unit)
		{
			switch (unit)
			{
				case BarbarianUnit:
				case ArcherUnit:
				case ThiefUnit:
					return 1;
				case KamikadzeUnit:
					return 2;
				case TitanUnit:
				case ZeppelinUnit:
					return 5;
				case GirocopterUnit:
					return 4;
				case HealerUnit:
					return 14;
				case DragonUnit:
					return 20;
				case LeTank:
					return 25;
				case BabyDragon:
					return 10;
			}
			Debug.LogWarningFormat("Unknown unit {0}", unit);
			return 0;
		}



		/// <summary>
		/// Appends the unit to its type's list, creating the list on first use; null units and
		/// FakeUnit placeholders are skipped.
		/// </summary>
		internal static void AddToDic(this IUnitAtHome unit, Dictionary<int, List<IUnitAtHome>> dic)
		{
			if (unit == null) return;
			var id = unit.DescriptionId;
			if (id == FakeUnit) return;
			if (!dic.ContainsKey(id))
				dic.Add(id, new List<IUnitAtHome> { unit });
			else
				dic[id].Add(unit);
		}


		/// <summary>
		/// Empties slots in place but keeps FakeUnit entries.
		/// </summary>
		internal static void ClearUnitModels(IUnitAtHome[] models)
		{
			for (var i = 0; i < models.Length; i++)
			{
				if (models[i] != null && models[i].DescriptionId != FakeUnit)
					models[i] = null;
			}
		}


		/// <summary>
		/// Only a strictly longer list replaces the current best, so on a tie the type checked
		/// first wins.
		/// </summary>
		private static void CheckUnitToReorder(Dictionary<int, List<IUnitAtHome>> units, int unit, ref int max, ref int best)
		{
			if (units.TryGetValue(unit, out _tmpList))
			{
				if (_tmpList.Count > max)
				{
					max = _tmpList.Count;
					best = unit;
				}
			}
		}


		/// <summary>
		/// Returns NoneUnit when there are no units and LeTank whenever one is present. Otherwise
		/// it returns the more numerous of Titan and Girocopter, and failing those the most
		/// numerous small land type. Returns 0, which is NoneUnit, when only other types such as
		/// air units are present.
		/// </summary>
		internal static int GetUnitToReorder(Dictionary<int, List<IUnitAtHome>> units)
		{
			if (units.Count == 0)
				return NoneUnit;
			if (units.ContainsKey(LeTank))
				return LeTank;

			var count = 0;
			var unit = 0;
			CheckUnitToReorder(units, TitanUnit, ref count, ref unit);
			CheckUnitToReorder(units, GirocopterUnit, ref count, ref unit);
			if (unit != 0)
				return unit;
			CheckUnitToReorder(units, BarbarianUnit, ref count, ref unit);
			CheckUnitToReorder(units, ArcherUnit, ref count, ref unit);
			CheckUnitToReorder(units, ThiefUnit, ref count, ref unit);
			CheckUnitToReorder(units, KamikadzeUnit, ref count, ref unit);
			return unit;
		}

		/// <summary>
		/// Cells a footprint covers, e.g. Huge is 5 × 5 = 25 on a Tight grid and 4 × 4 = 16
		/// otherwise.
		/// </summary>
		internal static int Places(this UnitSize size, LandPlacerType placerType)
		{
			int sizeX, sizeY;
			PlaceSize(size, placerType, out sizeX, out sizeY);
			return sizeX * sizeY;
		}

		internal static void PlaceSize(UnitSize size, LandPlacerType placerType, out int sizeX, out int sizeY)
		{
			switch (size)
			{
				case BelriNex.Unity.Game.UserScenes.ArmyCamp.UnitSize.Small:
					sizeX = sizeY = 1;
					break;
				case BelriNex.Unity.Game.UserScenes.ArmyCamp.UnitSize.Big:
					sizeX = sizeY = 2;
					break;
				case BelriNex.Unity.Game.UserScenes.ArmyCamp.UnitSize.Huge:
					if (placerType == LandPlacerType.Tight)
						sizeX = sizeY = 5;
					else
						sizeX = sizeY = 4;
					break;
				default:
					throw new ArgumentException();
			}
		}
	}
}
