/*
 * Builds the workers tip list: buildings under construction, plus up to three of the cheapest next
 * actions taken from upgradable buildings and from shop buildings that can be bought.
 * UpdateContent clears everything through Reset and collects candidates into temporary lists. It
 * groups upgradable buildings of the same description and level through AddReducedTipItems, merges
 * them with shop entries, and writes the results into pooled TipsParameterPanel rows. Row order
 * and list order must stay identical, because OnPanelClick maps a clicked row back to its TipItem
 * by index. Content is rebuilt on enable and on every resource change while the panel is active.
 */
using System.Collections.Generic;
using System.Linq;
using BelriNex.Model.Config;
using BelriNex.Model.Types;
using BelriNex.Model.User;
using BelriNex.Unity.Game.Ui.Home;
using Unity.Localization;
using Unity.Utils;
using UnityEngine;

namespace BelriNex.Unity.Game.Ui
{
    public class WorkersTipPanel : MonoBehaviour
    {
        public GameObject TipsParameterPrefab;
        public GameObject ConstructionBlock;
        public GameObject UpgradeBlock;
        public GameObject Description;

        /// <summary>
        /// Pooled rows, created on demand and reused across rebuilds; the row at index i shows the
        /// item at index i of the matching TipItem list.
        /// </summary>
        private List<TipsParameterPanel> _constructionPanels;
        private List<TipsParameterPanel> _upgradePanels;

        private List<TipItem> _constructBuildings;
        private List<TipItem> _upgradeBuildings;
        /// <summary>
        /// Scratch list used by both passes of UpdateContent: first non-wall upgrade candidates,
        /// then wall candidates.
        /// </summary>
        private List<Building> _tempUpgradeBuildings;

        private List<KeyValuePair<BuildingDescription, int>> _tempShopBuildings;

        /// <summary>
        /// Caps the number of upgrade rows shown, the groups AddReducedTipItems adds once its
        /// destination reaches it, and the shop entries Merge takes.
        /// </summary>
        private const int MaxUpdatable = 3;

        public void OnEnable()
        {
            // Subscribed here and removed whenever the panel is disabled, so the list is rebuilt on
            // every resource change while the panel is open.
            Share.City.Resources.Changed += OnResourcesChanged;
            // Puts selection on the panel itself, so the check in Update starts from a selected
            // state instead of hiding the panel on the next frame.
            Share.UiEngine.EventSystem.SetSelectedGameObject(gameObject);
            UpdateContent();
        }

        /// Need to UpdateFrame because there is a problem with SelectionState (BaseSelectable always remove OnDeselect in manual mode)   
        public void Update()
        {
            var selected = Share.UiEngine.EventSystem.currentSelectedGameObject;
            if (selected != gameObject)
            {
                // Selection that moved to another object among the parent's children counts as
                // still inside: it is pulled back to the panel, while null or anything outside
                // closes it.
                var children = gameObject.transform.parent.AllChildren(true);
                if (selected == null || !children.Contains(selected))
                    Hide();
                else
                {
                    Share.UiEngine.EventSystem.SetSelectedGameObject(gameObject);
                }
            }
        }

        private void UpdateContent()
        {
            Reset();

            if (_tempUpgradeBuildings == null)
                _tempUpgradeBuildings = new List<Building>();

            foreach (var b in Share.City.Buildings)
            {
                // Walls are skipped here and only considered in the second pass below, when fewer
                // than MaxUpdatable upgrade tips were found.
                if (b.Description.SpecialType == SpecialBuilding.Wall)
                    continue;

                // Every building under construction gets its own tip with Count 1; these are never
                // grouped.
                if (b.UnderConstruction)
                {
                    if (_constructBuildings == null)
                        _constructBuildings = new List<TipItem>();

                    _constructBuildings.Add(new TipItem
                    {
                        Building = b,
                        Count = 1,
                        Type = TipType.Constructing,
                        Description = b.Description
                    });
                }
                else if (b.UpgradeAvailable)
                {
                    // The HQ can always be offered; any other building only when its next level's
                    // RequiresHq is at most the HQ level of its parent. For example, a building
                    // whose next level needs HQ 5 is skipped while that HQ is at 4.
                    if (b.Description.SpecialType == SpecialBuilding.Hq ||
                        b.Description.Level(b.Level + 1).RequiresHq <= BuildingsUtils.HqLevel(b.Parent))
                        _tempUpgradeBuildings.Add(b);
                }
            }

            _tempShopBuildings = ShopScene.AvailableBuildings();

            // Merge consumes both temporary lists and leaves _upgradeBuildings sorted by cost.
            Merge();

            //хэдш может ограничивать + только не загрузить стены, если их развивать нельзя
            if(_upgradeBuildings == null || _upgradeBuildings.Count < MaxUpdatable)
            {
                // The scratch list can be reused for walls because Merge has already turned the
                // non-wall buildings into tips.
                _tempUpgradeBuildings.Clear();
                foreach (var b in Share.City.Buildings)
                {
                    if(b.Description.SpecialType == SpecialBuilding.Wall && b.UpgradeAvailable && 
                       b.Description.Level(b.Level+1).RequiresHq <= BuildingsUtils.HqLevel(b.Parent))
                    {
                        _tempUpgradeBuildings.Add(b);
                    }
                }

                // Walls are grouped and capped the same way. Since the cap counts existing tips,
                // with two tips already present only one wall group is added; the re-sort may then
                // place it ahead of them.
                if(_tempUpgradeBuildings.Count > 0)
                {
                    if(_upgradeBuildings == null)
                        _upgradeBuildings = new List<TipItem>();

                    AddReducedTipItems(_tempUpgradeBuildings, _upgradeBuildings);
                    _upgradeBuildings.Sort(BuildingsCostComparison);
                }
            }

            FillConstruct();
            FillUpgrade();

            // The hint text is shown only when neither block received any rows.
            Description.SetActive(!ConstructionBlock.activeSelf && !UpgradeBlock.activeSelf);
        }

        /// <summary>
        /// Turns buildings into upgrade tips, folding adjacent entries with the same description id
        /// and level into one tip that carries a count and their indexes. The source is sorted in
        /// place by next-level cost, then description id. Example with an empty destination and
        /// sorted source A1, A1, B2: A1 is counted twice, B2 flushes it, and B2 is the last
        /// element, so it is added too, giving [A1 x2, B2].
        /// </summary>
        private void AddReducedTipItems(List<Building> source, List<TipItem> destination)
        {
            if(source.Count == 0)
                return;

            source.Sort(BuildingsCostComparison);

            var destinationCount = destination.Count;

            var b = source[0];

            // Cost is the next level's cost of the first building; grouped buildings share
            // description and level, so it holds for the whole tip.
            var tip = new TipItem
            {
                Building = b, Description = b.Description, Level = b.Level, Indexes = new List<int> { b.Index },
                Count = 1, Cost = Share.User.City.Buildings.Cost(b.Description, b.Level + 1), Type = TipType.Upgrading
            };

            // A single building is added without checking the cap.
            if(source.Count == 1)
            {
                destination.Add(tip);
            }
            else
            {
                for(int i = 1; i < source.Count; i++)
                {
                    b = source[i];
                    // Only an adjacent building with the same description id and level joins the
                    // open tip.
                    if(b.DescriptionId == tip.Description.Id && b.Level == tip.Level)
                    {
                        tip.Count++;
                        tip.Indexes.Add(b.Index);
                        // The last element must flush the open tip here, since no later mismatch
                        // will do it.
                        if(i == source.Count - 1)
                        {
                            destination.Add(tip);
                            break;
                        }
                    }
                    else
                    {
                        // A mismatch flushes the open tip; the cap is checked before a new tip is
                        // started, so reaching it drops the remaining buildings.
                        destination.Add(tip);
                        destinationCount++;
                        if(destinationCount >= MaxUpdatable)
                            break;

                        tip = new TipItem
                        {
                            Building = b, Description = b.Description, Level = b.Level, Indexes = new List<int> { b.Index }, 
                            Count = 1, Cost = Share.User.City.Buildings.Cost(b.Description, b.Level + 1), Type = TipType.Upgrading
                        };

                        if(i == source.Count - 1)
                        {
                            destination.Add(tip);
                            break;
                        }
                    }
                }
            }
        }

        // объединяем шоповские здания и хайдапы
        private void Merge()
        {
            var anyHideouts = _tempUpgradeBuildings != null && _tempUpgradeBuildings.Count > 0;
            var anyShops = _tempShopBuildings != null && _tempShopBuildings.Count > 0;

            if(!anyHideouts && !anyShops)
                return;

            if(_upgradeBuildings == null)
                _upgradeBuildings = new List<TipItem>();

            if(anyHideouts)
            {
                AddReducedTipItems(_tempUpgradeBuildings, _upgradeBuildings);
            }

            if(anyShops)
            {
                // Shop entries are sorted by their level-1 cost, and at most MaxUpdatable of the
                // cheapest are added.
                _tempShopBuildings.Sort(BuildingCostComparison);
                var count = Mathf.Min(MaxUpdatable, _tempShopBuildings.Count);
                for(int i = 0; i < count; i++)
                {
                    AddUpgradeFromShop(_tempShopBuildings[i]);
                }
            }

            // The final sort mixes upgrades and shop entries, so FillUpgrade's first rows are the
            // cheapest of both.
            _upgradeBuildings.Sort(BuildingsCostComparison);
        }

        /// <summary>
        /// New items carry no Building or Indexes; OnPanelClick uses only their Description.
        /// </summary>
        private void AddUpgradeFromShop(KeyValuePair<BuildingDescription, int> shopItem)
        {
            _upgradeBuildings.Add(new TipItem
            {
                Description = shopItem.Key,
                Count = shopItem.Value,
                Cost = shopItem.Key.Level(1).Cost,
                Type = TipType.New
            });
        }

        private void FillConstruct()
        {
            if(_constructBuildings != null && _constructBuildings.Count > 0)
            {
                // Shortest remaining build time comes first, and rows are written in this order to
                // keep row and list indexes aligned; this list has no cap.
                _constructBuildings.Sort(BuildingTimeComparison);

                if(_constructionPanels == null)
                    _constructionPanels = new List<TipsParameterPanel>();

                for(int i = 0; i < _constructBuildings.Count; i++)
                {
                    var tip = _constructBuildings[i];
                    var b = tip.Building;
                    if(i >= _constructionPanels.Count)
                        _constructionPanels.Add(CreatePanel(ConstructionBlock.transform));

                    var panel = _constructionPanels[i];
                    // The row gets the absolute finish time (b.Now plus time left), and
                    // UpdateContent is handed over as a delegate.
                    panel.Set(((ICityObjectDescription)b.Description).DisplayName(), b.Now + b.BuildTimeLeft(), UpdateContent);
                    panel.gameObject.SetActive(true);
                }

                ConstructionBlock.SetActive(true);
            }
        }

        private void FillUpgrade()
        {
            if(_upgradeBuildings != null && _upgradeBuildings.Count > 0)
            {
                // Only the first MaxUpdatable items get rows; any further items stay in the list
                // without one.
                var count = _upgradeBuildings.Count;
                if(count > MaxUpdatable)
                    count = MaxUpdatable;

                if(_upgradePanels == null)
                    _upgradePanels = new List<TipsParameterPanel>();

                for(int i = 0; i < count; i++)
                {
                    var tip = _upgradeBuildings[i];
                    if(i >= _upgradePanels.Count)
                        _upgradePanels.Add(CreatePanel(UpgradeBlock.transform));

                    var panel = _upgradePanels[i];
                    panel.Set(tip.BuildingNameString(), tip.Cost);
                    panel.gameObject.SetActive(true);
                }

                UpgradeBlock.gameObject.SetActive(true);
            }
        }

        private int BuildingsCostComparison(Building b1, Building b2)
        {
            var c1 = Share.User.City.Buildings.Cost(b1.Description, b1.Level + 1);
            var c2 = Share.User.City.Buildings.Cost(b2.Description, b2.Level + 1);
            // Ascending next-level cost, with description id breaking ties; costs 300 and 120 give
            // 180, so the 120 building sorts first.
            return c1.Value != c2.Value ? c1.Value - c2.Value : b1.DescriptionId - b2.DescriptionId;
        }

        private int BuildingsCostComparison(TipItem t1, TipItem t2)
        {
            // Compares only Cost.Value, ascending; List.Sort is not stable, so tips of equal cost
            // have no fixed order.
            return t1.Cost.Value - t2.Cost.Value;
        }

        private int BuildingCostComparison(KeyValuePair<BuildingDescription, int> b1, KeyValuePair<BuildingDescription, int> b2)
        {
            return b1.Key.Level(1).Cost.Value - b2.Key.Level(1).Cost.Value;
        }

        /// <summary>
        /// Orders by remaining build time; tips without a Building go to the end.
        /// </summary>
        private int BuildingTimeComparison(TipItem t1, TipItem t2)
        {
            if(t1.Building == null)
                return 1;

            if(t2.Building == null)
                return -1;

            return t1.Building.BuildTimeLeft() < t2.Building.BuildTimeLeft() ? -1 : 1;
        }

        /// <summary>
        /// Lists are cleared rather than dropped and rows are only hidden, so later rebuilds reuse
        /// both.
        /// </summary>
        private void Reset()
        {
            if(_tempShopBuildings != null)
                _tempShopBuildings.Clear();

            if(_tempUpgradeBuildings != null)
                _tempUpgradeBuildings.Clear();

            if(_constructBuildings != null)
                _constructBuildings.Clear();

            if(_upgradeBuildings != null)
                _upgradeBuildings.Clear();

            if(_constructionPanels != null)
            {
                foreach(var p in _constructionPanels)
                {
                    p.gameObject.SetActive(false);
                }
            }

            if(_upgradePanels != null)
            {
                foreach(var p in _upgradePanels)
                {
                    p.gameObject.SetActive(false);
                }
            }

            ConstructionBlock.SetActive(false);
            UpgradeBlock.SetActive(false);

            Description.SetActive(false);
        }

        private TipsParameterPanel CreatePanel(Transform parent)
        {
            var panel = Instantiate(TipsParameterPrefab);
            panel.transform.SetParent(parent);
            // SetParent keeps the world transform by default, which can change the local scale;
            // resetting it makes the row match its block.
            panel.transform.localScale = Vector3.one;

            var obj = panel.GetComponent<TipsParameterPanel>();
            obj.CheckEnough = true;
            obj.SetAction(OnPanelClick);

            return obj;
        }

        private void OnPanelClick(TipsParameterPanel obj)
        {
            // Searches construction rows first, then upgrade rows; the index found selects the
            // TipItem at the same position in the matching list.
            int id = -1;
            TipItem tip = default(TipItem);
            if(_constructBuildings != null && _constructionPanels != null)
            {
                id = _constructionPanels.IndexOf(obj);
                if(id >= 0) tip = _constructBuildings[id];
            }
            if(id < 0 && _upgradeBuildings != null && _upgradePanels != null)
            {
                id = _upgradePanels.IndexOf(obj);
                if(id >= 0) tip = _upgradeBuildings[id];
            }

            if(tip.Type == TipType.New)
            {
                // Shop tips close this panel and open the shop on that building description.
                Hide();
                Share.PrimaryScenes.ShopScene.ShowBuilding(tip.Description.Id);
            }
            else if(tip.Type == TipType.Constructing)
            {
                Share.PrimaryScenes.HomeScene.CollectAndSelectBuilding(tip.Building, false);
                Share.Graphics.Camera3D.MoveToEx(tip.Building.Position, 0.5f, 0.3f, 1f);
            }
            else if(tip.Type == TipType.Upgrading)
            {
                // Grouped tips cycle through their buildings: with Count 3, CurrentIndex goes 0,
                // 1, 2, 0, and each click focuses the next building.
                var b = Share.City.Buildings[tip.Indexes[tip.CurrentIndex]];
                tip.CurrentIndex = (tip.CurrentIndex + 1)%tip.Count;
                // TipItem is a struct, so the changed copy must be written back; otherwise the
                // next click would focus the same building again.
                _upgradeBuildings[id] = tip;

                Share.PrimaryScenes.HomeScene.CollectAndSelectBuilding(b, false);
                Share.Graphics.Camera3D.MoveToEx(b.Position, 0.5f, 0.3f, 1f);
            }
        }

        private void Hide()
        {
            // OnDisable unsubscribes.
            gameObject.SetActive(false);
        }

        public void OnDisable()
        {
            Share.City.Resources.Changed -= OnResourcesChanged;
        }

        /// <summary>
        /// The arguments are ignored; any resource change triggers a full rebuild.
        /// </summary>
        private void OnResourcesChanged(BelriNex.Model.Types.ResourceId arg1, int arg2, BelriNex.Model.User.ResourceChangeReason arg3)
        {
            UpdateContent();
        }
    }

    /// <summary>
    /// One row's data: a building under construction, a group of upgradable buildings of one kind
    /// and level, or a shop building to buy.
    /// </summary>
    internal struct TipItem
    {
        // constructing
        public Building Building;

        //upgrading, new
        public BuildingDescription Description;
        public int Level;
        /// <summary>
        /// Position in Indexes of the building the next click on an upgrading tip will focus.
        /// </summary>
        public int CurrentIndex;
        /// <summary>
        /// Indexes into Share.City.Buildings of every building folded into this tip.
        /// </summary>
        public List<int> Indexes;
        public int Count;

        public Cost Cost;

        public TipType Type;

        /// <summary>
        /// New items get a localized prefix inside a rich-text color tag, and only shop walls also
        /// show their count. Other tips append a count when more than one building is grouped, e.g.
        /// "name x3" for Count 3.
        /// </summary>
        public string BuildingNameString()
        {
            var name = ((ICityObjectDescription)Description).DisplayName(20);
            if(Type == TipType.New)
            {
                if(Description.SpecialType == SpecialBuilding.Wall)
                {
                    return string.Format("<#00FF24>{0}</color> {1} x{2}", LangUtils.Lang("BuildingIcon.New"), name, Count);
                }
                return string.Format("<#00FF24>{0}</color> {1}", LangUtils.Lang("BuildingIcon.New"), name);
            }
            return Count <= 1 ? name : string.Format("{0} x{1}", name, Count);
        }
    }
}
