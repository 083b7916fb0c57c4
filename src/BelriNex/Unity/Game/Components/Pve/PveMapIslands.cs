/*
 * Manages island prefabs taken from the shared PVE prefab links. UpdateIslands requests every
 * island that has a revealed cell, finished loads are queued, and a per-frame OnUpdate hook
 * instantiates queued prefabs within a time budget. Each instantiated island is indexed by every
 * cell it covers, so icon and factory lookups work by cell. Its visibility and destroyed state are
 * refreshed against the last map and the positions marked campaign done, and changes are reported
 * through the constructor's callback with the island's cells. Clear removes all instances and
 * bumps a counter that invalidates loads still in flight.
 */
using System.Collections.Generic;
using Common.Geometry;
using BelriNex.Model.Pve;
using Unity.GameEngine;
using Unity.Utils;
using UnityEngine;

namespace BelriNex.Unity.Game.Components.Pve
{
    public class PveMapIslands
    {
        public delegate void OnlandLoaded(Vector[] positions);

        public delegate void AddIslandName(Vector pos, string langSufficsIslandName, GameObject owner);

        private const string InslandsContainerName = "Islands";
        /// <summary>
        /// Seconds of real time that OnUpdate may spend instantiating queued prefabs in one frame.
        /// </summary>
        private const float MaxInstanceTime = 0.2f;

        private readonly Transform _islandsParent;
        private readonly OnlandLoaded _updateIconsAt;

        //----------------

        private List<Vector> _campaignDone;
        private List<PveMapIsland> _islands;
        private Dictionary<Vector, PveMapIsland> _islandsByPos;
        private bool[] _created;
        private PveMap _lastMap;
        private int _demoIndex;
        private bool _updateInited;
        private List<GameObject> _addPrefab;
        /// <summary>
        /// Generation counter captured by each load request; Clear increments it so callbacks from
        /// earlier requests are ignored.
        /// </summary>
        private int _clearCount;

        public PveMapIslands(Transform parent, OnlandLoaded updateIconsAt)
        {
            _updateIconsAt = updateIconsAt;
            var go = new GameObject(InslandsContainerName);
            _islandsParent = go.transform;
            _islandsParent.SetParent(parent, false);
        }

        public void UpdateIslands(PveMap map)
        {
            var links = Share.PrefabLinks.PveLinks;
            if (links == null)
            {
                Debug.LogError("[PVE] Undefined PveLinks");
                return;
            }
            _lastMap = map;
            var all = links.GetAllIslands();
            if (_created == null)
                _created = new bool[all.Length];
            for (int i = 0; i < all.Length; i++)
            {
                if (_created[i]) continue;
                var island = all[i];
                var visible = false;
                foreach (var coord in island.Coords)
                    if (map.Revealed(coord.X, coord.Y))
                    {
                        visible = true;
                        break;
                    }
                if (!visible) continue;
                _created[i] = true;
                // The OnUpdate hook is attached on the first island request, and only once per
                // instance.
                if (!_updateInited)
                {
                    _updateInited = true;
                    MonoBehaviourEvents.Instance.OnUpdate += OnUpdate;
                }
                var clearCount = _clearCount;
                links.LoadPrefab(island.PrefabName, (name, prefab) =>
                {
                    if (clearCount == _clearCount) OnLoaded(name, prefab);
                });
            }
            // Islands already instantiated are refreshed on every call, whether or not new ones
            // were requested.
            UpdateVisibleIslands();
        }

        /// <summary>
        /// Keeps positions unique. The stored set only affects an island at its next refresh,
        /// through UpdateIslands or when it is instantiated.
        /// </summary>
        public void SetCampaignDone(Vector pos, bool done)
        {
            if (_campaignDone == null)
                _campaignDone = new List<Vector>(32);
            if (done)
            {
                if (!_campaignDone.Contains(pos))
                    _campaignDone.Add(pos);
            }
            else
                _campaignDone.Remove(pos);
        }

        public GameObject FindBuildingForIconAt(Vector pos)
        {
            PveMapIsland model;
            if (_islandsByPos != null && _islandsByPos.TryGetValue(pos, out model))
                return model.GetObjectForIcon(pos);
            return null;
        }

        public PveMapIsland.PveFactoryType GetFactoryIdAt(Vector pos)
        {
            PveMapIsland model;
            if (_islandsByPos != null && _islandsByPos.TryGetValue(pos, out model))
                return model.FactoryId;
            return PveMapIsland.PveFactoryType.None;
        }

        public void Clear()
        {
            if (_islandsParent != null)
                _islandsParent.DestroyAllChildren();
            _clearCount++;
            if (_addPrefab != null)
                _addPrefab.Clear();
            _created = null;
            _islands = null;
            _lastMap = null;
            _campaignDone = null;
            _islandsByPos = null;
        }

        /// <summary>
        /// Advances before reading, so the first call returns index 1 when there are several
        /// islands. Past the end it wraps: with 3 islands, index 2 moves to 3 and resets to 0.
        /// </summary>
        public PveMapIsland GetNextDemoIsland()
        {
            _demoIndex++;
            if (_demoIndex < 0 || _demoIndex >= _islands.Count)
                _demoIndex = 0;
            return _islands[_demoIndex];
        }

        private void UpdateVisibleIslands()
        {
            if (_islands != null)
                for (int i = 0, n = _islands.Count; i < n; i++)
                    UpdateVisibleIsland(_islands[i], false);
        }

        private void UpdateVisibleIsland(PveMapIsland island, bool firstStart)
        {
            bool full, partial;
            var isChanged = island.UpdateVisible(_lastMap, out partial, out full);
            var isDestroyed = false;
            // A done position that maps to this island in the position index marks it destroyed.
            // If no such position exists, a destroyed island is restored to normal.
            if (_campaignDone != null && _islandsByPos != null)
                for (int i = 0; i < _campaignDone.Count; i++)
                {
                    var pos = _campaignDone[i];
                    PveMapIsland model;
                    if (_islandsByPos.TryGetValue(pos, out model) && island == model)
                    {
                        isDestroyed = true;
                        if (!island.Destroyed)
                        {
                            island.UpdateFactoryState(true);
                            isChanged = true;
                        }
                        break;
                    }
                }
            if (!isDestroyed && island.Destroyed)
            {
                island.UpdateFactoryState(false);
                isChanged = true;
            }
            // Newly instantiated copies start inactive and are switched on here after their
            // objects are set up.
            if (firstStart)
                island.gameObject.SetActive(true);
            if (isChanged || firstStart)
                _updateIconsAt(island.PVectors);
        }

        private void OnLoaded(string prefabName, UnityEngine.Object prefab)
        {
            // A null flag array means Clear ran since the request, so the result is dropped.
            if (_created == null) return;
            var go = prefab as GameObject;
            if (go == null)
            {
                Debug.LogError("[PVE] Error load island prefab=" + prefabName);
                return;
            }
            if (_addPrefab == null)
                _addPrefab = new List<GameObject>();
            _addPrefab.Add(go);
        }

        private void OnUpdate()
        {
            if (_addPrefab != null && _addPrefab.Count > 0)
            {
                var time = Time.realtimeSinceStartup;
                var allCount = _addPrefab.Count;
                // Time is checked before each instance, so at least one prefab is instantiated per
                // frame even if it takes longer than the budget.
                while (_addPrefab.Count > 0 && Time.realtimeSinceStartup - time < MaxInstanceTime)
                {
                    DoInstance(_addPrefab[0]);
                    _addPrefab.RemoveAt(0);
                }
                Debug.Log(
                    "[PVE] Instance " + (allCount - _addPrefab.Count)
                     + " islands, time=" + (Time.realtimeSinceStartup - time));
            }
        }

        private void DoInstance(GameObject prefab)
        {
            var isActive = prefab.activeSelf;
            // Deactivating the prefab makes the copy start inactive; the prefab's original active
            // state is put back afterwards.
            prefab.SetActive(false);
            var obj = Object.Instantiate(prefab, _islandsParent, true);
            var model = obj.GetComponent<PveMapIsland>();
            if (model == null)
                Debug.LogError("[PVE] Undefined PveMapIsland at " + prefab, prefab);
            else
            {
                if (_islands == null)
                    _islands = new List<PveMapIsland>(64);
                _islands.Add(model);
                if (_islandsByPos == null)
                    _islandsByPos = new Dictionary<Vector, PveMapIsland>();
                // For a shared cell, a later island overwrites an earlier one in the index.
                foreach (var pos in model.PVectors)
                    _islandsByPos[pos] = model;
                UpdateVisibleIsland(model, true);
            }
            prefab.SetActive(isActive);
        }
    }
}
