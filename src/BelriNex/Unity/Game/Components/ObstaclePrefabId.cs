/*
 * Holds, for each obstacle description, the data used to name its bundle prefab. ToString groups
 * names by prefix into a folder-like path, and PrefabId builds the prefab id with an _Sd suffix
 * for the SD variant.
 */
using Unity.Bundles;

namespace BelriNex.Unity.Game.Components
{
    public class ObstaclePrefabId : PrefabIdForBundle
    {
        [System.Serializable]
        public class ObstacleInfo
        {
            public string DescriptionName;
            public int DescriptionId;
            public int Size;
            public bool SdVersion;

            public override string ToString()
            {
                // 'IslandRock' becomes 'Island/IslandRock'. 'PveIsland...' names do not start with
                // 'Island', so they reach their own branch. DescriptionName must not be null.
                if (DescriptionName.StartsWith("Island"))
                {
                    return "Island/" + DescriptionName;
                }
                if (DescriptionName.StartsWith("PveIsland"))
                {
                    return "PveIsland/" + DescriptionName;
                }
                if (DescriptionName.StartsWith("Runner"))
                {
                    return "Runner/" + DescriptionName;
                }
                return DescriptionName;
            }

            public string PrefabId()
            {
                // DescriptionName 'Tree' with SdVersion true gives 'obstacle_Tree_Sd'.
                return "obstacle_" + DescriptionName + (SdVersion ? "_Sd" : string.Empty);
            }
        }

        public ObstacleInfo[] Description;
    }
}
