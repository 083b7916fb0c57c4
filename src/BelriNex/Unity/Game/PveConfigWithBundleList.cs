/*
 * A bundle-list config that also stores per-island PVE map prefab data, kept serialized but hidden
 * from the inspector.
 */
namespace BelriNex.Unity.Game
{
    using System;
    using BelriNex.Unity.Game.Components.Pve;
    using global::Unity.Bundles;
    using UnityEngine;

    public class PveConfigWithBundleList : ConfigWithBundleList
    {
        [HideInInspector]
        [SerializeField]
        public PveMapOneIslandPrefabConfig[] Islands;

        /// <summary>
        /// For each island: the prefab name, its cell coordinates, and the factory type, position
        /// and scale.
        /// </summary>
        [Serializable]
        public class PveMapOneIslandPrefabConfig
        {
            public string PrefabName;
            public PveMapIsland.PveCell[] Coords;
            public PveMapIsland.PveFactoryType FactoryType;
            public Vector3 FactoryPos;
            public Vector3 FactoryScale;
        }
    }
}
