/*
 * Groups the gold, steam and gems resource bars. At Start it pushes shared settings (amount
 * freezing, smoothing, interactability, tint) into each assigned bar and re-raises their clicks as
 * GoldClick, SteamClick and GemsClick. When ShowTipsOnClick is set, gold and steam clicks also
 * toggle a single tip panel, created from a prefab on first use and parented under this panel. The
 * indexer maps a resource id to its bar, and SetAmount and InstantUpdate forward to the bars,
 * skipping any that aren't assigned.
 */
using BelriNex.Model.Types;
using BelriNex.Unity.Game.Common;
using Unity.Utils;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;

using TMPro;

namespace BelriNex.Unity.Game.Ui.Common
{
    public sealed class ResourcesPanelController : MonoBehaviour
    {
        [SerializeField]
        private Color _tint = Color.white;
        public Color Tint
        {
            get { return _tint; }
            set
            {
                if (_tint != value)
                {
                    _tint = value;
                    UpdateTint();
                }
            }
        }

        #region Resources
        [SerializeField] private ResourceLayoutController _gold;
        [SerializeField] private ResourceLayoutController _steam;
        [SerializeField] private ResourceLayoutController _gems;

        /// <summary>
        /// Logs a warning and returns null for any other id; a listed id whose bar isn't assigned
        /// also returns null, without a warning.
        /// </summary>
        public ResourceLayoutController this[ResourceId res]
        {
            get
            {
                switch (res)
                {
                    case ResourceId.Gems:
                        return _gems;
                    case ResourceId.Gold:
                        return _gold;
                    case ResourceId.Steam:
                        return _steam;
                    default:
                        Debug.LogWarningFormat("No ResourceLayoutController with id={0}", res);
                        return null;
                }
            }
        }
        #endregion

        /// <summary>
        /// Gems clicks never open the tip panel.
        /// </summary>
        private void OnGemsClick() { if (GemsClick != null) GemsClick(); }
        private void OnGoldClick()
        {
            if (ShowTipsOnClick)
                UpdateTipPanelVisibility(_gold);
            if (GoldClick != null) GoldClick();
        }
        private void OnSteamClick()
        {
            if (ShowTipsOnClick)
                UpdateTipPanelVisibility(_steam);
            if (SteamClick != null) SteamClick();
        }

        public bool ShowTipsOnClick;

        /// <summary>
        /// This and the interactable flags below are copied into the bars only at Start; later
        /// changes to them have no effect.
        /// </summary>
        public bool DoNotAutoUpdateAmount;
        public bool SmoothUpdate;

        [Header("Разрешить клики")]
        [Space(2)]
        public bool GoldInteractable;
        public bool SteamInteractable;
        public bool GemsInteractable;

        private ResourceTipPanel _tip;

        public void Start()
        {
            if (_gold != null)
            {
                _gold.Click += OnGoldClick;
                _gold.DoNotUpdateAmount = DoNotAutoUpdateAmount;
                _gold.SmoothUpdate = SmoothUpdate;
                _gold.Interactable = GoldInteractable;
            }
            if (_steam != null)
            {
                _steam.Click += OnSteamClick;
                _steam.DoNotUpdateAmount = DoNotAutoUpdateAmount;
                _steam.SmoothUpdate = SmoothUpdate;
                _steam.Interactable = SteamInteractable;
            }
            if (_gems != null)
            {
                _gems.Click += OnGemsClick;
                _gems.DoNotUpdateAmount = DoNotAutoUpdateAmount;
                _gems.SmoothUpdate = SmoothUpdate;
                _gems.Interactable = GemsInteractable;
            }

            // Pushes the inspector tint into the bars; later, the Tint setter does this only when
            // the value differs.
            UpdateTint();
        }

        public event UnityAction GemsClick;
        public event UnityAction GoldClick;
        public event UnityAction SteamClick;

        public void UpdateTint()
        {
            if (_gems != null)
            {
                _gems.Tint = _tint;
            }
            if (_gold != null)
            {
                _gold.Tint = _tint;
            }
            if (_steam != null)
            {
                _steam.Tint = _tint;
            }
        }

        public void InstantUpdate()
        {
            if (_gold != null)
                _gold.InstantUpdate();
            if (_steam != null)
                _steam.InstantUpdate();

            if (_gems != null)
                _gems.InstantUpdate();
        }

        private void UpdateTipPanelVisibility(ResourceLayoutController tippedResource)
        {
            // Created on the first tip click only. If the prefab or its component is missing, _tip
            // stays null, clicks still raise their events, and creation is retried on the next
            // click.
            if (_tip == null)
            {
                var prefab = Share.PrefabLinks.UiLinks.ResourceTipPanel;
                if (prefab != null)
                {
                    var tipGameObject = Instantiate(prefab);
                    _tip = tipGameObject.GetComponent<ResourceTipPanel>();
                    if (_tip != null)
                    {
                        _tip.gameObject.transform.SetParent(transform, false);
                        // Placed last so it draws above the bars, and starts inactive so the
                        // toggle below shows it.
                        _tip.gameObject.transform.SetAsLastSibling();
                        _tip.gameObject.SetActive(false);
                    }
                }
            }

            if (_tip != null)
            {
                // Clicking the same resource while its tip is open closes the tip; any other case
                // retargets the tip and shows it.
                if (_tip.gameObject.activeSelf && _tip.Resource == tippedResource.Resource)
                {
                    _tip.gameObject.SetActive(false);
                }
                else
                {
                    _tip.Set(tippedResource);
                    if (tippedResource.TipPosition != null)
                    {
                        // Treats TipPosition's local position as relative to the bar, converts it
                        // to world space and then into this panel's space, so the tip sits at the
                        // anchor however the bar is nested.
                        _tip.transform.localPosition = transform.InverseTransformPoint(tippedResource.transform.TransformPoint(tippedResource.TipPosition.localPosition));
                    }
                    _tip.gameObject.SetActive(true);
                }
            }
        }

        public void SetAmount(ResourceId res, int amount)
        {
            // Unknown ids are logged by the indexer and otherwise ignored.
            var controller = this[res];
            if (controller != null)
            {
                controller.SetAmount(amount);
            }
        }
    }
}
