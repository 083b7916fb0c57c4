/*
 * Keeps one object pool per battle visual, keyed by the Effect enum and built with the base
 * PoolManager's CreatePool. The constructor creates the icon pools from UI prefabs and a few
 * effect pools up front, making them smaller for the first fake battle. Before a battle,
 * UpdatePoolSizeForBattle adds up a fractional demand per effect from defending buildings,
 * attacking units and spells, and clan defenders. It then rounds each total up, caps it and
 * applies it through SetPoolSize. GetPool maps an effect to its prefab on first use and caches the
 * new pool in _cache, so GetEffect and GetPooledObject reuse that pool on later calls.
 */
using System.Collections.Generic;
using BelriNex.Model.Config;
using BelriNex.Model.Types;
using BelriNex.Unity.Game.Components;
using BelriNex.Unity.Game.Components.Battle;
using BelriNex.Unity.Game.Islands;
using Unity.Bundles;
using Unity.GameEngine;
using Unity.Utils;
using UnityEngine;

namespace BelriNex.Unity.Game
{
    public class BattlePoolManager : PoolManager
    {
        /// <summary>
        /// Upper bound on any pool size computed in UpdatePoolSizeForBattle; a summed demand of
        /// 250.4 becomes min(200, 251) = 200.
        /// </summary>
        private const int MaxEffectPrefabSize = 200;
        /// <summary>
        /// One pool per effect. The constructor fills some entries directly (the icon bars and
        /// target icon) and GetPool adds the rest on first use. Entries are never removed, so a
        /// pool lives as long as this manager.
        /// </summary>
        private readonly Dictionary<Effect, PoolOne> _cache;
        /// <summary>
        /// Running totals of the expected number of instances per effect, kept as floats so
        /// fractional weights add up before rounding; cleared at the start of each
        /// UpdatePoolSizeForBattle.
        /// </summary>
        private readonly Dictionary<Effect, float> _effectsInc;

        public BattlePoolManager(Transform effectLayer, Transform iconsLayer): base(effectLayer)
        {
            _cache = new Dictionary<Effect, PoolOne>();
            _effectsInc = new Dictionary<Effect, float>();

            SkipMassEffect = new SkipMassEffect();

            // Icons Pool
            var uiPref = Share.PrefabLinks.UiLinks;
            if (uiPref != null)
            {
                // Integer division: for the first fake battle the sizes become 8/4 = 2, 6/4 = 1,
                // 4/4 = 1 and 2/4 = 0, so the defender bar pool starts with no instances.
                var skipMassDivider = BattleMaterials.IsFirstFakeBattle ? 4 : 1;

                // These pools go straight into _cache, parented to the icons layer, because
                // GetPool's switch has no case for these effects; if uiPref is null they are never
                // created and GetPool logs an error and returns null for them.
                _cache.Add(Effect.UnitHitPointsBar,  CreatePool(uiPref.GetPrefab("HitPointsBar"), 8/skipMassDivider, iconsLayer));
                _cache.Add(Effect.UnitDefenderHitPointsBar, CreatePool(uiPref.GetPrefab("HitPointsBarDefender"), 2/skipMassDivider, iconsLayer));
                _cache.Add(Effect.BuildingHitPointsBar, CreatePool(uiPref.GetPrefab("HitPointsBarBuilding"), 8/skipMassDivider, iconsLayer));
                _cache.Add(Effect.UnitTargetIcon, CreatePool(uiPref.GetPrefab("TargetIcon"), 6/skipMassDivider, iconsLayer));

                // GetPool is called here only for its side effect, which creates and caches these
                // pools ahead of time at the given size.
                GetPool(Effect.IslansDustFalling, 4/skipMassDivider);
                GetPool(Effect.Explosion, 8/skipMassDivider);
                GetPool(Effect.GoldCollecting, 8/skipMassDivider);
                GetPool(Effect.SteamCollecting, 8/skipMassDivider);
            }
        }

        public SkipMassEffect SkipMassEffect { get; private set; }


        /// <summary>
        /// Identifies each pooled battle visual and serves as the key of both _cache and
        /// _effectsInc.
        /// </summary>
        public enum Effect
        {
            Undefined,

            UnitHitPointsBar,
            BuildingHitPointsBar,
            UnitTargetIcon,

            BulletTurret,
            BulletTurretMortar,
            BulletTurretAir,
            BulletTurretSungun,
            BulletTurretSniper,
            BulletUnitArcher,
            BulletUnitThief,
            BulletUnitAir,
            BulletUnitBazooka,
            BulletUnitHealer1,
            BulletUnitHealer2,
            BulletUnitHealer3,
            BulletUnitDragon,
            /// <summary>
            /// Explicit values keep every member unique: counting on from 16, the members run to
            /// BulletTurretCrossbow = 47, and 48 to 50 are taken by ExplosionDragon,
            /// ExplosionLetank and BulletUnitBabyDragon. A member added at the end would get 48 and
            /// share a value with ExplosionDragon.
            /// </summary>
            BulletUnitBabyDragon = 50,
            BulletHit = 17,
            BulletSniperHit,

            Explosion,
            ExplosionBarrel,
            ExplosionUnitArcher,
            ExplosionUnitBazooka,
            ExplosionSungun,
            ExplosionDragon = 48,
            ExplosionLetank = 49,

            TrapBombExplosion = 24,
            TrapBigBombExplosion,
            TrapAirExplosion,
            TrapAir3Explosion,
            TrapAirDirectExplosion,
            TrapMomentoMoreExplosion,
            UnitTheftGold,
            UnitTheftSteam,

            IslansDustFalling,
            GoldCollecting,
            SteamCollecting,
            UnitDefenderHitPointsBar,

            BulletHitOnHelicopter,
            TeslaAppeared,
            BulletTurretTesla,
            ExplosionFlameThrower,
            MachineGunSplash,
            MachineGunFlash,
            MachinegunSound,
            FlamerShoot,
            AirWaveShoot,
            IntroExplosion,
            BulletUnitPveClipper,
            BulletTurretCrossbow,
        }

        /// <summary>
        /// Every building, attacker group and clan defender group adds weighted counts to
        /// _effectsInc, and each total is then rounded up and capped at MaxEffectPrefabSize.
        /// Example: 5 archers give BulletUnitArcher 7.5 → 8 and ExplosionUnitArcher 3.0 → 3.
        /// Effects that get no contribution keep their current pool size. buildings is iterated
        /// without a null check; attackers and clanDefenders may be null.
        /// </summary>
        public void UpdatePoolSizeForBattle(BuildingConfig buildingConfig, DefenderBuilding[] buildings, BelriNex.Model.Battle.BattleWeapon[] attackers, Weapon[] clanDefenders)
        {
            // Clearing first stops totals from an earlier battle from carrying over into this
            // battle's sizes.
            _effectsInc.Clear();
            foreach (var bld in buildings)
            {
                // The description supplies SpecialType and, for traps, the per-level data; the
                // building's own level is passed on because trap effects depend on it.
                var buildingDesc = buildingConfig[bld.DescriptionId];
                AddEffectBuilding(buildingDesc, bld.Level);
            }


            if (attackers != null)
                foreach (var unitGr in attackers)
                {
                    // Only Unit and Spell groups are counted; any other weapon type adds nothing.
                    if (unitGr.Type == WeaponType.Unit)
                        AddEffectUnit(unitGr.DescriptionId, unitGr.Count);
                    else if (unitGr.Type == WeaponType.Spell)
                        AddEffectAttackerSpell(unitGr.DescriptionId, unitGr.Count);
                }

            // Every clan defender group is counted as a unit, with no check of its weapon type.
            if (clanDefenders != null)
                foreach (var unitGr in clanDefenders)
                    AddEffectUnit(unitGr.DescriptionId, unitGr.Count);

            // SetPoolSize creates a missing pool at the computed size or resizes an existing one;
            // an effect with no prefab only logs an error there and is skipped.
            foreach (var effect in _effectsInc)
                SetPoolSize(effect.Key, Mathf.Min(MaxEffectPrefabSize, Mathf.CeilToInt(effect.Value)));
        }

        /// <summary>
        /// The same number is used twice: as the initial size if the pool is created now, and as
        /// the growth passed to GetFromPool when the pool is empty. The effect must already be
        /// cached or mapped to a non-null prefab in GetPool, because the call is made directly on
        /// GetPool's result.
        /// </summary>
        public GameObject GetEffect(Effect effect, int icreasePoolIfEmpty = 0)
        {
            return GetPool(effect, icreasePoolIfEmpty).GetFromPool(icreasePoolIfEmpty);
        }

        /// <summary>
        /// Works like GetEffect but returns the pool's PooledObject instead of a bare GameObject.
        /// </summary>
        public PooledObject GetPooledObject(Effect effect, int icreasePoolIfEmpty)
        {
            return GetPool(effect, icreasePoolIfEmpty).GetPooledObject(icreasePoolIfEmpty);
        }

        /// <summary>
        /// Returns the cached pool for effect or builds one from the prefab chosen in the switch
        /// below. poolSizeIfEmpty only matters on creation; for a cached pool GetPool ignores it,
        /// so a larger number here does not resize that pool.
        /// </summary>
        public PoolOne GetPool(Effect effect, int poolSizeIfEmpty)
        {
            PoolOne pool;
            if (_cache.ContainsKey(effect))
                pool = _cache[effect];
            else
            {
                // Prefab links are read only on a cache miss.
                var battleEffectsPref = Share.PrefabLinks.BattleEffects;
                GameObject prefab;
                switch (effect)
                {
                    case Effect.IslansDustFalling:
                        prefab = battleEffectsPref.IslansDustFallingPrefab;
                        break;
                    case Effect.GoldCollecting:
                        prefab = battleEffectsPref.GetResourceCollectEffect(ResourceId.Gold);
                        break;
                    case Effect.SteamCollecting:
                        prefab = battleEffectsPref.GetResourceCollectEffect(ResourceId.Steam);
                        break;

                    case Effect.BulletTurret:
                        prefab = battleEffectsPref.BulletTurretPrefab;
                        break;
                    case Effect.BulletTurretMortar:
                        prefab = battleEffectsPref.BulletTurretMortarPrefab;
                        break;
                    case Effect.BulletTurretAir:
                        prefab = battleEffectsPref.BulletTurretAirPrefab;
                        break;
                    case Effect.BulletTurretSungun:
                        prefab = battleEffectsPref.BulletTurretSungunPrefab;
                        break;
                    case Effect.BulletTurretCrossbow:
                        prefab = battleEffectsPref.BulletTurretCrossbowPrefab;
                        break;
                    case Effect.BulletTurretSniper:
                        prefab = battleEffectsPref.BulletTurretSniperPrefab;
                        break;
                    case Effect.BulletSniperHit:
                        prefab = battleEffectsPref.BulletHitSniperPrefab;
                        break;
                    case Effect.BulletUnitArcher:
                        prefab = battleEffectsPref.BulletUnitArcherPrefab;
                        break;
                    case Effect.BulletUnitThief:
                        prefab = battleEffectsPref.BulletUnitThiefPrefab;
                        break;
                    case Effect.BulletUnitAir:
                        prefab = battleEffectsPref.BulletUnitAirPrefab;
                        break;
                    case Effect.BulletUnitPveClipper:
                        prefab = battleEffectsPref.BulletUnitPveClipper;
                        break;
                    case Effect.BulletUnitBazooka:
                        prefab = battleEffectsPref.BulletUnitBazookaPrefab;
                        break;
                    case Effect.BulletUnitHealer1:
                        // The three healer projectiles are indices 0, 1 and 2 of one prefab array,
                        // matching Healer1 to Healer3.
                        prefab = battleEffectsPref.BulletUnitHealerPrefab[0];
                        break;
                    case Effect.BulletUnitHealer2:
                        prefab = battleEffectsPref.BulletUnitHealerPrefab[1];
                        break;
                    case Effect.BulletUnitHealer3:
                        prefab = battleEffectsPref.BulletUnitHealerPrefab[2];
                        break;
                    case Effect.BulletHit:
                        prefab = battleEffectsPref.BulletHit;
                        break;
                    case Effect.BulletHitOnHelicopter:
                        prefab = battleEffectsPref.BulletHitOnHelicopter;
                        break;
                    case Effect.TeslaAppeared:
                        prefab = battleEffectsPref.TeslaAppearedPrefab;
                        break;
                    case Effect.BulletTurretTesla:
                        prefab = battleEffectsPref.BulletTurretTeslaPrefab;
                        break;

                    case Effect.MachineGunSplash:
                        prefab = battleEffectsPref.BulletMachineGunSplash;
                        break;
                    case Effect.MachineGunFlash:
                        prefab = battleEffectsPref.BulletMachineGunFlash;
                        break;

                    case Effect.Explosion:
                        prefab = battleEffectsPref.ExplosionPrefab;
                        break;
                    case Effect.ExplosionBarrel:
                        prefab = battleEffectsPref.ExplosionBarrelPrefab;
                        break;
                    case Effect.ExplosionUnitArcher:
                        prefab = battleEffectsPref.ExplosionArcherPrefab;
                        break;
                    case Effect.ExplosionUnitBazooka:
                        prefab = battleEffectsPref.ExplosionBazookaPrefab;
                        break;
                    case Effect.ExplosionSungun:
                        prefab = battleEffectsPref.ExplosionSungunPrefab;
                        break;
                    case Effect.ExplosionDragon:
                        prefab = battleEffectsPref.ExplosionDragonPrefab;
                        break;
                    case Effect.BulletUnitDragon:
                        prefab = battleEffectsPref.BulletUnitDragon;
                        break;
                    case Effect.BulletUnitBabyDragon:
                        prefab = battleEffectsPref.BulletUnitBabyDragon;
                        break;
                    case Effect.ExplosionLetank:
                        prefab = battleEffectsPref.ExplosionLetankPrefab;
                        break;
                    case Effect.ExplosionFlameThrower:
                        prefab = battleEffectsPref.ExplosionFlameThrower;
                        break;
                    case Effect.TrapBombExplosion:
                        prefab = battleEffectsPref.TrapBombExplosionPrefab;
                        break;
                    case Effect.TrapBigBombExplosion:
                        prefab = battleEffectsPref.TrapBigBombExplosionPrefab;
                        break;
                    case Effect.TrapAirExplosion:
                        prefab = battleEffectsPref.TrapAirExplosionPrefab;
                        break;
                    case Effect.TrapAir3Explosion:
                        prefab = battleEffectsPref.TrapAir3ExplosionPrefab;
                        break;
                    case Effect.TrapAirDirectExplosion:
                        prefab = battleEffectsPref.TrapAirDirectExplosionPrefab;
                        break;
                    case Effect.TrapMomentoMoreExplosion:
                        prefab = battleEffectsPref.TrapMomentoMoreExplosionPrefab;
                        break;
                    case Effect.UnitTheftGold:
                        prefab = battleEffectsPref.UnitTheftGoldPrefab;
                        break;
                    case Effect.UnitTheftSteam:
                        prefab = battleEffectsPref.UnitTheftSteamPrefab;
                        break;
                    // Effects without a case here, such as Undefined or the icon bars, resolve
                    // only if the constructor already cached them; otherwise this logs an error
                    // and returns null.
                    default:
                        Debug.LogError("[BattlePoolManager] Undefined effect=" + effect);
                        return null;
                }

                // Neither failure caches anything, so each later call for the same effect repeats
                // the lookup and logs again.
                if (prefab == null)
                {
                    Debug.LogError("[BattlePoolManager] Null prefab for effect=" + effect);
                    return null;
                }

                pool = CreatePool(prefab, poolSizeIfEmpty);
                _cache[effect] = pool;
            }
            return pool;
        }



        /// <summary>
        /// Only TrapAir depends on level: level 2 gives TrapAirExplosion, and level 3 or above
        /// gives TrapAir3Explosion. Unknown types log a warning and return Undefined, for which
        /// GetPool later finds no prefab.
        /// </summary>
        public Effect GetTrapEffect(BulletType bulletType, int level = 0)
        {
            switch (bulletType)
            {
                case BulletType.TrapBomb:
                    return Effect.TrapBombExplosion;
                case BulletType.TrapBigBomb:
                    return Effect.TrapBigBombExplosion;
                case BulletType.TrapAir:
                    return level < 3 ? Effect.TrapAirExplosion : Effect.TrapAir3Explosion;
                case BulletType.TrapAirDirect:
                    return Effect.TrapAirDirectExplosion;
                case BulletType.TrapMomentoMore:
                    return Effect.TrapMomentoMoreExplosion;
            }
            Debug.LogWarning("Undefined trap bulletType=" + bulletType);
            return Effect.Undefined;
        }


        /// <summary>
        /// Adds count to the running total for effect and creates the entry on first use, so
        /// weights from buildings, units and spells all accumulate in one entry.
        /// </summary>
        private void AddEffect(Effect effect, float count)
        {
            float value;

            if (_effectsInc.TryGetValue(effect, out value))
                _effectsInc[effect] = value + count;
            else
                _effectsInc.Add(effect, count);
        }

        /// <summary>
        /// Spell demand depends only on the description id, and ids other than those below add
        /// nothing. Example: a fireball group of 2 adds 6 to Explosion.
        /// </summary>
        private void AddEffectAttackerSpell(int unitDescriptionId, int count)
        {
            switch (unitDescriptionId)
            {
                case 1://Lightning
                    {
                        AddEffect(Effect.Explosion, count);
                    }
                    break;
                case 2://Rage
                    {
                    }
                    break;
                case 3://Fireball
                    {
                        AddEffect(Effect.Explosion, count*3);
                    }
                    break;
            }
        }

        /// <summary>
        /// Each listed unit id adds per-unit weights multiplied by the group size, and unlisted ids
        /// add nothing. Example: 3 thieves on their own add 6 to BulletHit and 3.6 to each theft
        /// effect, which are rounded up later to 6 and 4.
        /// </summary>
        private void AddEffectUnit(int unitDescriptionId, int count)
        {
            switch (unitDescriptionId)
            {
                case 2://Archer
                    {
                        AddEffect(Effect.BulletUnitArcher, 1.5f*count);
                        AddEffect(Effect.ExplosionUnitArcher, 0.6f*count); // Because not always visible
                    }
                    break;
                case 4://Thief
                    {
                        AddEffect(Effect.BulletUnitThief, 2*count);
                        AddEffect(Effect.BulletHit, 2 * count);
                        AddEffect(Effect.UnitTheftGold, 1.2f * count);
                        AddEffect(Effect.UnitTheftSteam, 1.2f * count);
                    }
                    break;
                case 6://Eyebat
                    {
                        AddEffect(Effect.BulletUnitAir, 2 * count);
                        AddEffect(Effect.ExplosionBarrel, 2 * count);
                    }
                    break;
                case 7://Bazooka
                    {
                        AddEffect(Effect.BulletUnitBazooka, 1.1f * count); // Because not always visible
                        AddEffect(Effect.ExplosionUnitBazooka, 1.1f * count);//Because not always visible
                    }
                    break;
                case 8://Healer
                    {
                        AddEffect(Effect.BulletUnitHealer1, count);
                        AddEffect(Effect.BulletUnitHealer2, count);
                        AddEffect(Effect.BulletUnitHealer3, count);
                    }
                    break;
                case 9://Dragon
                    {
                        AddEffect(Effect.BulletUnitDragon, count * 2);
                        AddEffect(Effect.ExplosionDragon, count * 2);
                    }
                    break;

                case 18://BabyDragon
                    {
                        AddEffect(Effect.BulletUnitBabyDragon, count*2.1f);
                    }
                    break;

                case 10://Letank
                    {
                        AddEffect(Effect.MachineGunFlash, count);
                        AddEffect(Effect.MachineGunSplash, count);
                        AddEffect(Effect.BulletHitOnHelicopter, count);
                    }
                    break;
                case 15://Clipper
                    {
                        AddEffect(Effect.BulletUnitPveClipper, count );
                        AddEffect(Effect.ExplosionBarrel, count);
                    }
                       break;
            }
        }

        /// <summary>
        /// Each building adds one fixed set of weights whatever its level; only traps vary, because
        /// their explosion type depends on level. Example: one air turret adds 2.1 to
        /// BulletTurretAir and to ExplosionBarrel, and each rounds up to 3 if nothing else adds to
        /// them.
        /// </summary>
        private void AddEffectBuilding(BuildingDescription dsc, int level)
        {
            switch (dsc.SpecialType)
            {
                case SpecialBuilding.TurretCannon:
                    {
                        AddEffect(Effect.BulletTurret, 1);
                        AddEffect(Effect.BulletHit, 0.3f);//Because not always visible
                    }
                    break;
                case SpecialBuilding.TurretMortar:
                    {
                        AddEffect(Effect.BulletTurretMortar, 1);
                        AddEffect(Effect.Explosion, 0.3f);//Because not always visible
                    }
                    break;
                case SpecialBuilding.TurretSungun:
                    {
                        AddEffect(Effect.BulletTurretSungun, 1);
                        AddEffect(Effect.ExplosionSungun, 1.1f);//Because not always visible
                    }
                    break;
                case SpecialBuilding.TurretSniper:
                    {
                        AddEffect(Effect.BulletTurretSniper, 1);
                        AddEffect(Effect.BulletSniperHit, 1.1f);
                    }
                    break;
                case SpecialBuilding.TurretAir:
                    {
                        AddEffect(Effect.BulletTurretAir, 2.1f);
                        AddEffect(Effect.ExplosionBarrel, 2.1f);
                    }
                    break;
                case SpecialBuilding.Trap:
                    {
                        // The level description is cast to TrapLevel, so a trap description must
                        // return a TrapLevel for every level. With a weight of 0.5, two traps of
                        // one kind share one instance.
                        AddEffect(GetTrapEffect(((TrapLevel)dsc.Level(level)).ShooterDesc.BulletType, level), 0.5f);
                        // Loading the war prefab with AddToPrerender as its callback lets the
                        // prefab's materials be collected for warm-up before the battle.
                        Share.PrefabLinks.Buildings.LoadBuildingPrefab(dsc, level, BuildingDestination.War, AddToPrerender);
                    }
                    break;
                case SpecialBuilding.TurretTesla:
                    {
                        AddEffect(Effect.BulletTurretTesla, 2f);
                        AddEffect(Effect.TeslaAppeared, 2);
                        Share.PrefabLinks.Buildings.LoadBuildingPrefab(dsc, level, BuildingDestination.War, AddToPrerender);
                    }
                    break;
                case SpecialBuilding.TurretBomber:
                    {
                        AddEffect(Effect.ExplosionFlameThrower, 6);
                    }
                    break;
            }
        }

        /// <summary>
        /// Callback for LoadBuildingPrefab; the name is not used, and assets that are not
        /// GameObjects are ignored.
        /// </summary>
        private void AddToPrerender(string prefabname, Object prefab)
        {
            var prefabGo = prefab as GameObject;
            if (prefabGo != null)
                MaterialWarmUp.CollectMaterialsFromObject(prefabGo);
        }

        /// <summary>
        /// GetPool receives poolSize as the creation size, so a new pool starts at that size, and
        /// SetPoolSize then resizes a pool that already existed. A null pool (unmapped effect or
        /// missing prefab) is skipped.
        /// </summary>
        void SetPoolSize(Effect effect, int poolSize)
        {
            var pool = GetPool(effect, poolSize);
            if (pool != null)
                pool.SetPoolSize(poolSize);
        }
    }
}
