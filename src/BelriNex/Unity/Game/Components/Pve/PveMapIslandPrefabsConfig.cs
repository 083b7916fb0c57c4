/*
 * Loads the island prefabs listed in Islands from the Pve resources folder once any of their cells
 * is revealed on the map. The copies are parented under a container created beneath this object.
 * Each PveMapIsland found on a copy is passed to the callback from the latest UpdateIslands call.
 * The _created flags let each entry load at most once until Clear, which destroys the container
 * and resets the flags so islands can load again.
 */
using System;
using Common.Geometry;
using BelriNex.Model.Pve;
using Unity.Utils;
using UnityEngine;

namespace BelriNex.Unity.Game.Components.Pve
{
    public class PveMapIslandPrefabsConfig : MonoBehaviour
    {
        public PveMapOneIslandPrefabConfig[] Islands;

        private const string RecourcesPvePath = "Pve";
        private const string InslandsContainerName = "Inslands";

        //-------------

        private Action<PveMapIsland> _onIslandAdded;
        private Transform _islandsParent;
        private bool _inited;
        private bool[] _created;

        public void UpdateIslands(ResourcesLoader loader, PveMap map, Action<PveMapIsland> onIslandAdded)
        {
            _onIslandAdded = onIslandAdded;
            if (!_inited) Init();
            for (int i = 0; i < Islands.Length; i++)
            {
                var island = Islands[i];
                // Entries already requested are skipped. The flag is set before loading, so
                // repeated updates while a load is pending don't request it twice.
                if (_created[i]) continue;
                var visible = false;
                foreach (var coord in island.Coords)
                    if (map.Revealed(coord.X, coord.Y))
                    {
                        visible = true;
                        break;
                    }
                if (!visible) continue;
                _created[i] = true;
                loader.Load(RecourcesPvePath, island.PrefabName, OnLoaded);
            }
        }

        public void Clear()
        {
            if (_islandsParent != null)
            {
                Destroy(_islandsParent.gameObject);
                _islandsParent = null;
            }
            _created = null;
            _inited = false;
        }

        private void Init()
        {
            _inited = true;
            if (_created == null)
                _created = new bool[Islands.Length];
            if (_islandsParent == null)
            {
                var go = new GameObject(InslandsContainerName);
                _islandsParent = go.transform;
                _islandsParent.SetParent(gameObject.transform, false);
            }
        }

        private void OnLoaded(string prefabName, UnityEngine.Object prefab)
        {
            // Loads that finish after Clear, before the next Init, are dropped.
            if (!_inited) return;
            if (!(prefab is GameObject))
            {
                Debug.LogError("Error load prefab=" + prefabName);
                return;
            }

            var obj = (GameObject)Instantiate(prefab);
            // Passing true keeps the prefab's own world placement rather than offsetting it by the
            // container.
            obj.transform.SetParent(_islandsParent, true);
            var model = obj.GetComponent<PveMapIsland>();
            if (model == null)
                Debug.LogError("Undefined PveMapIsland at " + prefab, prefab);
            else if (_onIslandAdded != null)
                _onIslandAdded(model);
        }

        // ---

        [Serializable()]
        public class PveMapOneIslandPrefabConfig
        {
            public string PrefabName;
            public PveMapIsland.PveCell[] Coords;
        }
    }
}
