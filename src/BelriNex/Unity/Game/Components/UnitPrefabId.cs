/*
 * Prefab id component for unit bundles that can also build the id string from description, level
 * and model type.
 */
using System;
using Unity.Bundles;
using UnityEngine;

namespace BelriNex.Unity.Game.Components
{
	public class UnitPrefabId : PrefabIdForBundle
	{
		public int DescriptionId;
		public int Level;
		public UnitLinks.ModelType ModelType;
		public Transform CameraPos;

		private static string ModelTypePrefix(UnitLinks.ModelType type)
		{
			switch (type)
			{
				case UnitLinks.ModelType.Common:
					return "unit_";
				case UnitLinks.ModelType.HighPoly:
					return "unit_HP_";
				case UnitLinks.ModelType.LowPoly:
					return "unit_LP_";
				default:
					throw new ArgumentOutOfRangeException("type", type, null);
			}
		}

		/// <summary>
		/// Description 7, level 3 and HighPoly give "unit_HP_7_3"; an unknown model type throws
		/// ArgumentOutOfRangeException.
		/// </summary>
		public static string GetPrefabId(int descriptionId, int level, UnitLinks.ModelType modelType)
		{
			return ModelTypePrefix(modelType) + descriptionId + "_" + level;
		}
	}
}
