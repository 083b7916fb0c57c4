/*
 * Draws a labelled progress bar from raw numbers. The main bar fills to the current value's share
 * of the min..max range. A second bar fills to that value plus a pending bonus. A text label shows
 * the numbers as whole values or as tenths. Child components are looked up by name the first time
 * Set runs, so the bar needs no inspector wiring beyond its child objects.
 */
namespace BelriNex.Unity.Game.Ui
{
    using global::Unity.Utils;
    using UnityEngine;
    using UnityEngine.UI;

    public class ParameterBar : MonoBehaviour
    {
        public Sprite InitialImage;
        public string Name;
        private Image _upgBar;
        private Image _mainBar;
        private TMPro.TextMeshProUGUI _text;
        private Image _icon;

        /// <summary>
        /// Shortcut that uses the inspector-set InitialImage and Name, whole-number text and the
        /// "val/max" ratio form.
        /// </summary>
        public void Set(long min, long max, long val, long plus) {
            this.Set(this.InitialImage, this.Name, min, max, val, plus, false, true);
        }

        public void Set(Sprite icon, string name, long min, long max, long val, long plus, bool mul10 = false, bool useRatio = true, string postfix = null)
        {
            this.FindComponents();
            // Fill is the value's position in the range. With min 0, max 200 and val 50, the fill
            // is 50 / 200 = 0.25.
            _mainBar.fillAmount = (val - min) * 1f / (max - min);
            if (plus > 0) {
                // The upgrade bar measures val + plus on the same scale. With plus 30 in the
                // example above, it fills to 80 / 200 = 0.4.
                _upgBar.fillAmount = (val + plus - min) * 1f / (max - min);
            } else {
                _upgBar.fillAmount = 0;
            }
            _icon.sprite = icon;
            // The icon's parent object is hidden when no sprite is given, not just the icon image.
            _icon.transform.parent.gameObject.SetActive(icon != null);
            // name 
            string nameprefix = name != string.Empty? name + ": ": name;
            if (!mul10) {
                if (plus > 0) {
                    // The long values are cast to int before formatting, so only the int range is
                    // shown faithfully.
                    _text.text = nameprefix + global::Unity.Localization.TimeUtils.ToStringWithSpaces((int)val) + " + " + global::Unity.Localization.TimeUtils.ToStringWithSpaces((int)plus);
                }
                else {
                    if (!useRatio) {
                        _text.text = nameprefix + global::Unity.Localization.TimeUtils.ToStringWithSpaces((int) val);
                    }
                    else {
                        _text.text = nameprefix + global::Unity.Localization.TimeUtils.ToStringWithSpaces((int) val) + "/" + global::Unity.Localization.TimeUtils.ToStringWithSpaces((int) max);
                    }
                }
            } else {
                string s;
                // In mul10 mode values are stored in tenths: val 40 prints "4" and val 35 prints
                // "3.5". The bonus is formatted the same way below.
                if (val % 10 == 0) {
                    long val10 = val / 10;
                    s = val10.ToString();
                }
                else {
                    s = (val / 10) + "." + (val % 10);
                }
                if (plus > 0) {
                    var s2 = (plus % 10 != 0) ? (plus / 10 + "." + (plus % 10)) : (plus / 10).ToString();
                    _text.text = nameprefix + s + " + " + s2;
                } else {
                    _text.text = nameprefix + s;
                }
            }
			// A non-empty postfix is added after a single space, whichever text form was built
			// above.
			if (!string.IsNullOrEmpty(postfix)) {
				_text.text += string.Format (" {0}", postfix);
			}
            
        }

        /// <summary>
        /// Lookup runs only while _text is still null, so the four finds happen once per instance.
        /// Each assumes a descendant named Label, Icon, MainBar or UpgradeBar exists with the
        /// matching component.
        /// </summary>
        private void FindComponents()
        {
            if (this._text == null)
            {
                this._text = Utils.FindRecursive(this.gameObject, "Label").GetComponent<TMPro.TextMeshProUGUI>();
                this._icon = Utils.FindRecursive(this.gameObject, "Icon").GetComponent<Image>();
                this._mainBar = Utils.FindRecursive(this.gameObject, "MainBar").GetComponent<Image>();
                this._upgBar = Utils.FindRecursive(this.gameObject, "UpgradeBar").GetComponent<Image>();
            }
        }
    }
}
