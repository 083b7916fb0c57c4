/*
 * Shows one special-offer panel at a time under OfferParentTransform. Set stores the click
 * callback, hides every panel created so far and picks a prefab key from the offer type. Each
 * panel is instantiated and cached on first use. The panel's ShopSpecialOfferBase component
 * receives the offer and a sync image loader, which is committed afterwards; Clear, UpdatePrice
 * and DoCheckEnough forward to that current component.
 */
using BelriNex.Model.Config;
using BelriNex.Unity.Game.Common;
using BelriNex.Unity.Game.Ui.Home.Offer;
using System;
using System.Collections.Generic;
using UnityEngine;

namespace BelriNex.Unity.Game.Ui.Home
{
    public class ShopSpecialOfferButton : MonoBehaviour
    {
        private Action _onClick;
        private ShopSpecialOfferBase _current;
        /// <summary>
        /// The dictionary finds a panel by prefab key, and the list is walked to hide them all;
        /// GetOfferPanelPrefab adds to both together.
        /// </summary>
        private readonly Dictionary<string, GameObject> _panels = new Dictionary<string, GameObject>();
        private readonly List<GameObject> _panelsList = new List<GameObject>();
        public Transform OfferParentTransform;

        /// <summary>
        /// Keys passed to UiLinks.GetPrefab to find each offer panel prefab.
        /// </summary>
        private const string BuilderGemsBundleId = "ShopOffer_BuilderGems";
        private const string HqBundleId = "ShopOffer_Hq";
        private const string UnitUpgradeBundleId = "ShopOffer_UnitUpgrade";
        private const string ResourcesBundleId = "ShopOffer_Resources";
        private const string SpeedupBundleId = "ShopOffer_Speedup";
        private const string GiftsBundleId = "ShopOffer_Gifts";

        public void Set(SpecialOffer offerValue, Action onClick)
        {
            _onClick = onClick;
            HideAllOffers();
            FindAndEnableCurrent(offerValue);
        }

        public void OnClick()
        {
            if (this._onClick != null)
                this._onClick();
        }

        private void FindAndEnableCurrent(SpecialOffer offerValue)
        {
            GameObject curOfferPanel = null;
            // RealGood picks the HQ or builder-gems panel depending on IsHqOffer. Gold and Steam
            // share the resources panel, and unit and spell upgrades share one panel. Other types
            // are logged and show nothing.
            switch (offerValue.Type)
            {
                case OfferType.RealGood:
                    curOfferPanel = SpecialOfferUtils.IsHqOffer(offerValue) ? GetOfferPanelPrefab(HqBundleId) : GetOfferPanelPrefab(BuilderGemsBundleId);
                    break;
                case OfferType.Gold:
                case OfferType.Steam:
                    curOfferPanel = GetOfferPanelPrefab(ResourcesBundleId);
                    break;
                case OfferType.UnitUpgrade:
                case OfferType.SpellUpgrade:
                    curOfferPanel = GetOfferPanelPrefab(UnitUpgradeBundleId);
                    break;
                default:
                    Debug.LogErrorFormat("Unknown special offer type {0}", offerValue.Type);
                    break;
            }

            if (curOfferPanel != null)
            {
                curOfferPanel.SetActive(true);
                // A panel without the offer component is hidden again and leaves _current null.
                _current = curOfferPanel.GetComponent<ShopSpecialOfferBase>();
                if (_current != null)
                {
                    var syncLoader = Share.ImageManager.SyncLoader();
                    _current.Set(offerValue, syncLoader);
                    // Images requested during Set are queued on the loader and loaded when Commit
                    // runs.
                    syncLoader.Commit();
                }
                else
                {
                    curOfferPanel.SetActive(false);
                }
            }
        }

        /// <summary>
        /// A missing prefab returns null and is not cached, so the lookup repeats on the next call.
        /// Passing false to SetParent keeps the prefab's local layout under the parent.
        /// </summary>
        private GameObject GetOfferPanelPrefab(string offerBundleId)
        {
            if (_panels.ContainsKey(offerBundleId))
            {
                return _panels[offerBundleId];
            }

            var panelPrefab = Share.PrefabLinks.UiLinks.GetPrefab(offerBundleId);
            if (panelPrefab != null)
            {
                var panel = Instantiate(panelPrefab);
                _panels.Add(offerBundleId, panel);
                _panelsList.Add(panel);
                panel.transform.SetParent(OfferParentTransform, false);
                return panel;
            }

            return null;
        }

        private void HideAllOffers()
        {
            foreach (var offer in _panelsList)
            {
                offer.SetActive(false);
            }
        }

        public void Clear()
        {
            if (_current != null)
            {
                // Releases the current panel's sprites but leaves the panel active.
                _current.UnloadSprites();
                _current = null;
            }
        }

        public void UpdatePrice()
        {
            if (_current != null)
                _current.UpdatePrice();
        }

        public bool DoCheckEnough()
        {
            if (_current != null)
                return _current.DoCheckEnough();
            // With no current panel, the check reports enough.
            return true;
        }
    }
}
