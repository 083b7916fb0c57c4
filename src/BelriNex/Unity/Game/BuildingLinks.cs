/*
 * Holds the scene's prefab references for islands, death effects, construction placeholders and
 * schematic markers, and resolves building and obstacle prefabs through the bundle catalog in
 * BundleObjectsList. Init passes the catalog its config together with the prefabs that live
 * outside bundles. A load call either answers the handler at once (with a temporary box prefab, a
 * default construction prefab or a cached combined construction) or hands the request to the
 * catalog, which calls back later. Combined constructions for the HQ and storages are built by
 * BuildingCompound once the finished building's prefab arrives; pending requests are matched by
 * prefab id in the shared _waitLoadingConstruction list. Clear and ClearUnused drop that list and
 * the cached combined constructions along with the catalog's contents.
 */
using System;
using System.Collections.Generic;
using BelriNex.Model.Config;
using UnityEngine;
using Unity.Bundles;
using Unity.Utils;
using Common.Geometry;

namespace BelriNex.Unity.Game {
    /// <summary>
    /// Класс, хранящий ссылки на все префабы в игре.
    /// Каждый префаб может быть или со ссылкой на Resources-папку, или из бандла.
    /// </summary>
    /// <remarks>
    /// Класс применяется не только для доступа к префабам построек, но и препятствиям.
    /// </remarks>
    public class BuildingLinks : MonoBehaviour {

        [Header("Наборы островов")]
	    public GameObject[] IslandSize2;
	    public GameObject[] IslandSize3;
	    public GameObject[] IslandSize4;
	    public GameObject[] IslandSize5;
	    public GameObject IslandAngar;

        [Header("Анимация смерти")]
        public ReplaceMaterial[] DeathIsland;
        public ReplaceMaterial[] RuinedBuilding;
        public GameObject[] DeathTrees;

        [Header("Островки для перемещения")]
        public GameObject MovingIslandSize2;
        public GameObject MovingIslandSize3;
        public GameObject MovingIslandSize4;
        public GameObject MovingIslandSize5;

        [Header("Островки в инфу")]
        public GameObject InfoIslandSize2;
        public GameObject InfoIslandSize3;
        public GameObject InfoIslandSize4;
        public GameObject InfoIslandSize5;
        public GameObject InfoIslandAngar;

        [Header("Для пока отсутствующих зданий")]
        public Material TempBuildingMaterial;

        /// <summary>
        /// Backing field for the BuildingCompound property, which creates the object on first
        /// access; read it through the property so it is never null.
        /// </summary>
        private BuildingCompound _buildingCompound;
        [Header("Стройка")]
        public GameObject DefConstraction2;
        public GameObject DefWarConstraction2;
        public GameObject DefConstraction3;
        public GameObject DefWarConstraction3;
        public GameObject DefConstraction4;
        public GameObject DefWarConstraction4;
        public GameObject DefConstraction5;
        public GameObject DefWarConstraction5;
        /// <summary>
        /// Holders and lightmaps for the combined constructions of widths 3 and 4.
        /// OnBuildingPrefabForCombinedConstruction uses them only when it has to create a new
        /// combined construction.
        /// </summary>
        public GameObject StorageConstraction3;
        public GameObject StorageWarConstraction3;
        public GameObject StorageConstraction4;
        public GameObject StorageWarConstraction4;
        public Texture StorageConstraction3Lightmap;
        public Texture StorageConstraction4Lightmap;
        public GameObject[] ConstructDoneEffects;

        [Header("Схематические изображения")]
        public GameObject ArrowPrefab;
        public GameObject EditorMoveBaseArrowPrefab;
        public GameObject EditorWallsArrowPrefab;
        public DamageRadius DamageRadiusInner;
        public DamageRadius[] DamageRadiusOuter;
        public DamageRadius DamageRadiusAirSweeper;
        public GameObject BoostEffect;

        [Header("Здания не попавшие в бандлы")]
        public GameObject[] BuildingsWithoutBundle;
        [Header("Препятствия не попавшие в бандлы")]
        public GameObject[] ObstaclesWithoutBundle;

        [Header("Объекты подгружаемые из bundle")]
        public ConfigBuildingsWithBundleList BundleObjectsList;


        private BuildingCompound BuildingCompound {
            get {
                // The compound is parented to this transform and receives TempBuildingMaterial,
                // which it uses for the temporary boxes that stand in for buildings missing from
                // the catalog.
                return _buildingCompound ?? (_buildingCompound = new BuildingCompound(this.transform, TempBuildingMaterial));
            }
        }

        public bool AllBundlesLoaded {
            get {
                // With no catalog assigned there is nothing to wait for, so this reports true.
                return BundleObjectsList == null || BundleObjectsList.Done;
            }
        }

        [Serializable]
        public class BuildingLink
        {
            public string Name;
            public GameObject HomePrefab;
            public GameObject WarPrefab;
	    }

        [Serializable]
        public class DamageRadius {
            public int Radius;
            public GameObject Prefab;
	    }
    
        [Serializable]
        public class BuildingShopSprite
        {
            public string NameId;
            public Sprite ShopSprite;
	    }


		/// <summary>
		/// Инициализирует каталоги префабов островов и зданий. 
		/// Предоставляет связь префабов построек, не лежащих в бандлах, с конфигом всех префабов
		/// </summary>
        public void Init(ConfigWithBundleLinks configWithoutBundles) {
            // Without a catalog Init does nothing, so every later lookup through BundleObjectsList
            // depends on the inspector having assigned one.
            if (BundleObjectsList != null) {
                BundleObjectsList.Init(configWithoutBundles);

                // Информируем что не входит в бандл.
                var links = new List<UnityEngine.Object>();
                foreach (var go in BuildingsWithoutBundle) {
                    links.Add(go);
                }

                foreach (var go in ObstaclesWithoutBundle) {
                    links.Add(go);
                }

                BundleObjectsList.AddDirectLinks(links);
            }
        }

        /// <summary>
        /// Сгенерировать id префаба для загрузки/проверки из бандла.
        /// </summary>
        public string GetBuildingPrefabId(BuildingDescription type, int level, BuildingDestination destination, int pveHqId = 0) {
            // War and WarConstruction count as war; Construction and WarConstruction are the
            // construction ids, so WarConstruction is both.
            bool forWar = destination == BuildingDestination.WarConstruction || destination == BuildingDestination.War;
            if (destination == BuildingDestination.Construction || destination == BuildingDestination.WarConstruction) {
                return GetConstructionPrefabId(type, level, forWar, pveHqId);
            }

            int descriptionId = type.DescriptionId;
            // The PVE HQ override applies only when pveHqId > 1 and the type is the HQ, so the
            // defaults 0 and 1 keep the type's own id. For example, pveHqId 7 with an HQ type
            // makes the catalog look up id 7.
            if (pveHqId > 1 && type.SpecialType == SpecialBuilding.Hq) {
                descriptionId = pveHqId;
            }
            return BundleObjectsList.GetBuildingPrefabId(descriptionId, level, forWar);
        }

        /// <summary>
        /// Загружает префаб для здания. Также загружает префаб для его стройки.
        /// </summary>
		/// <remarks>
		/// В случае если префаб отсутствует в каталоге (новые бандлы на дев-сервере) будит создан временный префаб с боксом островом.
        /// </remarks>
        public void LoadBuildingPrefab(BuildingDescription type, int level, BuildingDestination destination, ConfigWithBundleList.PrefabLoadedFromBundle handler, int pveHqId = 0) {
            int descriptionId = type.DescriptionId;
            if (pveHqId > 1 && type.SpecialType == SpecialBuilding.Hq) {
                descriptionId = pveHqId;
                if (Share.IsDebug) {
                    PveUtils.CheckCompanyHqCorrect(pveHqId);
                }
            }
            bool forWar = destination == BuildingDestination.WarConstruction || destination == BuildingDestination.War;
            int width = type.Width.ToInt();
            // The finished building's id is resolved before the branch because the combined
            // construction path also needs the finished building's prefab.
            var prefabId = BundleObjectsList.GetBuildingPrefabId(descriptionId, level, forWar);
            if (destination == BuildingDestination.Construction || destination == BuildingDestination.WarConstruction) {
                // Грузим стройку.

                GameObject prefab;
                var constructionPrefabId = GetConstructionPrefabId(type, level, forWar, pveHqId);
                // For HQ, gold storage and steam storage, a cached combined construction answers
                // the handler synchronously under the construction id.
                if (UseCombinedModel(type.SpecialType)) {
                    // Комбинированный вид стройки - штаб и хранилища
                    prefab = this.BuildingCompound.GetCombinedBuildingConstruction(descriptionId, level, forWar);
                    if (prefab != null) {
                        if (handler != null) {
                            handler(constructionPrefabId, prefab);
                        }
                        return;
                    }
                    // Грузим префаб здания.
                    if (!string.IsNullOrEmpty(prefabId)) {
                        if (_waitLoadingConstruction == null) {
                            _waitLoadingConstruction = new List<WaitLoadingConstruction>(8);
                        }
                        _waitLoadingConstruction.Add(new WaitLoadingConstruction { BuildingPrefabId = prefabId, ConstructionPrefabId = constructionPrefabId, ForWar = forWar, DescriptionId = descriptionId, Level = level, Size = width, Handler = handler });
                        BundleObjectsList.LoadPrefab(prefabId, OnBuildingPrefabForCombinedConstruction);
                        return;
                    }
                }
                // For a width outside 2 to 5 this is null, and the handler still receives that
                // null.
                prefab = GetDefBuildingConstruction(width, forWar);

                if (handler != null) {
                    handler(constructionPrefabId, prefab);
                }
            } else {
                // A missing id, whether null or empty, means the catalog has no such building. A
                // box of the building's width stands in for it, is registered in the catalog, and
                // is handed to the handler under the id the catalog returns.
                if (string.IsNullOrEmpty(prefabId)) {
                    if (Share.IsDebug) {
                        // The debug build also prints the building name by indexing the city
                        // config with descriptionId.
                        Debug.LogErrorFormat("[BuildingLinks] Undefined building with descriptionId={0}, level={1}, war={2} (Need update Config4Buildings?)", descriptionId + " (" + Share.ConfigCity.Building[descriptionId].Name + ")", level, forWar);
                    } else {
                        Debug.LogWarningFormat("[BuildingLinks] Undefined building with descriptionId={0}, level={1}, war={2}", descriptionId, level, forWar);
                    }

                    var tempPrefab = BuildingCompound.CreateTempBuilding(width, level);
                    prefabId = BundleObjectsList.AddBuildingPrefab(descriptionId, level, forWar, tempPrefab);
                    if (handler != null) {
                        handler(prefabId, tempPrefab);
                    }
                    return;
                }
                BundleObjectsList.LoadPrefab(prefabId, handler);
            }
        }

        public string GetObstaclePrefabId(ObstacleDescription type) {
            // The HD flag selects the variant: when HdManager.Hd is false the catalog is asked for
            // the non-HD prefab id.
            return BundleObjectsList.GetObstaclePrefabId(type.Id, !HdManager.Hd);
        }

        public void LoadObstaclePrefab(ObstacleDescription type, ConfigWithBundleList.PrefabLoadedFromBundle handler) {
            string prefabId = BundleObjectsList.GetObstaclePrefabId(type.Id, !HdManager.Hd);
            // Only null counts as missing here, whereas buildings also treat an empty id as
            // missing.
            if (prefabId == null) {
                if (Share.IsDebug) {
                    Debug.LogErrorFormat("[BuildingLinks] Undefined obstacle with descriptionId={0}, name={1}", type.Id, type.Name);
                } else {
                    Debug.LogWarningFormat("[BuildingLinks] Undefined obstacle with descriptionId={0}, name={1}", type.Id, type.Name);
                }

                int width = type.Width.IntValue;
                // A missing obstacle gets a temporary box of its width at level 1, registered in
                // the catalog and passed straight to the handler.
                var tempPrefab = BuildingCompound.CreateTempBuilding(width, 1);
                prefabId = BundleObjectsList.AddObstaclegPrefab(type.DescriptionId, width, tempPrefab);
                if (handler != null) {
                    handler(prefabId, tempPrefab);
                }
                return;
            }
            BundleObjectsList.LoadPrefab(prefabId, handler);
        }

        public void Clear() {
            // When the catalog uses direct links or is absent, there is nothing loaded from
            // bundles to release, so nothing is cleared.
            if (BundleObjectsList == null || BundleObjectsList.UseDirectLinks) {
                return;
            }

            // Dropping the pending list makes any later building-prefab callback return early, so
            // queued construction handlers are not invoked.
            _waitLoadingConstruction = null;
            BuildingCompound.ClearAllCombinedBuildingConstruction();
            BundleObjectsList.Clear();
        }

        public void ClearUnused() {
            if (BundleObjectsList == null || BundleObjectsList.UseDirectLinks) {
                return;
            }

            // The pending list and the cached combined constructions are dropped only when the
            // catalog reports that it unloaded bundles.
            if (BundleObjectsList.UnloadUnusedBundles()) {
                _waitLoadingConstruction = null;
                BuildingCompound.ClearAllCombinedBuildingConstruction();
            }
        }

        public bool UseCombinedModel(SpecialBuilding bldType) {
            // These are the only special types whose construction is built from the finished
            // building's model rather than a width-based default.
            return bldType == SpecialBuilding.Hq || bldType == SpecialBuilding.GoldStorage || bldType == SpecialBuilding.SteamStorage;
        }


        #region Construction

        /// <remarks>
        /// Использование комбинированого вида стройки:
        ///     комбинированый - штаб, хранилища
        /// </remarks>
        private string GetConstructionPrefabId(BuildingDescription type, int level, bool forWar, int pveHqId = 0) {
            // Combined types get ids per description and level, and the others share one id per
            // width. For example, war, id 12, level 3 gives "war_construction_12_3", and a home
            // building of width 4 gives "home_construction_sz4".
            if (UseCombinedModel(type.SpecialType)) {
                int descriptionId = type.DescriptionId;
                // This repeats the PVE HQ override from the public methods so that the
                // construction id matches the substituted building id.
                if (pveHqId > 1 && type.SpecialType == SpecialBuilding.Hq) {
                    descriptionId = pveHqId;
                }
                return forWar ? "war_construction_" + descriptionId + "_" + level : "home_construction_" + descriptionId + "_" + level;
            }

            int width = type.Width.ToInt();
            return forWar ? "war_construction_sz" + width : "home_construction_sz" + width;
        }

        private GameObject GetDefBuildingConstruction(int size, bool forWar) {
            // The size is the island width in cells and matches the four construction field pairs.
            switch (size) {
                case 2:
                    return forWar ? this.DefWarConstraction2 : this.DefConstraction2;

                case 3:
                    return forWar ? this.DefWarConstraction3 : this.DefConstraction3;

                case 4:
                    return forWar ? this.DefWarConstraction4 : this.DefConstraction4;

                case 5:
                    return forWar ? this.DefWarConstraction5 : this.DefConstraction5;

                default:
                    return null;
            }
        }

        /// <summary>
        /// Construction requests waiting for their building prefab. The list is created on the
        /// first request with capacity 8, and null means none are pending.
        /// </summary>
        private List<WaitLoadingConstruction> _waitLoadingConstruction;

        /// <summary>
        /// Snapshot of a LoadBuildingPrefab call, with the resolved description id and width, kept
        /// until the building prefab arrives.
        /// </summary>
        private class WaitLoadingConstruction
        {
            public string ConstructionPrefabId;
            public string BuildingPrefabId;
            public ConfigWithBundleList.PrefabLoadedFromBundle Handler;
            public bool ForWar;
            public int DescriptionId;
            public int Level;
            public int Size;
        }

        /// <summary>
        /// Обработчик загрузки префаба здания для которого будет создаваться комбинированный вид стройки
        /// </summary>
        private void OnBuildingPrefabForCombinedConstruction(string prefabName, UnityEngine.Object bldPrefab) {
            // A null list means nothing is pending, including after Clear or ClearUnused, so late
            // callbacks are ignored.
            if (_waitLoadingConstruction == null) {
                return;
            }
            // A non-GameObject result is logged, and the matching entries stay queued without
            // their handlers being called.
            if (!(bldPrefab is UnityEngine.GameObject)) {
                Debug.LogError("[BuildingLinks] Wrong building prefab=" + (bldPrefab != null ? bldPrefab.ToString() : "<null>") + " prefabName=" + prefabName + " at combined construction");
                return;
            }

            // The loop walks backwards so that RemoveAt(i) does not shift entries that have not
            // been visited. Every entry waiting on this prefab id is served, so several requests
            // share one load.
            for (int i = _waitLoadingConstruction.Count; i-- > 0; ) {
                var waitForLoading = _waitLoadingConstruction[i];
                if (waitForLoading.BuildingPrefabId != prefabName) {
                    continue;
                }

                // Создаем комбинированный вид стройки.
                var res = this.BuildingCompound.GetCombinedBuildingConstruction(waitForLoading.DescriptionId, waitForLoading.Level, waitForLoading.ForWar);
                if (res == null) {
                    GameObject holder;
                    Texture lightmap;

                    // Only widths 3 and 4 have holders. Any other width logs a warning and passes
                    // a null holder and lightmap to CreateCombinedBuildingConstruction.
                    switch (waitForLoading.Size) {
                        case 3:
                            holder = waitForLoading.ForWar ? this.StorageWarConstraction3 : this.StorageConstraction3;
                            lightmap = this.StorageConstraction3Lightmap;
                            break;

                        case 4:
                            holder = waitForLoading.ForWar ? this.StorageWarConstraction4 : this.StorageConstraction4;
                            lightmap = this.StorageConstraction4Lightmap;
                            break;

                        default:
                            Debug.LogWarning("[BuildingLinks] Wrong combined size=" + waitForLoading.Size);
                            holder = null;
                            lightmap = null;
                            break;
                    }
                    res = this.BuildingCompound.CreateCombinedBuildingConstruction(waitForLoading.DescriptionId, waitForLoading.Level, waitForLoading.ForWar, bldPrefab as GameObject, holder, lightmap);
                }

                // The entry is removed whether or not it has a handler, so each request is
                // answered at most once.
                _waitLoadingConstruction.RemoveAt(i);
                if (waitForLoading.Handler != null) {
                    waitForLoading.Handler(waitForLoading.ConstructionPrefabId, res);
                }
            }
        }
        #endregion //Construction
    }
}
