/*
 * Popup for one resource showing its localized name, the total production of its mines, its
 * storage capacity, a hint and an optional buy button. Set chooses the resource and the object the
 * tip belongs to. Texts are rebuilt when the resource or language changes, while the numbers are
 * recomputed each time the panel is enabled. Each frame it hides itself once the UI selection
 * moves away from the panel, the tipped object and the buy button. Only Gold and Steam have texts;
 * any other resource gets null strings.
 */
using BelriNex.Model.Config;
using BelriNex.Model.User;
using Unity.Localization;
using Unity.Utils;
using UnityEngine;
using TMPro;

namespace BelriNex.Unity.Game.Ui.Common
{
    public class ResourceTipPanel : MonoBehaviour
    {
        public TextMeshProUGUI ResourceName;
        public TextMeshProUGUI Hint;
        public TipsParameterPanel CapacityPanel;
        public TipsParameterPanel ProductionRatePanel;
        public GameObject BuyButton;

        private Model.Types.ResourceId _resource;
        private GameObject _tippedObject;

        public Model.Types.ResourceId Resource
        {
            get
            {
                return _resource;
            }
            // Callers go through Set, and the texts are rebuilt only when the resource actually
            // changes.
            private set
            {
                if (_resource != value)
                {
                    _resource = value;
                    UpdateResourceTexts();
                }
            }
        }

        public void Set(ResourceLayoutController resController)
        {
            Set(resController.Resource, resController.gameObject);
        }

        /// <summary>
        /// Numbers are refreshed in OnEnable, so callers set the resource before activating the
        /// panel.
        /// </summary>
        public void Set(Model.Types.ResourceId resource, GameObject tippedObject)
        {
            Resource = resource;
            _tippedObject = tippedObject;
        }

        public void Start()
        {
            UpdateResourceTexts();
            Lang.Instance.LanguageChanged += OnLangChanged;
        }

        private void OnLangChanged()
        {
            UpdateResourceTexts();
        }

        public void ButtonBuyClick()
        {
            // Opens the shop on this resource and closes the tip.
            Share.PrimaryScenes.ShopScene.ShowTreasureResource(Resource);
            gameObject.SetActive(false);
        }

        public void OnEnable()
        {
            UpdateResource();
        }

        public void Update()
        {
            GameObject selected = Share.UiEngine.EventSystem.currentSelectedGameObject;

            // A null selection also counts as moving away. Nothing happens while _tippedObject is
            // null, so a panel never given a target stays open.
            if (selected != gameObject && _tippedObject != null && selected != _tippedObject)
            {
                if (BuyButton == null || selected != BuyButton)
                    gameObject.SetActive(false);
            }
        }

        private void UpdateResource()
        {
            int production = 0;
            // Adds the Production of every building whose current level description is a MineLevel
            // for this resource; for example, two gold mines producing 100 and 150 give 250.
            foreach (var building in Share.City.Buildings)
            {
                var mine = building.Description.Level(building.Level) as MineLevel;
                if (mine != null && mine.ProductionResource == Resource)
                       production += mine.Production;
            }
            int capacity = Share.City.Buildings.ResourceCapacity(Resource);
            if (BuyButton != null)
            {
                int currentResource = Share.City.Buildings.Resources.Value[Resource];
                // The buy button shows only while the stored amount is below capacity.
                BuyButton.SetActive(currentResource < capacity);
            }
            ProductionRatePanel.Set(production);
            CapacityPanel.Set(capacity.ToStringWithSpaces());
            // The hint shows only while the HQ level is 3 or lower.
            Hint.gameObject.SetActive(Share.City.Buildings.HqLevel() <= 3);
        }

        private void UpdateResourceTexts()
        {
            ResourceName.text = ResourceNameString();
            CapacityPanel.SetName(CapacityString());
            ProductionRatePanel.SetName(ProductionRateString());
            Hint.text = HintString();
        }

        private string HintString()
        {
            switch (Resource)
            {
                case Model.Types.ResourceId.Gold:
                    return "Loader.Hint8".Lang();

                case Model.Types.ResourceId.Steam:
                    return "Loader.Hint9".Lang();

                default:
                    return null;
            }

        }

        private string ResourceNameString()
        {
            switch (Resource)
            {
                case Model.Types.ResourceId.Gold:
                    return "Gold".Lang();

                case Model.Types.ResourceId.Steam:
                    return "Steam".Lang();

                default:
                    return null;
            }
        }

        private string CapacityString()
        {
            switch (Resource)
            {
                case Model.Types.ResourceId.Gold:
                    return "BuildingInfo.Bar.GoldStore".Lang();

                case Model.Types.ResourceId.Steam:
                    return "BuildingInfo.Bar.SteamStore".Lang();

                default:
                    return null;
            }
        }

        private string ProductionRateString()
        {
            switch (Resource)
            {
                case Model.Types.ResourceId.Gold:
                    return "BuildingInfo.Bar.GoldMine".Lang();

                case Model.Types.ResourceId.Steam:
                    return "BuildingInfo.Bar.SteamMine".Lang();

                default:
                    return null;
            }
        }
    }
}
