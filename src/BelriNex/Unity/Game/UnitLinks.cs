/*
 * Holds the unit and spell assets assigned in the inspector: unbundled prefabs, a bundle list,
 * icons, shaders and tutorial prefabs. Prefab names are built from weapon type, description id,
 * level and model type. When a bundle list is present, the level is lowered until the list
 * contains a matching name. Init must run before loading, because it initialises the bundle list
 * and registers the unbundled units as direct links. LoadHighpoly fetches a prerender prefab whose
 * materials are warmed up on the first callback, and UnloadHighpoly releases high-poly bundles
 * again.
 */
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using BelriNex.Model.Types;
using BelriNex.Unity.Game.Components;
using Unity.Bundles;
using Unity.GameEngine;
using UnityEngine;
using Object = UnityEngine.Object;
using System;

namespace BelriNex.Unity.Game
{
    public class UnitLinks : MonoBehaviour
    {
        /// <summary>
        /// Unit description ids used to pick icons and prefab names; before names are built, ids 11
        /// and 16 are mapped to 7 and 10.
        /// </summary>
        public const int UnitIdMelee = 1;
        public const int UnitIdArcher = 2;
        public const int UnitIdTankGiant = 3;
        public const int UnitIdThief = 4;
        public const int UnitIdWallBomber = 5;
        public const int UnitIdAir = 6;
        public const int UnitIdBazooka = 7;
        public const int UnitIdHealer = 8;
        public const int UnitIdDragon = 9;
        public const int UnitIdTutorial = 10;
        public const int UnitIdTutorialBazooka = 11;
        public const int UnitIdPiranya = 12;
        public const int UnitIdMehastraj = 13;
        public const int UnitIdRobopila = 14;
        public const int UnitIdClipper = 15;
        public const int UnitIdTutorialClone = 16;
        public const int UnitIdLetank = 17;
        public const int UnitIdBabyDragon = 18;

        /// <summary>
        /// Spell ids used by GetSpellSprite.
        /// </summary>
        public const int SpellIdShell = 1;
        public const int SpellIdMedkit = 2;
        public const int SpellIdAoe = 3;

        /// <summary>
        /// Variant passed to UnitPrefabId; spell prefab names ignore it.
        /// </summary>
        public enum ModelType
        {
            Common,
            HighPoly,
            LowPoly
        }

        [Header("Юниты не попавшие в бандлы")]
        public GameObject[] UnitsWithoutBundle;

        [Header("Юниты подгружаемые из бандлов")]
        public ConfigWithBundleList BundleObjectsList;

        [Header("Тени под юнитами")]
        public GameObject UnitShadowDefPrefab;

        [Header("Шейдер засасывания")]
        public Shader UnitCollapsingOpaque;
        public Shader UnitCollapsingTransparent;

        [Header("Иконки юнитов")]
        public Sprite ArcherImage;
        public Sprite MeleeImage;
        public Sprite TankImage;
        public Sprite ThiefImage;
        public Sprite WallbomberImage;
        public Sprite AirImage;
        public Sprite BazookaImage;
        public Sprite HealerImage;
        public Sprite DragonImage;
        public Sprite LetankImage;
        public Sprite BabyDragonImage;
        public Sprite OthersImage;

        [Header("Иконки спелов")]
        public Sprite ShellImage;
        public Sprite MedkitImage;
        public Sprite AOEImage;

        [Header("Строитель")]
        public GameObject UnitBuilderPrefab;

        [Header("Туториал")]
        public GameObject TutorialUnitSpawnPrefab;
        public GameObject TutorialUnitMultySpawnPrefab;
        public GameObject TutorialEnemyTransporterShip;

        /// <summary>
        /// Set on the first high-poly load callback, so later callbacks return at once.
        /// </summary>
        private bool _highpolyInited;

        /// <summary>
        /// Without a bundle list nothing has to load, so loading counts as done.
        /// </summary>
        public bool AllBundlesLoaded { get { return BundleObjectsList == null || BundleObjectsList.Done; } }

        public void Init(ConfigWithBundleLinks configWithoutBundles)
        {
            if (BundleObjectsList != null)
            {
                BundleObjectsList.Init(configWithoutBundles);
                // Unbundled prefabs are copied into an Object array and registered with the bundle
                // list; without a bundle list, Init does nothing.
                Object[] directLinks = new Object[UnitsWithoutBundle.Length];
                for (int i = 0; i < UnitsWithoutBundle.Length; i++)
                    directLinks[i] = UnitsWithoutBundle[i];
                BundleObjectsList.AddDirectLinks(directLinks);
            }
        }

        public string GetPrefabName(WeaponType type, int descriptionId, int level, ModelType modelType = ModelType.Common)
        {
            // Without a bundle list the requested level is used as is; with one, the highest
            // existing level not above it is used, and never less than 1.
            if (BundleObjectsList != null)
                level = Math.Max(1, GetWeaponPrefabLevel(type, descriptionId, level, modelType));

            return GetPrefabNameWithoutCheck(type, descriptionId, level, modelType);
        }

        public void LoadWeaponPrefab(WeaponType type, int descriptionId, int level, ConfigWithBundleList.PrefabLoadedFromBundle handler, ModelType modelType = ModelType.Common)
        {
            // Resolves the name with level fallback, then loads it; both overloads use
            // BundleObjectsList without a null check, so it must be set.
            LoadWeaponPrefab(GetPrefabName(type, descriptionId, level, modelType), handler);
        }

        public void LoadWeaponPrefab(string prefabName, ConfigWithBundleList.PrefabLoadedFromBundle handler)
        {
            BundleObjectsList.LoadPrefab(prefabName, handler);
        }

        /// <summary>
        /// Counts down from the requested level until the bundle list contains that name, e.g.
        /// level 5 with only levels 1 to 3 present returns 3. Returns 0 when nothing matches or the
        /// level starts at 0 or below, and GetPrefabName raises that to 1.
        /// </summary>
        public int GetWeaponPrefabLevel(WeaponType type, int descriptionId, int level, ModelType modelType)
        {
            for (; level > 0; level--)
            {
                if (BundleObjectsList.ContainPrefabName(GetPrefabNameWithoutCheck(type, descriptionId, level, modelType)))
                    break;
            }
            return level;
        }

        [SuppressMessage("ReSharper", "ConditionIsAlwaysTrueOrFalse")]
        public void Clear()
        {
            // Lists that use direct links are left untouched.
            if (BundleObjectsList != null && !BundleObjectsList.UseDirectLinks)
                BundleObjectsList.Clear();
        }

        public void LoadHighpoly()
        {
            if (BundleObjectsList != null)
                BundleObjectsList.LoadPrefab("Units-HP-Prerender", OnHighpolyBundleLoaded);
        }

        public void UnloadHighpoly()
        {
            if (BundleObjectsList != null && !BundleObjectsList.UseDirectLinks)
            {
                // Marks bundles whose names contain "_hp" as unused, then asks the list to unload
                // unused bundles.
                BundleObjectsList.ResetUsedBundles(bundle => bundle.Contains("_hp"));
                BundleObjectsList.UnloadUnusedBundles();
            }
        }

        public Sprite GetWeaponSprite(WeaponType type, int wId, int wLevel = 0)
        {
            switch (type)
            {
                case WeaponType.Unit:
                    return GetUnitSprite(wId, wLevel);
                case WeaponType.Spell:
                    return GetSpellSprite(wId, wLevel);
                default:
                    // Any weapon type other than Unit or Spell throws.
                    throw new Exception("Undefined WeaponType=" + type);
            }
        }

        public Sprite GetUnitSprite(int unitId, int unitLevel)
        {
            // Ids listed without an icon return null, while ids not listed at all log a warning
            // and fall back to OthersImage.
            switch (unitId)
            {
                case UnitIdMelee:
                    return MeleeImage;
                case UnitIdArcher:
                    return ArcherImage;
                case UnitIdTankGiant:
                    return TankImage;
                case UnitIdThief:
                    return ThiefImage;
                case UnitIdWallBomber:
                    return WallbomberImage;
                case UnitIdAir:
                    return AirImage;
                case UnitIdBazooka:
                case UnitIdTutorialBazooka:
                    return BazookaImage;
                case UnitIdHealer:
                    return HealerImage;
                case UnitIdDragon:
                    return DragonImage;
                case UnitIdLetank:
                    return LetankImage;
                case UnitIdBabyDragon:
                    return BabyDragonImage;
                case UnitIdTutorial:
                case UnitIdPiranya:
                case UnitIdMehastraj:
                case UnitIdRobopila:
                case UnitIdClipper:
                case UnitIdTutorialClone:
                    return null;
                default:
                    Debug.LogWarning("Undefined UnitSprite for unitId=" + unitId);
                    return OthersImage;
            }
        }

        public Sprite GetSpellSprite(int id, int level)
        {
            switch (id)
            {
                case SpellIdShell:
                    return ShellImage;
                case SpellIdMedkit:
                    return MedkitImage;
                case SpellIdAoe:
                    return AOEImage;
                default:
                    // Unknown spell ids fall back to OthersImage without a warning.
                    return OthersImage;
            }
        }

        private string GetPrefabNameWithoutCheck(WeaponType type, int descriptionId, int level, ModelType modelType)
        {
            // Tutorial variants reuse the prefabs of their regular units.
            if (descriptionId == UnitIdTutorialBazooka)
                descriptionId = UnitIdBazooka;
            else if(descriptionId == UnitIdTutorialClone)
                descriptionId = UnitIdTutorial;

            switch (type)
            {
                case WeaponType.Unit:
                    return UnitPrefabId.GetPrefabId(descriptionId, level, modelType);
                case WeaponType.Spell:
                    return SpellPrefabId.GetPrefabId(descriptionId, level);
                default:
                    throw new ArgumentOutOfRangeException("type", type, null);
            }
        }

        private void OnHighpolyBundleLoaded(string prefabname, Object prefab)
        {
            if(_highpolyInited)
                return;

            // The flag is set before the type check, so only the first callback is acted on, even
            // when its prefab is not a GameObject.
            _highpolyInited = true;
            var gameObject = prefab as GameObject;
            if (gameObject != null)
            {
                Debug.Log("Start prerender highpoly units shaders");
                MaterialWarmUp.CollectMaterialsFromObject(gameObject);
                MaterialWarmUp.WarmUp();
            }
            else
                Debug.LogWarning("Error load 'Units-HP-Prerender'");
        }
    }
}
