using System;
using System.Collections;
using System.Collections.Generic;
using BelriNex.Model.Config;
using BelriNex.Model.Types;
using BelriNex.Model.User;
using BelriNex.Unity.Game.Components.Battle;
using BelriNex.Unity.Game.Islands;
using BelriNex.Unity.Game.Ui;
using Unity.Bundles;
using Unity.GameEngine;
using Unity.Utils;
using UnityEngine;
using BelriNex.Unity.Game.Components;

namespace BelriNex.Unity.Game.Prerender {
	/// <summary>
	/// Пререндер домашней базы
	/// </summary>
	public static class PrerenderHomeBase {
		/// <summary>
		/// префабы которые уже закешили (чтобы не тратить время дважды)
		/// </summary>
		private static HashSet<GameObject> _prefabs;

		/// <summary>
		/// Начало процесса
		/// </summary>
		public static void DoPreRender(City city, Action onDone) {
			// The set is cleared on each start so prefabs from an earlier run are warmed up again.
			if (_prefabs == null) {
				_prefabs = new HashSet<GameObject>();
			} else {
				_prefabs.Clear();
			}
			MonoBehaviourEvents.Instance.StartCoroutine(DoWaitLoadibng(city, onDone));
		}
		
		/// <summary>
		/// Ждем пока не будет всего загружено и кешируем
		/// </summary>
		/// <param name="city"></param>
		/// <param name="onDone"></param>
		/// <returns></returns>
		private static IEnumerator DoWaitLoadibng(City city, Action onDone) {
			// Loading calls below need the main bundles, so the coroutine polls once per frame
			// until they are ready.
			while (!Share.MainBundlesReady) { //Ждем пока не загрузится все необходимое
				yield return null;
			}
			if (!Platform.Editor) {
				Debug.LogWarning("Starting prerender home buildings...");
			}
			CreateObjects(city);
			CreateUnits(city);
			CreateUi();

			// The first-battle assets are added only at headquarters level 1.
			if (BuildingsUtils.HqLevel(city.Buildings) == 1) {
				//первый уровень штаба - включаем компоненты первой атаки
				CreateFirstBattle();
			}
			//Сразу собираем эффекты сбора золота и пара
			MaterialWarmUp.CollectMaterialsFromObject(Share.PrefabLinks.GetResourceCollectEffect(ResourceId.Gold));
			MaterialWarmUp.CollectMaterialsFromObject(Share.PrefabLinks.GetResourceCollectEffect(ResourceId.Steam));
			
			// The prefab loads above are asynchronous; the warm-up must wait until building and UI
			// bundles finish or their materials are missed.
			while (!Share.PrefabLinks.BuildingBundlesLoaded || !Share.PrefabLinks.UiBundlesLoaded) { //ждем чтобы все точно загрузилось
				yield return null;
			}
			//на iPhone разогреваем блоками
			if (Platform.IPhoneWithEditor) {
				// On iPhone the warm-up is spread over frames in blocks of 20 instead of one
				// blocking call.
				yield return MaterialWarmUp.WarmUpBlocks(Share.IsDebug || Share.IsPre, 20);
			} else {
				MaterialWarmUp.WarmUp(); //разогреваем материалы сразу
			}
			if (_prefabs != null) {
				_prefabs.Clear();
			}
			if (!Platform.Editor) {
				Debug.LogWarning("Done prerender home buildings");
			}
			// Unloading comes after warm-up, so bundles used only for prerendering are released
			// before onDone runs.
			BundleUtils.UnloadAllUnusedBundleNow();	
			if (onDone != null) {
				onDone.Invoke();
			}
		}

		/// <summary>
		/// Создаем использующиеся первый раз для боя объекты
		/// </summary>
		private static void CreateFirstBattle() {
			Debug.Log("Add first fake battle effects to prerender");
			var links = Share.PrefabLinks.Buildings;
			links.LoadBuildingPrefab(Share.ConfigCity.Building[SpecialBuilding.TurretCannon], 1, BuildingDestination.War, OnPrefabLoadedWar);
			
			//при начале и остановке боя этот материал используется
			MaterialWarmUp.AddMaterial(Share.PrefabLinks.SepiaMaterial);

			foreach (var island in Share.PrefabLinks.Buildings.DeathIsland) {
				MaterialWarmUp.AddMaterial(island.ToMaterial);
			}
			
			//Тень и эффекты

			MaterialWarmUp.CollectMaterialsFromObject(Share.PrefabLinks.UnitLinks.UnitShadowDefPrefab);
			MaterialWarmUp.CollectMaterialsFromObject(Share.PrefabLinks.BattleEffects.IslansDustFallingPrefab);
			MaterialWarmUp.CollectMaterialsFromObject(Share.PrefabLinks.BattleEffects.BulletTurretPrefab);
			MaterialWarmUp.CollectMaterialsFromObject(Share.PrefabLinks.BattleEffects.BulletHit);
			MaterialWarmUp.CollectMaterialsFromObject(Share.PrefabLinks.BattleEffects.BulletHitOnHelicopter);
			MaterialWarmUp.CollectMaterialsFromObject(Share.PrefabLinks.BattleEffects.BulletMachineGunFlash);
			MaterialWarmUp.CollectMaterialsFromObject(Share.PrefabLinks.BattleEffects.BulletMachineGunSplash);
			MaterialWarmUp.CollectMaterialsFromObject(Share.PrefabLinks.BattleEffects.ExplosionPrefab);
			
			//Танк
			AddUnit(10, 1, true);
			//Юниты
			AddUnitHighPoly(1, 1);
		}

		/// <summary>
		/// Создаем объекты юнитов
		/// </summary>
		/// <param name="city"></param>
		private static void CreateUnits(City city) {
			//обновляем всех юнитов
			var unitConfig = city.Config.Unit;
			var research = city.Research;
			foreach (var weapon in city.Weapons[WeaponType.Unit]) {
				var desc = unitConfig[weapon.DescriptionId];
				var unitLevel = research == null ? 1 : research.UnitLevel(desc);
				AddUnit(weapon.DescriptionId, unitLevel);
			}
		}

		/// <summary>
		/// Создаем объекты домов
		/// </summary>
		/// <param name="city"></param>
		private static void CreateObjects(City city) {
			//здания
			foreach (var building in city.Buildings) {
				AddBuilding(building);
			}
			//препятствия
			foreach (var o in city.Obstacles) {
				AddObstacle(o);
			}
		}

		/// <summary>
		/// Создаем объекты привязанные к интерфейсу пользователя
		/// </summary>
		private static void CreateUi() {
			Share.PrefabLinks.UiLinks.GetPrefab("HitPointsBarDefender", OnPrefabLoaded);
			var npcs = Share.PrefabLinks.UiLinks.Npcs;
		}

		/// <summary>
		/// Добавить препятствие
		/// </summary>
		/// <param name="obstacle"></param>
		private static void AddObstacle(Obstacle obstacle) {
			var links = Share.PrefabLinks.Buildings;
			links.LoadObstaclePrefab(obstacle.Description, OnPrefabLoaded);
		}

		/// <summary>
		/// Добавить здание
		/// </summary>
		/// <param name="building"></param>
		private static void AddBuilding(Building building) {
			var destination = building.UnderConstruction ? BuildingDestination.Construction : BuildingDestination.Home;
			var links = Share.PrefabLinks.Buildings;
			links.LoadBuildingPrefab(building.Description, building.Level, destination, OnPrefabLoaded);
			
			//островок для этого здания
			OnPrefabLoaded("island", IslandModelComponent.GetIslandPrefab(building));
		}
		
		/// <summary>
		/// Добавляет юнита
		/// </summary>
		/// <param name="descriptionId"></param>
		/// <param name="level"></param>
		/// <param name="forWar">загрузка для войны (там в префабах другие компоненты)</param>
		private static void AddUnit(int descriptionId, int level, bool forWar = false) {
			if (forWar) { //для боя свой обработчик загрузки
				var u = Share.PrefabLinks.UnitLinks;
				u.LoadWeaponPrefab(WeaponType.Unit, descriptionId, level, OnPrefabLoadedWar, UnitLinks.ModelType.Common);
			} else {
				var u = Share.PrefabLinks.UnitLinks;
				u.LoadWeaponPrefab(WeaponType.Unit, descriptionId, level, OnPrefabLoaded, UnitLinks.ModelType.Common);
			}
			// A low-poly model is also loaded only when a positive level is returned for it.
			int i = Share.PrefabLinks.UnitLinks.GetWeaponPrefabLevel(WeaponType.Unit, descriptionId, level, UnitLinks.ModelType.LowPoly);
			if (i > 0) {
				if (forWar) {
					var u = Share.PrefabLinks.UnitLinks;
					u.LoadWeaponPrefab(WeaponType.Unit, descriptionId, level, OnPrefabLoadedWar, UnitLinks.ModelType.LowPoly);
				} else {
					var u = Share.PrefabLinks.UnitLinks;
					u.LoadWeaponPrefab(WeaponType.Unit, descriptionId, level, OnPrefabLoaded, UnitLinks.ModelType.LowPoly);
				}
			}
		}
		
		private static void AddUnitHighPoly(int descriptionId, int level) {
			var u = Share.PrefabLinks.UnitLinks;
			u.LoadWeaponPrefab(WeaponType.Unit, descriptionId, level, OnPrefabLoaded, UnitLinks.ModelType.HighPoly);
		}

		/// <summary>
		/// CallBack для загруженных префабов - собирает их материалы
		/// </summary>
		/// <param name="prefabname">имя префаба</param>
		/// <param name="prefab">сам префаб</param>
		private static void OnPrefabLoaded(string prefabname, UnityEngine.Object prefab) {
			var go = prefab as GameObject;
			// HashSet.Add returns false for a prefab already seen, so each prefab's materials are
			// collected once per run.
			if (go != null && _prefabs.Add(go)) {
				MaterialWarmUp.CollectMaterialsFromObject(go);
			}
		}

		/// <summary>
		/// Same as OnPrefabLoaded, but battle prefabs also prepare their battle effects and
		/// destroyed look.
		/// </summary>
		private static void OnPrefabLoadedWar(string prefabname, UnityEngine.Object prefab) {
			var go = prefab as GameObject;
			if (go != null && _prefabs.Add(go)) {
				MaterialWarmUp.CollectMaterialsFromObject(go);
				//также готовим боевые эффекты
				var selfEffects = go.GetComponent<IBattlePrerender>();
				if (selfEffects != null) {
					selfEffects.DoPreRenderEffects(BattleConfigUnit.Both);
				}
				var furyByColor = go.GetComponent<IShowDestroyed>();
				if (furyByColor != null) {
					furyByColor.PrepareForBattle();
				}
			}
		}
	}
}
