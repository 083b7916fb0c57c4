/*
 * Maps building and obstacle descriptions to prefab id strings for a bundle config. Each public
 * lookup or add method first builds a dictionary once from the serialized info arrays, keyed by a
 * packed integer. Later adds and direct links write into that same dictionary, and the last write
 * for a key wins. Building lookups fall back to lower levels, and obstacle lookups fall back from
 * SD to HD. The dictionary and its flag are not serialized, so each loaded instance rebuilds them
 * on first use.
 */
using System.Collections.Generic;
using BelriNex.Unity.Game.Components;
using UnityEngine;

namespace BelriNex.Unity.Game
{
    public class ConfigBuildingsWithBundleList : global::Unity.Bundles.ConfigWithBundleList
    {
        [HideInInspector]
        public BuildingPrefabId.BuildingInfo[] AllBuildingsInfo;
        [HideInInspector]
        public ObstaclePrefabId.ObstacleInfo[] AllObstaclesInfo;

        //Temporary hash created and filled by this class, not stored.
        [System.NonSerialized]
        Dictionary<int, string> _cityObjectInfoToPrefabId;
        [System.NonSerialized]
        bool _createdHash;

        /// <summary>
        /// Key layout: bits 24-25 tag the kind (01 home building, 10 war building, 11 obstacle),
        /// bits 8-23 hold the description id, and bits 0-7 hold the level or the SD flag. The kinds
        /// stay apart only while descriptionId is below 65536 and level is below 256.
        /// </summary>
        const int BuildingHashHome = 1 << 24;
        const int BuildingHashWar  = 1 << 25;
        const int ObstacleHash     = 3 << 24;

        //
        // ConfigBuildingsWithBundleList functions.
        //
        public string GetBuildingPrefabId(int descriptionId, int level, bool forWar)
        {
            if (!_createdHash)
            {
                CreateHash();
            }
            string result;
            int hashId;
            // Probes the given level, then each lower level down to 1. For example, level 3 probes
            // 3, 2, 1; level 0 probes 0, then becomes 2 and is decremented to 1. A negative level
            // is probed once, and result stays null when no probe hits.
            do
            {
                hashId = GetBuildingHash(descriptionId, forWar, level);
                if (_cityObjectInfoToPrefabId.TryGetValue(hashId, out result))
                    break;
                if (level == 0)
                    level = 2;
                --level;
            }
            while (level > 0);
            return result;
        }
        public string GetObstaclePrefabId(int descriptionId, bool sdVersion)
        {
            if (!_createdHash)
            {
                CreateHash();
            }
            var hashId = GetObstacleHash(descriptionId, sdVersion);
            string result;
            if (_cityObjectInfoToPrefabId.TryGetValue(hashId, out result))
                return result;

            // When neither the SD key nor the HD key matches, the method returns null.
            if (sdVersion)  //Fallback to HD version.
            {
                if (_cityObjectInfoToPrefabId.TryGetValue(GetObstacleHash(descriptionId, false), out result))
                    return result;
            }
            return null;
        }
        public string AddBuildingPrefab(int descriptionId, int level, bool forWar, GameObject prefab)
        {
            if (!_createdHash)
            {
                CreateHash();
            }
            var info = new BuildingPrefabId.BuildingInfo
            {
                DescriptionId = descriptionId,
                ForWar = forWar,
                Level = level
            };
            // The key is packed from the info fields, while the stored value is the PrefabId
            // result, which also names the direct link.
            var prefabId = info.PrefabId();
            info.DescriptionName = prefabId;

            AddBuildingInfoToHash(info);
            AddDirectLink(prefab, prefabId);
            return prefabId;
        }
        public string AddObstaclegPrefab(int descriptionId, int size, GameObject prefab)
        {
            if (!_createdHash)
            {
                CreateHash();
            }
            // SdVersion is not set here, and the key uses only DescriptionId and SdVersion. Size
            // reaches the name but not the key, so different sizes of one description share a key
            // and the last one added wins.
            var info = new ObstaclePrefabId.ObstacleInfo
            {
                DescriptionName = descriptionId + "_sz" + size,
                DescriptionId = descriptionId,
                Size = size
            };
            var prefabId = info.PrefabId();
            info.DescriptionName = prefabId;

            AddObstacleInfoToHash(info);
            AddDirectLink(prefab, prefabId);
            return prefabId;
        }
        public void AddDirectLinks(IList<UnityEngine.Object> prefabs)
        {
            // The base links are added first, and the hash is filled from the serialized arrays
            // before the collected entries. As a result, collected entries replace serialized ones
            // that have the same key.
            base.AddDirectLinks(prefabs);
            if (!_createdHash)
            {
                CreateHash();
            }

            List<BuildingPrefabId.BuildingInfo> buildings;
            List<ObstaclePrefabId.ObstacleInfo> obstacles;
            CollectAllInfo(prefabs, out buildings, out obstacles);
            foreach (var buildingInfo in buildings)
            {
                AddBuildingInfoToHash(buildingInfo);
            }
            foreach (var obstacleInfo in obstacles)
            {
                AddObstacleInfoToHash(obstacleInfo);
            }
        }
        void CreateHash()
        {
            if (_createdHash)
            {
                return;
            }
            // The flag is set before filling, so CreateHash does its work only once per instance.
            _createdHash = true;
            // 256 is only the initial capacity; the dictionary grows as entries are added.
            _cityObjectInfoToPrefabId = new Dictionary<int, string>(256);
            foreach (var info in AllBuildingsInfo)
            {
                AddBuildingInfoToHash(info);
            }
            foreach (var info in AllObstaclesInfo)
            {
                AddObstacleInfoToHash(info);
            }
        }
        void AddBuildingInfoToHash(BuildingPrefabId.BuildingInfo info)
        {
            var hash = GetBuildingHash(info.DescriptionId, info.ForWar, info.Level);
            // Indexer assignment means a repeated key overwrites the earlier prefab id instead of
            // throwing.
            _cityObjectInfoToPrefabId[hash] = info.DescriptionName;
        }
        void AddObstacleInfoToHash(ObstaclePrefabId.ObstacleInfo info)
        {
            var hash = GetObstacleHash(info.DescriptionId, info.SdVersion);
            _cityObjectInfoToPrefabId[hash] = info.DescriptionName;
        }
        void CollectAllInfo(IList<UnityEngine.Object> prefabs, out List<BuildingPrefabId.BuildingInfo> buildings, out List<ObstaclePrefabId.ObstacleInfo> obstacles)
        {
            buildings = new List<BuildingPrefabId.BuildingInfo>();
            obstacles = new List<ObstaclePrefabId.ObstacleInfo>();
            if (prefabs != null)
            {
                foreach (var o in prefabs)
                {
                    // Null entries and objects that are not GameObjects are skipped.
                    var it = o as GameObject;
                    if (it == null)
                    {
                        continue;
                    }

                    var linkComp = it.GetComponent<BuildingPrefabId>();
                    if (linkComp != null)
                    {
                        if (string.IsNullOrEmpty(linkComp.PrefabId))
                        {
                            Debug.LogError("[BuildingLinks] Empty BuildingPrefabId at " + it, it);
                            // This continue skips the whole object, so its ObstaclePrefabId
                            // component is not read either.
                            continue;
                        }
                        if (linkComp.Description != null)
                        {
                            foreach (var buildingInfo in linkComp.Description)
                            {
                                // Each description entry becomes one info whose value is the
                                // component's PrefabId, so one prefab can answer for several
                                // description, level and side combinations.
                                buildings.Add(new BuildingPrefabId.BuildingInfo
                                {
                                    DescriptionName = linkComp.PrefabId,
                                    DescriptionId = buildingInfo.DescriptionId,
                                    Level = buildingInfo.Level,
                                    ForWar = buildingInfo.ForWar
                                });
                            }
                        }
                    }
                    
                    var obstacleComp = it.GetComponent<ObstaclePrefabId>();
                    if (obstacleComp != null)
                    {
                        if (string.IsNullOrEmpty(obstacleComp.PrefabId))
                        {
                            Debug.LogError("[BuildingLinks] Empty ObstaclePrefabId at " + it, it);
                            continue;
                        }
                        if (obstacleComp.Description != null)
                        {
                            foreach (var obstacleInfo in obstacleComp.Description)
                            {
                                obstacles.Add(new ObstaclePrefabId.ObstacleInfo
                                {
                                    DescriptionName = obstacleComp.PrefabId,
                                    DescriptionId = obstacleInfo.DescriptionId,
                                    Size = obstacleInfo.Size,
                                    SdVersion       = obstacleInfo.SdVersion
                                });
                            }
                        }                        
                    }
                }
            }
        }
        static int GetBuildingHash(int descriptionId, bool forWar, int level)
        {
            // For example, home building 5 at level 3 gives 16777216 | 1280 | 3 = 16778499; the
            // war key sets bit 25 instead of bit 24.
            return (forWar ? BuildingHashWar : BuildingHashHome) | (descriptionId << 8) | level;
        }
        static int GetObstacleHash(int descriptionId, bool sdVersion)
        {
            // For example, SD obstacle 5 gives 50331648 | 1280 | 1 = 50332929; the HD key differs
            // only in bit 0.
            return ObstacleHash | (descriptionId << 8) | (sdVersion ? 1 : 0);
        }
    }
}
