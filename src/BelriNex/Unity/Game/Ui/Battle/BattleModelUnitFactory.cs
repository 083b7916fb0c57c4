/*
 * Builds the view containers for battle units and spells and keeps one object pool per weapon
 * prefab name. UpdatePool collects the prefab names needed by attacker and defender weapons,
 * counts how many of each are wanted, and asks for each prefab to be loaded. OnWeaponPrefabLoaded
 * then creates or resizes the pool for that name. The container builders look pools up by the same
 * prefab name and pass on whatever they find, which is null when no pool exists yet. The
 * constructor builds the shadow pool through Share.Pools.BattlePool, so that manager must already
 * be set.
 */
using System.Collections.Generic;
using BelriNex.Model.Battle;
using BelriNex.Model.Types;
using BelriNex.Unity.Game.Components;
using BelriNex.Unity.Game.Components.Battle;
using BelriNex.Unity.Game.Components.Ui;
using UnityEngine;
using Common.Nexus;
using Unity.Bundles;
using Unity.Utils;
using static global::Unity.Utils.PoolManager;

namespace BelriNex.Unity.Game.Ui.Battle
{
    /// <summary>
    /// Отвечатет за созание игровых объектов
    /// </summary>
    internal class BattleModelUnitFactory
    {
        private readonly BattleScene _scene;
        private readonly Transform _parent;

        /// <summary>
        /// Shadows get their own layer node under the scene root, and their pool starts with room
        /// for 4 objects.
        /// </summary>
        private readonly Transform _shadowsLayer;
        private readonly PoolOne _shadowPool;

        /// <summary>
        /// Wanted counts per prefab name. UpdatePool rebuilds this for each battle, while
        /// _weaponsPool keeps its pools until ClearPool.
        /// </summary>
        private readonly Dictionary<string, int> _poolSize;
        private readonly Dictionary<string, PoolOne> _weaponsPool;

        public BattleModelUnitFactory(BattleScene scene)
        {
            _scene = scene;
            _parent = scene.Root.transform;
            _poolSize = new Dictionary<string, int>(16);
            _weaponsPool = new Dictionary<string, PoolOne>(16);

            _shadowsLayer = new GameObject("Shadows").transform;
            _shadowsLayer.SetParent(_parent, false);
            _shadowPool = Share.Pools.BattlePool.CreatePool(Share.PrefabLinks.UnitLinks.UnitShadowDefPrefab, 4, _shadowsLayer);
        }

        public Container<IComponent> CreateContainerBattleUnit(BattleUnit unit)
        {
            // The graphics config, chosen by unit name and level, decides the size of the HP bar
            // and whether the unit gets a circle shadow.
            var uo = ConfigGraphics.GetUnitConfig(unit.Description.Name, unit.Level);

            PoolOne soldierPoolOne;
            // If no pool has been made for this prefab, TryGetValue leaves soldierPoolOne null and
            // the shooter component receives null.
            _weaponsPool.TryGetValue(Share.PrefabLinks.UnitLinks
                .GetPrefabName(WeaponType.Unit, unit.Description.Id, unit.Level), out soldierPoolOne);

            var container = new Container<IComponent>(4);

            ObjectComponent shoter;
            // The shooter component is picked by description Id, and ids 9 and 18 both get the
            // dragon shooter.
            switch (unit.Description.Id)
            {
                case 5: // Bomber
                    shoter = new UnitShoterBomber(unit, soldierPoolOne);
                    break;
                case 4: // Thief
                    shoter = new UnitShoterThief(unit, soldierPoolOne);
                    break;
                case 8: // Healer
                    shoter = new UnitShoterHealer(unit, soldierPoolOne);
                    break;
                case 9:
                case 18: // Dragon
                    shoter = new UnitShoterDragon(unit, soldierPoolOne, _scene);
                    break;
                default:
                    shoter = new BattleUnitShoterComponent(unit, soldierPoolOne);
                    break;
            }
            var unitShoterComponent = container.Add(shoter);
            // The shooter's root is parented under the scene root, and the other components attach
            // to it.
            unitShoterComponent.Root.transform.SetParent(_parent, false);

            IComponent fp;
            // The position and rotation component is chosen by a second switch on the same Id,
            // separate from the shooter choice.
            switch (unit.Description.Id)
            {
                case 3: // Giant
                    fp = new UnitGiantPositionAndRotationComponent(_scene, unitShoterComponent.Root, unit);
                    break;
                case 1:  // Melee
                    fp = new UnitMeleePositionAndRotationComponent(_scene, unitShoterComponent.Root, unit);
                    break;
                case 17: // Letank
                    fp = new UnitLetankPositionAndRotationComponent(_scene, unitShoterComponent.Root, unit);
                    break;
                default:
                    fp = new UnitPositionAndRotationComponent(_scene, unitShoterComponent.Root, unit);
                    break;
            }
            container.Add(fp);


            // Which hit point bar pool is used depends on the side, and that pool is requested
            // with size 8. allyes is also passed on to the bar component.
            var allyes = unit.Side == BattleSide.Defender;
            container.Add(new HitPointsComponent(
                unit,
                unitShoterComponent.Root,
                Share.Pools.BattlePool.GetPool(
                    allyes ? BattlePoolManager.Effect.UnitHitPointsBar : BattlePoolManager.Effect.UnitDefenderHitPointsBar, 8),
                uo.BiggerHpBar,
                allyes,
                false));
            if (_shadowsLayer != null && uo.CircleShadow)
            {
                // Each unit that has a circle shadow takes one object from the shared shadow pool.
                container.Add(new ObjectShadowComponent(unitShoterComponent.Root.transform, _shadowPool.GetPooledObject()));
            }

            return container;
        }

        public Container<IComponent> CreateContainerBattleSpell(BattleSpell spell)
        {
            PoolOne spellPool;
            _weaponsPool.TryGetValue(Share.PrefabLinks.UnitLinks.GetPrefabName(WeaponType.Spell, spell.Description.Id, spell.Level), out spellPool);

            // A spell with radius 0 or less gets the plain component. For example, a radius of 2.5
            // gives a BattleObjectComponentWithRadius with 2.5.
            var radius = spell.Description.Radius.ToFloat();
            BattleObjectComponentWithDeath spellComponent = (radius <= 0) ?
                (BattleObjectComponentWithDeath) (new BattleObjectComponentWithDeath(spell, spellPool)) :
                (BattleObjectComponentWithDeath) (new BattleObjectComponentWithRadius(spell, spellPool, radius));

            var container = new Container<IComponent>(2);
            container.Add(spellComponent);
            spellComponent.Root.transform.SetParent(_parent, false);

            // Запускаем звук
            Share.SoundManager.PlaySpellLaunchSound(spell.Description.Id, spell.Id);
            return container;
        }

        /// <summary>
        /// Функция вызывается перед застартом баталки
        /// </summary>
        public void UpdatePool(BattleWeapon[] attakers, Weapon[] defenders)
        {
            // Counts are rebuilt for each battle, but pools from earlier battles stay in
            // _weaponsPool and are resized when their prefab loads again.
            _poolSize.Clear();

            var unitLinks = Share.PrefabLinks.UnitLinks;
            if (attakers != null)
            {
                // Attackers and defenders fill the same dictionary, so a prefab used by both sides
                // ends up under one key.
                foreach (var aw in attakers)
                {
                    var prefabName = unitLinks.GetPrefabName(aw.Type, aw.DescriptionId, aw.Level);
                    _poolSize.Increase(prefabName, aw.Count);
                }
            }

            if (defenders != null)
            {
                foreach (var dw in defenders)
                {
                    var prefabName = unitLinks.GetPrefabName(dw.Type, dw.DescriptionId, dw.Level);
                    _poolSize.Increase(prefabName, dw.Count);
                }
            }

            foreach (var prefabName in _poolSize.Keys)
            {
                // One load request is made per distinct prefab name, and the callback gets that
                // name back to find its count.
                unitLinks.BundleObjectsList.LoadPrefab(prefabName, OnWeaponPrefabLoaded);
            }
        }

        public void ClearPool()
        {
            // This drops only the references, so the next load of each prefab creates a new pool.
            _poolSize.Clear();
            _weaponsPool.Clear();
        }

        private void OnWeaponPrefabLoaded(string prefabName, Object prefab)
        {
            var prefabObject = prefab as GameObject;
            // A missing asset, or one that is not a GameObject, creates no pool, so containers for
            // that prefab get a null pool.
            if (prefabObject == null)
                return;
            
            int size;
            // A name that is no longer in _poolSize leaves size at 0.
            _poolSize.TryGetValue(prefabName, out size);

            PoolOne existPool;
            _weaponsPool.TryGetValue(prefabName, out existPool);
            // A pool that still has its prefab is emptied and resized to this battle's count
            // instead of being recreated.
            if (existPool != null && existPool.Prefab != null)
            {
                existPool.Clear(true);
                existPool.SetPoolSize(size);
            }
            else if (Share.Pools != null && Share.Pools.BattlePool != null)
            {
                // Создаем новый, если не существует
                var soldierPoolOne = Share.Pools.BattlePool.CreatePool(prefabObject, size);
                // A new pool is made only when the shared BattlePool exists, and it is stored
                // under the prefab name that the container builders use.
                _weaponsPool[prefabName] = soldierPoolOne;

                // A prefab that implements IBattlePrerender gets its pre-render step run with the
                // pool size.
                var unit = prefabObject.GetComponent<IBattlePrerender>();
                if (unit != null)
                    unit.DoPreRenderEffects(size);
            }
        }
    }
}
