/*
 * Cost label showing a resource icon and amount, found among the children named "Amount" and
 * "Icon" and cached on first use. When CheckEnough is set, the amount turns light red if the city
 * holds less of the resource than shown and returns to its original color otherwise; Spice is
 * never flagged.
 */
using BelriNex.Model.Types;
using Unity.Localization;
using Unity.Utils;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

namespace BelriNex.Unity.Game.Ui
{
    public class ResourceAmount : MonoBehaviour
    {
        public ResourceId Resource;
        public TextAnchor Alignment;
        public bool CheckEnough;

        // cache
        private Image _icon;
        private TextMeshProUGUI _amount;
        private Color _normColor;
        /// <summary>
        /// int.MinValue marks that no amount has been set yet, so the first SetAmount always writes
        /// the text.
        /// </summary>
        private int _amountValue = int.MinValue;

        private void FindComponents()
        {
            if (_icon == null)
            {
                _amount = gameObject.FindRecursive("Amount").GetComponent<TextMeshProUGUI>();
                // The original color is saved once so the red can be undone.
                _normColor = _amount.color;
                _icon = gameObject.FindRecursive("Icon").GetComponent<Image>();
            }
        }

        public void Set(Cost cost)
        {
            Set(cost.Resource, cost.Value);
        }

        public void Set(ResourceId resource, int amount, bool withSign = false)
        {
            FindComponents();
            Resource = resource;
            _icon.sprite = Share.PrefabLinks.GetResourceSprite(resource);
            SetAmount(amount, withSign);
        }

        public void SetAmount(int amount)
        {
            SetAmount(amount, false);
        }

        public void SetAmount(int amount, bool withSign)
        {
            FindComponents();
            // Text is rewritten only when the number changes, while the enough check runs on every
            // call.
            if (_amountValue != amount)
            {
                _amountValue = amount;
                _amount.text = amount.ToStringWithSpaces(withSign);
            }
            DoCheckEnough();
        }

        public void OnEnable()
        {
            FindComponents();
            DoCheckEnough();
        }

        public bool DoCheckEnough()
        {
            FindComponents();
            // Returns false when checking is off or there is no client, the same as when short.
            // For example, with 80 gold and an amount of 100 it turns red and returns false; with
            // 100 gold it returns true.
            if (CheckEnough && Share.Client != null)
            {
                if (Share.City.Resources.Value[Resource] < _amountValue && Resource != ResourceId.Spice)
                {
                    _amount.color = ConfigGraphics.UiLightRedColor;
                    return false;
                }
                _amount.color = _normColor;
                return true;
            }
            return false;
        }
    }
}
