/*
 * Holds inspector-assigned prefab references for battle visuals on a Unity component: projectiles,
 * hit and explosion effects, trap blasts, and resource collect and theft effects. PrefabLinks
 * finds it among its children through its BattleEffects accessor. GetResourceCollectEffect is the
 * only member with logic, and it picks the in-battle collect prefab for a resource.
 */
namespace BelriNex.Unity.Game
{
    using BelriNex.Model.Types;
    using UnityEngine;

    public class PrefabBattleLinks : MonoBehaviour
    {
        [Header("Эффекты для боевки")]
        public GameObject BulletTurretPrefab;
        public GameObject BulletTurretMortarPrefab;
        public GameObject BulletTurretAirPrefab;
        public GameObject BulletTurretSungunPrefab;
        public GameObject BulletTurretSniperPrefab;

        public GameObject BulletUnitArcherPrefab;
        public GameObject BulletUnitThiefPrefab;
        public GameObject BulletUnitAirPrefab;
        public GameObject BulletUnitBazookaPrefab;
        /// <summary>
        /// Unlike the other bullet slots, healer bullets are an array of prefabs, so callers index
        /// into it instead of reading a single reference.
        /// </summary>
        public GameObject[] BulletUnitHealerPrefab;

        public GameObject BulletHit;
        public GameObject BulletHitSniperPrefab;
        public GameObject BulletHitOnHelicopter;

        public GameObject BulletMachineGunSplash;
        public GameObject BulletMachineGunFlash;

        public GameObject TeslaAppearedPrefab;
        public GameObject BulletTurretTeslaPrefab;
        public GameObject BulletTurretCrossbowPrefab;
        public GameObject BulletUnitPveClipper;
        public GameObject BulletUnitDragon;
        public GameObject BulletUnitBabyDragon;

        public GameObject IslansDustFallingPrefab;

        public GameObject ExplosionPrefab;
        public GameObject ExplosionArcherPrefab;
        public GameObject ExplosionBazookaPrefab;
        public GameObject ExplosionBarrelPrefab;
        public GameObject ExplosionSungunPrefab;
        public GameObject ExplosionDragonPrefab;
        public GameObject ExplosionLetankPrefab;
        public GameObject ExplosionFlameThrower;

        [Header("Ловушки")]
        public GameObject TrapBombExplosionPrefab;
        public GameObject TrapBigBombExplosionPrefab;
        public GameObject TrapAirExplosionPrefab;
        public GameObject TrapAir3ExplosionPrefab;
        public GameObject TrapAirDirectExplosionPrefab;
        public GameObject TrapMomentoMoreExplosionPrefab;

        [Header("Ресурсы")]
        public GameObject GoldCollectWarPrefab;
        public GameObject SteamCollectWarPrefab;

        public GameObject UnitTheftGoldPrefab;
        public GameObject UnitTheftSteamPrefab;

        [Header("Попадания в здания")]
        public ConfigBuildingBullets BuildingBullets;

        /// <summary>
        /// Only Gold and Steam have in-battle collect effects. Any other resource, Gems included,
        /// logs an error and returns null, so callers must handle a null prefab.
        /// </summary>
        public GameObject GetResourceCollectEffect(ResourceId resource)
        {
            switch (resource)
            {
                case ResourceId.Gold:
                    return this.GoldCollectWarPrefab;
                case ResourceId.Steam:
                    return this.SteamCollectWarPrefab;
            }

            Debug.LogError("Wrong ResourceCollectEffect for " + resource);
            return null;
        }
    }
}
