/*
 * Acts as the root directory of scene-wide assets: inspector-assigned prefabs, materials and
 * shaders, plus child link components for buildings, creatures, battle effects, units, PVE, intro,
 * UI, audio and sprites, each found lazily. Every child accessor searches the hierarchy with
 * GetComponentInChildren on first use and caches what it finds. The bundle-loaded flags and the
 * lookup helpers all read through these accessors, so those components must sit under this object.
 * The island helpers turn a size from 2 to 5 into the matching BuildingLinks field, and the icon,
 * sprite and collect helpers map enum values to UiLinks prefabs or to this object's own fields.
 */
namespace BelriNex.Unity.Game
{
    using System;
    using Model.Types;
    using BelriNex.Unity.Game.Storage;
    using BelriNex.Unity.Game.Ui;
    using UnityEngine;

    public class PrefabLinks : MonoBehaviour
    {
        [Header("Камера и все важное")]
        public GameObject MainScenePrefab;

        [Header("Камера для моделей в инфе")]
        public GameObject UiModelCamera;
        public GameObject UiUnitsModelCamera;

        [Header("Отображение фона для UI")]
        public GameObject UiBackgroundPrefab;

        [Header("Отображение фона для UI через 3D Quad")]
        public GameObject UiBackground3DPrefab;

        [Header("Материалы UI")]
        public Material GSMaterial;

        public Material SepiaMaterial;

        public Material TintOverlayMaterial;

        [Header("Сеточка под зданиями")]
        public Material GridHomeEmpty;

        public Material GridHomeSelected;

        public Material GridHomeError;

        public Material GridHomeBorder;

        public Material GridHomeObastacleBorder;

        public Material GridEnemyEmpty;

        public Material GridEnemyBorder;

        [Header("Эффекты")]
        public GameObject GoldCollectingPrefab;

        public GameObject SteamCollectingPrefab;

        public GameObject GemsCollectingPrefab;

        public GameObject AchievementGemsCollectingPrefab;

        public GameObject BirdFeathersPrefab;

        [Header("Обучение")]
        public GameObject TutorialArrowPrefab;

        public GameObject TutorialResetCameraHintPrefab;

        public GameObject TutorialRotatesMiniPrefab;

        public GameObject TutorialRotatesMouseMiniPrefab;

        [Space]
        public Shader DebugShader;

        public GameObject DebugCell;

        #region Сохранение

        /// <summary>
        /// These caches stay null until their accessor first runs. If a search finds nothing, the
        /// field stays null and the next access searches again.
        /// </summary>
        private BackgroundEnvironment _bgScript;

        private BuildingLinks _buildings;
        private CreaturesLinks _creatures;
        private PrefabBattleLinks _prefabBattleLinks;
        private UnitLinks _unitLinks;
        private PveLinks _pveLinks;
        private IntroLinks _introLinks;
        private AudioLinks _audioLinks;
        /// <summary>
        /// Filled by GetFonts, which searches only this GameObject and not its children.
        /// </summary>
        private FontsLinks _fontsLinks;

        private SpriteLinks _spritesLinks;
        private UiLinks _uiLinks;

        /// <summary>
        /// ReferenceEquals tests only for a real C# null and bypasses Unity's overloaded ==, so a
        /// cached component that Unity later destroys is not searched for again.
        /// GetComponentInChildren also checks this object itself and, by default, only active
        /// children. Every accessor below follows the same pattern.
        /// </summary>
        public BackgroundEnvironment BgScript
        {
            get
            {
                if (ReferenceEquals(this._bgScript, null))
                {
                    this._bgScript = this.GetComponentInChildren<BackgroundEnvironment>();
                }

                return this._bgScript;
            }
        }

        public BuildingLinks Buildings
        {
            get
            {
                if (ReferenceEquals(this._buildings, null))
                {
                    this._buildings = this.GetComponentInChildren<BuildingLinks>();
                }

                return this._buildings;
            }
        }

        public CreaturesLinks Creatures
        {
            get
            {
                if (ReferenceEquals(this._creatures, null))
                {
                    this._creatures = this.GetComponentInChildren<CreaturesLinks>();
                }

                return this._creatures;
            }
        }

        public PrefabBattleLinks BattleEffects
        {
            get
            {
                if (ReferenceEquals(this._prefabBattleLinks, null))
                {
                    this._prefabBattleLinks = GetComponentInChildren<PrefabBattleLinks>();
                }

                return this._prefabBattleLinks;
            }
        }

        public UnitLinks UnitLinks
        {
            get
            {
                if (ReferenceEquals(this._unitLinks, null))
                {
                    this._unitLinks = this.GetComponentInChildren<UnitLinks>();
                }

                return this._unitLinks;
            }
        }

        public PveLinks PveLinks
        {
            get
            {
                if (ReferenceEquals(this._pveLinks, null))
                {
                    this._pveLinks = this.GetComponentInChildren<PveLinks>();
                }

                return this._pveLinks;
            }
        }

        public IntroLinks IntroLinks
        {
            get
            {
                if (ReferenceEquals(this._introLinks, null))
                {
                    this._introLinks = this.GetComponentInChildren<IntroLinks>();
                }

                return this._introLinks;
            }
        }

        public UiLinks UiLinks
        {
            get
            {
                if (ReferenceEquals(this._uiLinks, null))
                {
                    this._uiLinks = this.GetComponentInChildren<UiLinks>();
                }

                return this._uiLinks;
            }
        }

        public AudioLinks AudioLinks
        {
            get
            {
                if (ReferenceEquals(this._audioLinks, null))
                {
                    this._audioLinks = this.GetComponentInChildren<AudioLinks>();
                }

                return this._audioLinks;
            }
        }

        public SpriteLinks SpritesLinks
        {
            get
            {
                if (ReferenceEquals(this._spritesLinks, null))
                {
                    this._spritesLinks = this.GetComponentInChildren<SpriteLinks>();
                }

                return this._spritesLinks;
            }
        }

        /// <summary>
        /// A missing BuildingLinks or UnitLinks counts as loaded, so the flag is true when neither
        /// is present. When both are present, both must report AllBundlesLoaded. Unity's == is used
        /// here, so a destroyed component also counts as missing.
        /// </summary>
        public bool BuildingBundlesLoaded
        {
            get
            {
                return (this.Buildings == null || this.Buildings.AllBundlesLoaded) &&
                       (this.UnitLinks == null || this.UnitLinks.AllBundlesLoaded);
            }
        }

        /// <summary>
        /// Same rule as above: if UiLinks is absent, UI bundles are treated as loaded.
        /// </summary>
        public bool UiBundlesLoaded
        {
            get
            {
                return this.UiLinks == null || this.UiLinks.AllBundlesLoaded;
            }
        }

        #endregion Сохранение

        /// <summary>
        /// Sizes 2 to 5 map to the island arrays in BuildingLinks. Any other size logs an error and
        /// returns null. Buildings must have been found, or reading its fields throws a
        /// NullReferenceException.
        /// </summary>
        public GameObject[] GetIslandsBySize(int size)
        {
            switch (size)
            {
                case 2: return this.Buildings.IslandSize2;
                case 3: return this.Buildings.IslandSize3;
                case 4: return this.Buildings.IslandSize4;
                case 5: return this.Buildings.IslandSize5;
                default:
                    Debug.LogError("Wrong island size=" + size);
                    return null;
            }
        }

        /// <summary>
        /// Same size mapping as GetIslandsBySize, but it returns the single moving-island prefab
        /// for that size.
        /// </summary>
        public GameObject GetMovingIslandBySize(int size)
        {
            switch (size)
            {
                case 2:
                    return this.Buildings.MovingIslandSize2;
                case 3:
                    return this.Buildings.MovingIslandSize3;
                case 4:
                    return this.Buildings.MovingIslandSize4;
                case 5:
                    return this.Buildings.MovingIslandSize5;
                default:
                    Debug.LogError("Wrong island size=" + size);
                    return null;
            }
        }

        /// <summary>
        /// Only size 4 uses withHole. With it set, size 4 returns InfoIslandAngar instead of
        /// InfoIslandSize4. Sizes 2, 3 and 5 ignore the flag.
        /// </summary>
        public GameObject GetInfoIslandBySize(int size, bool withHole)
        {
            switch (size)
            {
                case 2:
                    return this.Buildings.InfoIslandSize2;
                case 3:
                    return this.Buildings.InfoIslandSize3;
                case 4:
                    return withHole ? this.Buildings.InfoIslandAngar : this.Buildings.InfoIslandSize4;
                case 5:
                    return this.Buildings.InfoIslandSize5;
                default:
                    Debug.LogError("Wrong island size=" + size);
                    return null;
            }
        }

        public FontsLinks GetFonts()
        {
            // Uses ?? so the GetComponent search runs only while the field is a real C# null, then
            // keeps the result.
            return this._fontsLinks ?? (this._fontsLinks = this.GetComponent<FontsLinks>());
        }

        /// <summary>
        /// Each icon type maps to a fixed prefab name that UiLinks resolves. Unlike the other
        /// helpers here, an unmapped type throws an exception instead of logging and returning
        /// null.
        /// </summary>
        public GameObject GetIconPrefab(UiIconType iconType)
        {
            switch (iconType)
            {
                case UiIconType.CollectGold:
                    return this.UiLinks.GetPrefab("IconCollectGold");
                case UiIconType.CollectSteam:
                    return this.UiLinks.GetPrefab("IconCollectSteam");
                case UiIconType.BuildProgressbar:
                    return this.UiLinks.GetPrefab("ProgressBar");
                case UiIconType.Crowded:
                    return this.UiLinks.GetPrefab("Crowded");
                case UiIconType.Barracks:
                    return this.UiLinks.GetPrefab("BarraksTimer");
                case UiIconType.Spell:
                    return this.UiLinks.GetPrefab("SpellTimer");
                case UiIconType.Laboratory:
                    return this.UiLinks.GetPrefab("LaboratoryTimer");
                case UiIconType.PveShip:
                    return this.UiLinks.GetPrefab("PveShipStatus");
                case UiIconType.AddResource:
                    return this.UiLinks.GetPrefab("AddResources");
                case UiIconType.Observatory:
                    return this.UiLinks.GetPrefab("ObservatoryClickme");
                case UiIconType.VideoAds:
                    return this.UiLinks.GetPrefab("IconVideoAds");
                case UiIconType.SelectedBuildingName:
                    return this.UiLinks.GetPrefab("SelectedBuildingName");
            }

            throw new Exception("Undefined UiIconType=" + iconType);
        }

        /// <summary>
        /// Returns null when UiLinks is absent. Otherwise the sprite is chosen by the enum's
        /// integer value, so the UiResourceSprite array order must follow the ResourceId values.
        /// </summary>
        public Sprite GetResourceSprite(ResourceId resource)
        {
            var allSprites = this.UiLinks;
            if (allSprites == null)
            {
                return null;
            }

            return this.UiLinks.Sprites.UiResourceSprite[(int)resource];
        }

        /// <summary>
        /// The prefab name is built from the enum's numeric value; for example, a resource with
        /// value 2 looks up "UiCollect_2". Returns null when UiLinks is absent.
        /// </summary>
        public GameObject GetUiResCollectPrefab(ResourceId resource)
        {
            return this.UiLinks == null ? null : this.UiLinks.GetPrefab("UiCollect_" + (int)resource);
        }

        /// <summary>
        /// The base-view counterpart of the battle version: it also handles Gems, and like that
        /// version it logs an error and returns null for any other resource.
        /// </summary>
        public GameObject GetResourceCollectEffect(ResourceId resource)
        {
            switch (resource)
            {
                case ResourceId.Gems:
                    return this.GemsCollectingPrefab;
                case ResourceId.Gold:
                    return this.GoldCollectingPrefab;
                case ResourceId.Steam:
                    return this.SteamCollectingPrefab;
            }

            Debug.LogError("Wrong ResourceCollectEffect for " + resource);
            return null;
        }
    }
}
