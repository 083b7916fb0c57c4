/*
 * Builds the view side of a battle: each battle model object is sent by its runtime type to a
 * builder that puts together a Container of components and parents their roots under the scene
 * root or an obstacles node. The constructor creates the obstacles and effects nodes and installs
 * a shared BattlePool before creating the unit factory, which needs that pool. PreparePool sizes
 * the pools and starts loading weapon prefabs before containers are made. Obstacles already
 * present in a scene transform can be taken over in one step, and until Clear, containers made per
 * obstacle then stay empty. Explosions are not objects here: AddExplosion shows them as pooled
 * effects with sound.
 */
using System.Collections.Generic;
using BelriNex.Model.Battle;
using BelriNex.Model.Config;
using BelriNex.Model.Types;
using BelriNex.Unity.Game.Audio;
using BelriNex.Unity.Game.BuildingGameObject;
using BelriNex.Unity.Game.Components;
using BelriNex.Unity.Game.Components.Battle;
using BelriNex.Unity.Game.Components.Ui;
using BelriNex.Unity.Game.Islands;
using UnityEngine;
using Common.Geometry;
using Common.Nexus;
using Unity.GameEngine;
using Unity.Utils;

namespace BelriNex.Unity.Game.Ui.Battle
{
    /// <summary>
    /// Создает объекты, экземпляры отображения для моделей
    /// </summary>
    internal class BattleModelObjectFactory
    {
        /// <summary>
        /// сцена на которой создаем объекты отображения
        /// </summary>
        private readonly BattleScene _scene;

        /// <summary>
        /// Контроллер связей соседних шаблонов
        /// </summary>
        private readonly NeighborsController2 _neighborsController2;
        /// <summary>
        /// _parent is the scene root, which holds islands, buildings and unit views, while
        /// _obstaclesParent holds every obstacle view.
        /// </summary>
        private readonly Transform _parent;
        private readonly Transform _obstaclesParent;

        private readonly BattleModelUnitFactory _units;
        /// <summary>
        /// Set by CreateAllObstacles and reset by Clear. While it is true,
        /// CreateContainerBattleObstacle adds no model, so no obstacle is shown twice.
        /// </summary>
        private bool _obstaclesAlreadyCreated;

        public BattleModelObjectFactory(BattleScene scene, GameObject iconsLayer, NeighborsController2 neighborsController2)
        {
            _scene = scene;
            _parent = scene.Root.transform;
            _obstaclesParent = new GameObject("Obstacles").transform;
            _obstaclesParent.SetParent(_parent, false);
            _neighborsController2 = neighborsController2;

            // Явно создадим объект effects
            var effects = new GameObject("BattleEffects");
            effects.transform.SetParent(_parent, false);
            // Share.Pools.BattlePool is shared and replaced each time this factory is built. It
            // must be set before the unit factory below, whose constructor makes its shadow pool
            // from it.
            Share.Pools.BattlePool = new BattlePoolManager(effects.transform, iconsLayer.transform);

            _units = new BattleModelUnitFactory(scene);
        }

        /// <summary>
        /// Only logs the battle's contents, and the containers argument is not used.
        /// </summary>
        public void StartBattle(Model.Battle.Battle battle, BattleContainers containers)
        {
            Debug.LogFormat("Start battle {0}. Buildings={1} Weapons={2} ClanDefenders={3}",
                battle.Id, battle.Defender.Buildings, battle.Weapons.Length, battle.ClanDefenders.Length);
        }


        /// <summary>
        /// Подготовит пул для создания объекто, только после этого надо создавать объекты
        /// </summary>
        /// <param name="battle"></param>
        /// <param name="containers"></param>
        public void PreparePool(Model.Battle.Battle battle, BattleContainers containers)
        {
            // Пулинг
            Share.Pools.BattlePool.UpdatePoolSizeForBattle(
                battle.Config.Building, battle.Defender.Buildings, 
                battle.Weapons, battle.ClanDefenders);

            // Sums the counts per weapon prefab and asks for each prefab to load, and the pools
            // are created in the load callback.
            _units.UpdatePool(battle.Weapons, battle.ClanDefenders);

            _neighborsController2.Update();
            containers.PrepareForBattle();

            // Materials are registered for warm-up: the sepia material, then the target material
            // of each DeathIsland entry.
            MaterialWarmUp.AddMaterial(Share.PrefabLinks.SepiaMaterial);

            foreach (var r in Share.PrefabLinks.Buildings.DeathIsland)
                MaterialWarmUp.AddMaterial(r.ToMaterial);
        }

        public void Clear()
        {
            // Resetting the flag lets the next battle build obstacles per object unless
            // CreateAllObstacles runs again.
            _obstaclesAlreadyCreated = false;
            Share.Pools.BattlePool.ReturnAllToPool();
            UnitTargetComponent.ClearTargetsTimer();
        }

        public void Exit()
        {
            // Drops the unit factory's weapon pool references and counts. Pooled objects are
            // returned in Clear.
            _units.ClearPool();
        }

        /// <summary>
        /// Создает контейнер для объекта. Который создался
        /// </summary>
        /// <param name="obj"></param>
        /// <returns></returns>
        public Container<IComponent> CreateContainer(BattleObject obj)
        {
            // The first type that matches wins. Any other type logs a warning and gives null.
            var bullet = obj as Bullet;
            if (bullet != null)
                return BattleModelBulletsFactory.CreateContainerBullet(bullet, _scene);

            var unit = obj as BattleUnit;
            if (unit != null)
                return _units.CreateContainerBattleUnit(unit);

            var spell = obj as BattleSpell;
            if (spell != null)
                return _units.CreateContainerBattleSpell(spell);

            var building = obj as BattleBuilding;
            if (building != null)
                return CreateContainerBattleBuilding(building);

            var barrier = obj as BattleObstacle;
            if (barrier != null)
                return CreateContainerBattleObstacle(barrier);

            // An Explosion goes to CreateContainerExplosion, which logs an error and gives null,
            // because explosions are meant to go through AddExplosion.
            var eplosion = obj as Explosion;
            if (eplosion != null)
                return CreateContainerExplosion(eplosion);

            Debug.LogWarning("Unknown BattleObject=" + obj);
            return null;
        }

        /// <summary>
        /// Создает все препядсвия, представленые объектом t
        /// </summary>
        public Container<IComponent> CreateAllObstacles(Transform t)
        {
            // A null or childless transform gives null and leaves the flag unchanged, so obstacles
            // are still built one by one.
            if (t == null || t.childCount == 0)
                return null;

            _obstaclesAlreadyCreated = true;

            var container = new Container<IComponent>(2);
            var ic = t.childCount;

            var l = new List<GameObject>(ic);
            // This counts down because SetParent removes each child from t. With 3 children it
            // takes index 2, then 1, then 0, so the remaining indices stay valid, and the list
            // ends up in reverse child order.
            while (ic-- > 0)
            {
                var child = t.GetChild(ic);
                child.SetParent(_obstaclesParent, false);
                l.Add(child.gameObject);
            }
            container.Add(new AllObstaclesComponent(l));
            return container;
        }

        /// <summary>
        /// Отображает взрыв для заданного снаряда
        /// </summary>
        /// <param name="bulletType">тип описания для взрыва</param>
        /// <param name="position">позиция создания взрыва</param>
        /// <param name="radius">радиус взрыва</param>
        public void AddExplosion(BulletType bulletType, FVector position, FInt radius)
        {
            var effectName = GetExplosionEffect(bulletType);
            // Undefined means this bullet type shows no effect and plays no sound.
            if (effectName == BattlePoolManager.Effect.Undefined) return;

            var go = Share.Pools.BattlePool.GetEffect(effectName);
            if (go == null) return;

            // Converts the model coordinates to view coordinates before placing the effect.
            go.transform.position = View.Model2View(position);

            // Если есть IRadiusEffect на объекте - запускаем размер
            var radiusFloat = radius.ToFloat();
            // A radius of 0 or less keeps the prefab's own size. A positive radius is passed to
            // every IRadiusEffect on the effect's root object.
            if (radiusFloat > 0)
            {
                var circleEffects = go.GetComponents<IRadiusEffect>();
                foreach (var re in circleEffects)
                    re.SetRadius(radiusFloat);
            }

            // The sound is picked by the same effect value as the visual.
            AudioSoundExt.Play(effectName);
        }

        /// <summary>
        /// Создает объект для отображения в пуле баталки
        /// </summary>
        private Container<IComponent> CreateContainerBattleBuilding(BattleBuilding building)
        {
            var container = new Container<IComponent>(5);

            // The island result is checked for null before it is parented, and the Tesla component
            // below receives it even when it is null.
            var island = container.CheckedAdd(IslandModelComponent.Create(building, _neighborsController2));
            if (island != null)
                island.Root.transform.SetParent(_parent, false);

            ObjectComponent building3D;
            // The building's special type picks the 3D component. Any other type gets
            // BuildingModelComponent, which is also given the headquarters id.
            if (building.Description.SpecialType == SpecialBuilding.TurretSungun)
                building3D = container.Add(new TurretModelWithPrepareComponent(building, _neighborsController2));
            else if (building.Description.SpecialType == SpecialBuilding.Trap)
                building3D = container.Add(new TrapBattleModelComponent(building, _neighborsController2));
            else if (building.Description.SpecialType == SpecialBuilding.TurretTesla)
                building3D = container.Add(new TeslaBattleModelComponent(building, _neighborsController2, island));
            else
                building3D = container.Add(new BuildingModelComponent(building, true, _neighborsController2, building.Battle.HqId));

            building3D.Root.transform.SetParent(_parent, false);

            // SyncDestroyedPercent gets the container itself, so it works with the components
            // added after it.
            container.Add(new SyncDestroyedPercent(building, container));

            container.CheckedAdd(HitPointsComponent.Create(building, building3D.Root));
            // The turret component returned here is passed on to the mode component below.
            var turret = container.CheckedAdd(TurretComponent.Create(_scene, building, building3D.Root, building3D));
            container.CheckedAdd(FallDownDestroyedBuildingComponent.Create(building, container));
            container.CheckedAdd(BuildingWorkingAnimaitonComponent.Create(building, building3D.Root));
            container.CheckedAdd(BuildingWithModeComponentBase.Create(building, building3D, turret));
            return container;
        }

        /// <summary>
        /// Создает объект для отображения в пуле баталки
        /// </summary>
        private Container<IComponent> CreateContainerBattleObstacle(BattleObstacle obstacle)
        {
            var container = new Container<IComponent>(2);

            // When all obstacles were taken from the scene, the container comes back empty but not
            // null.
            if (!_obstaclesAlreadyCreated)
            {
                var buildingList = container.Add(new ObstacleModelComponent(obstacle, obstacle.Description, true, _neighborsController2));
                buildingList.Root.transform.SetParent(_obstaclesParent, false);
            }

            return container;
        }

        /// <summary>
        /// Создает объект для отображения в пуле баталки
        /// </summary>
        private Container<IComponent> CreateContainerExplosion(Explosion explosion)
        {
            Debug.LogError("Added explosion as object! " + explosion);
            return null;
        }

        /// <summary>
        /// Maps bullet types to pooled explosion effects. The first group returns Undefined without
        /// a warning, while an unlisted type logs a warning and also gives Undefined.
        /// </summary>
        private static BattlePoolManager.Effect GetExplosionEffect(BulletType bulletType)
        {
            switch (bulletType)
            {
                case BulletType.UnitBazooka:
                case BulletType.UnitHealer:
                case BulletType.UnitAir:
                case BulletType.UnitDragon:
                case BulletType.UnitBomber:
                case BulletType.TrapAir:
                case BulletType.TurretSungun:
                    return BattlePoolManager.Effect.Undefined;
                case BulletType.TrapBomb:
                    return BattlePoolManager.Effect.TrapBombExplosion;
                case BulletType.TrapBigBomb:
                    return BattlePoolManager.Effect.TrapBigBombExplosion;
                case BulletType.TrapMomentoMore:
                    return BattlePoolManager.Effect.TrapMomentoMoreExplosion;
                case BulletType.TurretMortar:
                    return BattlePoolManager.Effect.Explosion;
                case BulletType.TurretFlameThrower:
                    return BattlePoolManager.Effect.ExplosionFlameThrower;
                case BulletType.Letank:
                    return BattlePoolManager.Effect.ExplosionLetank;
                default:
                    Debug.LogWarning("Create unknown explosion: " + bulletType);
                    return BattlePoolManager.Effect.Undefined;
            }
        }
    }
}
