/*
 * Holds the scene references the PvE map view needs, and groups small PvE and quest helpers beside
 * them. PveLinks is a MonoBehaviour. It keeps ship prefabs per level, path-drawing prefabs, fog
 * materials and colours, and a bundle-backed list of island prefabs, which it initializes, queries
 * and clears. DrawPathLinks and DrawPath are serializable groups of path prefabs that appear in
 * the inspector. PveUtils reads shared user and map state to unload the ship's hold, compute
 * statistics and pick neighbouring cells. It also keeps the last clicked company in static fields
 * so a later HQ check can compare against it. QuestLinks maps quest hint and button icon names to
 * sprites and loads or unloads them.
 */
using System.Collections.Generic;
using Common.Geometry;
using BelriNex.Model.Config;
using BelriNex.Unity.Game.Components.Pve;
using Unity.Bundles;
using Unity.Localization;
using UnityEngine;

namespace BelriNex.Unity.Game
{
    public class PveLinks : MonoBehaviour
    {
        public GameObject[] ShipsByLevel;
        public GameObject UnknownMonster;

        [Header("Отображение дорожки")] public DrawPathLinks DisplayPath;

        [Header("Туман войны")] public Material PveCloudsMaterial;
        public Material PveCloudsClosedMaterial;
        public Material PveCloudsOpaqueMaterial;
        public Material PveCloudsTransparentMaterial;
        public Material PveCloudHillsMaterial;
        public Material PveCloudHillPlanesMaterial;
        public Color    PveFogNormalColor;
        public Color    PveFogToExploreColor;
        public Color    PveFogExploredColor;
        public Color    PveCloudsNormalColor;
        public Color    PveCloudsToExploreColor;
        public Color    PveCloudsExploredColor;
        public Color    PveCloudsLowerBorderColor;
        public Color    PveCloudsUpperBorderColor;
        public Color    PveCloudsHillBottomColor;
        public Color    PveCloudsHillTopColor;
        public Color    PveCloudsHillTopBorderColor;

        public GameObject ExploringCell;
        public GameObject HighlightCell;
        public GameObject FactoryExplosion;

        [Header("Объекты подгружаемые из bundle")]
        public PveConfigWithBundleList PveObjectsList;

        #region Bundles

        /// <summary>
        /// True only when the list reports Done and the bundle named "pve1" is loaded; either
        /// condition alone is not enough.
        /// </summary>
        public bool AllBundlesLoaded {
            get { return PveObjectsList.Done && PveObjectsList.IsBundleLoaded("pve1"); }
        }

        public void Init(ConfigWithBundleLinks configWithoutBundles)
        {
            PveObjectsList.Init(configWithoutBundles);
        }

        #endregion

        #region Ships

        public GameObject GetShip(int level)
        {
            // Out-of-range levels snap to the nearest entry: with 5 prefabs, level 0 gives index 0
            // and level 9 gives index 4. ShipsByLevel must not be empty.
            int idx = Mathf.Clamp(level, 1, ShipsByLevel.Length) - 1;
            return ShipsByLevel[idx];
        }

        #endregion

        #region Bundle prefabs

        public PveConfigWithBundleList.PveMapOneIslandPrefabConfig[] GetAllIslands()
        {
            return PveObjectsList.Islands;
        }

        public bool LoadPrefab(string prefabName, ConfigWithBundleList.PrefabLoadedFromBundle handler)
        {
            return PveObjectsList.LoadPrefab(prefabName, handler);
        }

        public void UnloadBundles()
        {
            PveObjectsList.Clear();
        }

        /// <summary>
        /// Built lazily on the first GetTreasureName call and never rebuilt afterwards, so later
        /// config changes are not picked up.
        /// </summary>
        private KeyValuePair<int, string>[] _treasureNames;

        public string GetTreasureName(int sumAwards)
        {
            if (_treasureNames == null) {
                // Each config entry stores the threshold as a numeric string in Value and the name
                // in Key, so the pair is flipped here; a non-numeric Value makes int.Parse throw.
                var names = Share.ConfigCity.Misc.NameSumAward;
                _treasureNames = new KeyValuePair<int, string>[names.Length];
                for (var i = 0; i < names.Length; ++i) {
                    var item = names[i];
                    var key = int.Parse(item.Value);
                    _treasureNames[i] = new KeyValuePair<int, string>(key, item.Key);
                }
            }
            // Returns the first entry, in config order, whose threshold is at least sumAwards.
            // With thresholds 100 and 500, a sum of 300 gets the second name and a sum of 600 gets
            // null. The order therefore only behaves as a range lookup if the config lists
            // thresholds ascending.
            foreach (var nameInfo in _treasureNames) {
                if (sumAwards <= nameInfo.Key) {
                    return nameInfo.Value;
                }
            }
            return null;
        }

        #endregion
    }

    [System.Serializable]
    public class DrawPathLinks
    {
        public GameObject Arrows;
        public GameObject CircleAroundShip;
        public DrawPath Planned;
        public DrawPath OverSmall;
        public DrawPath OverBig;
        public DrawPath Done;
        public DrawPath Back;
        public DrawPath Tutorial;
    }

    [System.Serializable]
    public class DrawPath
    {
        public GameObject Begin;
        public GameObject End;
        public GameObject Line;
        public GameObject Rotate;
        public GameObject Action;
        public GameObject ActionRotate;
        public GameObject ActionEnd;
    }

    public static class PveUtils
    {
        #region UnloadHold

        /// <summary>
        /// The reply to the call with false decides the outcome. Only on Success is the call
        /// repeated with true, and the hold contents before minus after are returned as the
        /// unloaded resources. A full storage shows a warning and returns null; any other reply is
        /// logged as an error and returns null.
        /// </summary>
        public static BelriNex.Model.Types.Resources? DoUnloadHold()
        {
            var reply = Share.Client.Pve.UnloadHold(false);
            switch (reply) {
                case BelriNex.Model.User.PveReply.StorageFilled:
                    Ui.MessageBoxLayer.Warning("Warning.StorageFilled".Lang(), true);
                    break;
                case BelriNex.Model.User.PveReply.Success:
                    var was = Share.User.Pve.Map.Ship.Hold;
                    Share.Client.Pve.UnloadHold(true);
                    return was - Share.User.Pve.Map.Ship.Hold;
                default:
                    Debug.LogError("DoUnloadHold reply=" + reply);
                    break;
            }
            return null;
        }

        #endregion

        #region Stat 

        public static int RevealedPercent()
        {
            // Multiplies by 100 before dividing so the integer division keeps precision: 37
            // revealed of 150 hidden cells gives 3700 / 150 = 24. The result is truncated, not
            // rounded.
            return (int)(Share.User.Statistics[BelriNex.Model.User.StatisticId.PveRevealed] * 100 / Share.User.Pve.Map.ConfigMap.HiddenCells);
        }
        #endregion


        /// <summary>
        /// True only when the quest starts by spawning monsters and the fight's first monster id is
        /// one of them; a null fight or any other start action gives false.
        /// </summary>
        public static bool IsCorrectQuestMob(Quest quest, PveFight pveFight)
        {
            var p = quest.StartAction as SpawnMonsterAction;
            if (p != null && pveFight != null) {
                var fightMobId = pveFight.FirstMonsterId;
                foreach (int mobId in p.Monsters) {
                    if (mobId == fightMobId) {
                        return true;
                    }
                }
            }
            return false;
        }

        #region Challange paths

        /// <summary>
        /// Compares against the type remembered by the last OnCompanyClick, so that call must come
        /// first. Either value being 0 or 1 skips the check. A mismatch is only logged with the
        /// stored company name and coordinates; nothing is returned or blocked.
        /// </summary>
        public static void CheckCompanyHqCorrect(int pveHqId)
        {
            if (_lastPveHq > 1 && pveHqId > 1 &&
                _lastPveHq != pveHqId) {
                Debug.LogError("Wrong PveHqId=" + pveHqId +
                               " at [" + ViewPve.CoordXToString(_lastPveHqCompanyPos.X, false) + ":" +
                               ViewPve.CoordYToString(_lastPveHqCompanyPos.Y, false) +
                               "] for company=" + _lastPveHqCompanyName + " need type=" + _lastPveHq);
            }
        }

        /// <summary>
        /// Static state written by OnCompanyClick and read by CheckCompanyHqCorrect; all three stay
        /// at their defaults until the first click.
        /// </summary>
        private static int _lastPveHq;
        private static string _lastPveHqCompanyName;
        private static Vector _lastPveHqCompanyPos;

        public static void OnCompanyClick(string campaignName, Vector pos, PveMapIsland.PveFactoryType factoryType)
        {
            _lastPveHqCompanyName = campaignName;
            _lastPveHqCompanyPos = pos;
            // None stores 0, which disables the check above. An unlisted type leaves _lastPveHq
            // from the previous click while name and position are already overwritten.
            switch (factoryType) {
                case PveMapIsland.PveFactoryType.None:
                    _lastPveHq = 0;
                    break;
                case PveMapIsland.PveFactoryType.TypeA:
                    _lastPveHq = 28;
                    break;
                case PveMapIsland.PveFactoryType.TypeB:
                    _lastPveHq = 29;
                    break;
                case PveMapIsland.PveFactoryType.TypeC:
                    _lastPveHq = 30;
                    break;
                case PveMapIsland.PveFactoryType.TypeCastle:
                    _lastPveHq = 31;
                    break;
                case PveMapIsland.PveFactoryType.TypePirate:
                    _lastPveHq = 32;
                    break;
                case PveMapIsland.PveFactoryType.TypeD:
                    _lastPveHq = 33;
                    break;
                case PveMapIsland.PveFactoryType.TypeBrender:
                    _lastPveHq = 34;
                    break;
                default:
                    if (Share.IsDebug) {
                        Debug.LogError("Undefined PveFactoryType=" + factoryType);
                    }
                    break;
            }
        }


        #endregion

        /// <summary>
        /// Four orthogonal offsets only, with no diagonals. Their order decides ties in
        /// FindNearRevealed.
        /// </summary>
        public static readonly Vector[] NeighborsDelta = {
            new Vector(1, 0), new Vector(0, 1),
            new Vector(0, -1), new Vector(-1, 0)
        };

        /// <summary>
        /// Picks the neighbour of pos closest to the ship by SMagnitude, among those that are
        /// revealed and not island. Returns null when none qualifies.
        /// </summary>
        public static Vector? FindNearRevealed(Vector pos, Vector shipPos, BelriNex.Model.Pve.PveMap map)
        {
            var nearestDistance = int.MaxValue;
            Vector? found = null;
            foreach (var delta in NeighborsDelta) {
                var posNear = pos + delta;
                // Revealed is checked before the cell is read through the indexer.
                if (!map.Revealed(posNear)) {
                    continue;
                }
                var cell = map[posNear];
                if (cell.Isle) {
                    continue;
                }
                var d = (posNear - shipPos).SMagnitude;
                if (map[posNear].Content is PveFight) {
                    // A fight cell counts as 4 farther, so a plain cell at distance 5 beats a
                    // fight cell at distance 2 (2 + 4 = 6).
                    d += 4; //use as restriction
                }
                // The comparison is strict, so on equal distance the neighbour that comes earlier
                // in NeighborsDelta is kept.
                if (d >= nearestDistance) {
                    continue;
                }
                nearestDistance = d;
                found = posNear;
            }
            return found;
        }
    }


    public static class QuestLinks
    {
        /// <summary>
        /// Unit icons use the level 0 unit sprite. Unknown names log a warning and return null.
        /// </summary>
        public static Sprite GetHintSprite(string icon)
        {
            switch (icon) {
                case "upgrade":
                    return Share.PrefabLinks.UiLinks.Sprites.UpgradeSprite;
                case "act":
                    return Share.PrefabLinks.UiLinks.Sprites.ActSprite;
                case "titan":
                    return Share.PrefabLinks.UnitLinks.GetUnitSprite(Model.User.UserUnit.Titan, 0);
                case "thief":
                    return Share.PrefabLinks.UnitLinks.GetUnitSprite(Model.User.UserUnit.Thief, 0);
                case "melee":
                    return Share.PrefabLinks.UnitLinks.GetUnitSprite(Model.User.UserUnit.MeleeRobot, 0);
            }
            Debug.LogWarningFormat("no hint icon {0}", icon);
            return null;
        }


        public static bool DoesHintIconNeedBorder(string icon)
        {
            // Every name except "upgrade" and "act" gets a border, unknown icons included.
            return icon != "upgrade" && icon != "act";
        }

        /// <summary>
        /// Counterpart of LoadButtonSpriteToImage. The three built-in icons come from prefab links,
        /// so they are only detached from the image and onUnload runs immediately. Every other icon
        /// is handed to the ImageManager with onUnload.
        /// </summary>
        public static void UnloadButtonSpriteFromImage(UnityEngine.UI.Image image, string icon, System.Action onUnload)
        {
            var insane = icon == "explore" || icon == "destroy" || icon == "work";
            if (insane) {
                if (image != null) {
                    image.sprite = null;
                }
                if (onUnload != null) {
                    onUnload();
                }
            } else {
                Share.ImageManager.UnloadSpriteFromImage(image, true, false, 1f, onUnload);
            }
        }

        /// <summary>
        /// The three built-in icons are assigned directly and onLoad runs at once; here image must
        /// be non-null, unlike in the unload path. Any other name is passed to the ImageManager
        /// with image and onLoad.
        /// </summary>
        public static void LoadButtonSpriteToImage(UnityEngine.UI.Image image, string icon, System.Action onLoad)
        {
            Sprite sp = null;
            switch (icon) {
                case "explore":
                    sp = Share.PrefabLinks.UiLinks.Sprites.ExploreMapSprite;
                    break;
                case "destroy":
                    sp = Share.PrefabLinks.UiLinks.Sprites.DestroyPlantSprite;
                    break;
                case "work":
                    sp = Share.PrefabLinks.UiLinks.Sprites.WorkSprite;
                    break;
            }
            if (sp != null) {
                image.sprite = sp;
                if (onLoad != null) {
                    onLoad();
                }
            } else {
                Share.ImageManager.LoadQuestButtonSprite(icon, image, onLoad);
            }
        }
    }


}
