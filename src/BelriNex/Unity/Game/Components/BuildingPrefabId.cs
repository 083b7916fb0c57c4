/*
 * Describes which building variants a bundled prefab stands for, and builds two keys for each
 * variant: a slash path made from war or home, category, name and level, and a compact underscore
 * id.
 */
using System;
using Unity.Bundles;

namespace BelriNex.Unity.Game.Components
{
	public class BuildingPrefabId : PrefabIdForBundle
	{
		public BuildingInfo[] Description;

		[Serializable]
		public class BuildingInfo
		{
			public string DescriptionName;
			public int DescriptionId;
			public int Level;
			public bool ForWar;

			public override string ToString()
			{
				var type = string.Empty;

				if (DescriptionName.ToLowerInvariant().Contains("pve"))
				{
					type = "Pve/";
				}
				else if (DescriptionName == "Oasis" 
						 || DescriptionName == "Alcove" 
						 || DescriptionName == "Fountain" 
						 || DescriptionName == "FruitTree" 
						 || DescriptionName == "Statue" 
						 || DescriptionName == "Windmill_A" 
						 || DescriptionName == "Windmill_B")
				{
					type = "Decoration/";
				}

				// E.g. ForWar true, Fountain, Level 3 gives war/Decoration/Fountain/Level 3; names
				// containing pve in any letter case go under Pve/.
				return (ForWar ? "war/" : "home/") + type + DescriptionName + "/Level " + Level;
			}

			public string PrefabId()
			{
				// E.g. home, id 12, level 3 gives home_12_3.
				return (ForWar ? "war_" : "home_") + DescriptionId + "_" + Level;
			}
		}
	}
}
