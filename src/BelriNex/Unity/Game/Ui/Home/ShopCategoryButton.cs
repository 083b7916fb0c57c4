using System;
using BelriNex.Model;
using BelriNex.Model.Types;
using BelriNex.Model.User;
using BelriNex.Unity.Game.Common;
using TMPro;
using Unity.Localization;
using UnityEngine;
using UnityEngine.UI;

namespace BelriNex.Unity.Game.Ui.Home
{
    public class ShopCategoryButton : MonoBehaviour
    {
        public Button Button;
        public Image Image;
        public TextMeshProUGUI ButtonText;

        public GameObject GemsOffer;
        public TextMeshProUGUI CategoryAvailableItemsText;

        public Transform ShineParentTransform;
        private GameObject _shine;

        private bool _subscribed;

        public event UnityEngine.Events.UnityAction Click;

        private int _prevCount = -1;

        /// <summary>
        /// The object name becomes the localisation key, e.g. "treasure" becomes "Shop.Treasure";
        /// an empty name throws on name[0].
        /// </summary>
        public static ShopCategoryButton Instantiate (string name, GameObject prefab, Transform parent)
        {
            string key = "Shop." + name[0].ToString().ToUpper() + name.Substring(1);
            var button = UnityEngine.Object.Instantiate(prefab).GetComponent<ShopCategoryButton>();
            button.gameObject.SetActive(true);
            button.CategoryName = name;
            button.name = key;
            button.transform.SetParent(parent, false);
            return button;
        }

        public string CategoryName { get; private set; }

        /// <summary>
        /// The first-purchase offer marker shows only on the treasure tab while the user has no
        /// payments. The payment handler is subscribed only while that marker is up, so the first
        /// payment hides it and unsubscribes.
        /// </summary>
        public void UpdateGemsBonus ()
        {
            SetSubscriptionState(name == "Shop.Treasure" && Share.User.Payments.Count <= 0);
        }

        private void SetSubscriptionState(bool state)
        {
            GemsOffer.SetActive(state);
            // Guards against adding or removing the handler twice, which would leave a duplicate
            // or throw off the count.
            if (_subscribed != state)
            {
                if (state)
                {
                    Share.User.Payments.OnAdd += OnPayment;
                }
                else
                {
                    Share.User.Payments.OnAdd -= OnPayment;
                }
                _subscribed = state;
            }
        }

        private void OnPayment(Cost[] resources, int extraBuildingDescriptionId)
        {
            UpdateGemsBonus();
        }

        public void OnClick()
        {
            if (Click != null)
            {
                Click();
            }
        }

        public void Prepare()
        {
            UpdateGemsBonus();
            Update();
        }

        public void Start()
        {
            UpdateText();
            Lang.Instance.LanguageChanged += UpdateText;
        }

        public void OnDestroy ()
        {
            Lang.Instance.LanguageChanged -= UpdateText;
            // Removes the Payments handler so it is not left pointing at a destroyed button.
            if (_subscribed)
            {
                Share.User.Payments.OnAdd -= OnPayment;
                _subscribed = false;
            }
        }

        public bool Highlight
        {
            get { return _shine != null && _shine.activeSelf; }
            set
            {
                if (value && _shine == null)
                {
                    var prefab = Share.PrefabLinks.UiLinks.RectLightsShopCategory;
                    if (prefab != null)
                    {
                        _shine = Instantiate(prefab);
                        _shine.transform.SetParent(ShineParentTransform, false);
                        _shine.transform.SetAsLastSibling();
                        //to place shine above header because of the shine particle effect
                        ShineParentTransform.gameObject.SetActive(true);
                    }
                }

                // update instance
                if (_shine != null)
                {
                    _shine.SetActive(value);
                }
            }
        }

        private void UpdateText()
        {
            ButtonText.text = name.Lang();
        }

        /// <summary>
        /// Called every frame; the UI is touched only when the count changes. _prevCount starts at
        /// -1 so the first call always writes. A zero count hides the badge.
        /// </summary>
        public void Update ()
        {
            var count = ShopScene.CountAvailableInCategory(CategoryName);
            if (_prevCount != count)
            {
                CategoryAvailableItemsText.text = count.ToString();
                CategoryAvailableItemsText.transform.parent.gameObject.SetActive(count > 0);
                _prevCount = count;
            }
        }
    }
}
