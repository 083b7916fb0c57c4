/*
 * Drives a flag editor in which the whole flag is one packed integer in _icon, and three button
 * lists (color pairs, patterns, shapes) offer variations of it. Show loads the clan icon images,
 * activates the panel once they are ready and rebuilds the lists. A list button calls SetIcon,
 * which goes through the Icon setter and rebuilds the preview and every list while the panel is
 * active. Each button shows a simplified picture but stores the full flag value it would produce,
 * so selection is found by comparing that value with _icon. OnOkButtonClick hands control to the
 * callback registered with SetOk.
 */
using System;
using Common.Nexus;
using BelriNex.Model.User;
using Unity.Localization;
using Unity.Utils;
using UnityEngine;
using UnityEngine.UI;

#pragma warning disable 649

namespace BelriNex.Unity.Game.Ui.Home
{
    public class CreateFlagPanel : MonoBehaviour
    {
        /// <summary>
        /// Packed flag value; shape, pattern and both colors are read back from it through
        /// ClanIconHelper. Being serialized, a starting value can be set in the Unity inspector.
        /// </summary>
        [SerializeField] private int _icon;

        public Transform Colors;
        public Transform Patterns;
        public Transform Shapes;
        public Image FlagImage;
        public GameObject ListButtonPrefab;
        public Button OkButton;

        private Action _onOk;
        /// <summary>
        /// Counts Update calls and is never reset, so the rebuild in Update fires once, on the
        /// fourth Update of the component's life.
        /// </summary>
        private int _updates;

        public int Icon
        {
            get { return _icon; }
            set
            {
                // Skipping equal values avoids rebuilding all three lists when the button for the
                // current flag is clicked again; while the object is inactive only the value is
                // stored, and Show rebuilds later.
                if (_icon != value)
                {
                    _icon = value;
                    if(this.gameObject.activeSelf)
                        UpdateIcons();
                }
            }
        }

        public void SetOk(Action onOk)
        {
            _onOk = onOk;
        }

        public void Show()
        {
            // Activation waits for the image load callback while UpdateIcons runs at once, so if
            // the callback fires later the lists are filled while the panel is still hidden.
            Share.ImageManager.LoadClanIconImages(FlagImage, () =>
            {
                this.gameObject.SetActive(true);
            });
            UpdateIcons(true);
        }

        public void Hide()
        {
            this.gameObject.SetActive(false);
            Share.ImageManager.UnloadClanIconImages(FlagImage);
        }

        public void OnOkButtonClick()
        {
            if (_onOk != null)
                _onOk();
        }

        private void Update()
        {
            if (_updates == 3) // dirty fix for scrollbars
            {
                UpdateIcons(true);
            }
            _updates++;
        }

        private void SetIcon(int icon)
        {
            Icon = icon;
        }

        /// <summary>
        /// Repaints the large preview, then refills each list. The first lambda gives the small
        /// picture on a button, the second the full flag the button selects, which keeps every part
        /// of the current flag except the one that list changes. Example for colors: button c uses
        /// IconColorPairs[2c] and [2c+1], so c = 3 reads entries 6 and 7, combined with the current
        /// shape and pattern.
        /// </summary>
        private void UpdateIcons(bool scroll = false)
        {
            ClanIconHelper.SetImage(FlagImage, _icon, true);
            UpdateList(Colors, Model.Clan.Clan.IconColorPairs.Length / 2, c => ClanIconHelper.MakeIcon(1, ClanIconHelper.Pattern(_icon), Model.Clan.Clan.IconColorPairs[c * 2], Model.Clan.Clan.IconColorPairs[c * 2 + 1]), c => ClanIconHelper.MakeIcon(ClanIconHelper.Shape(_icon), ClanIconHelper.Pattern(_icon), Model.Clan.Clan.IconColorPairs[c * 2], Model.Clan.Clan.IconColorPairs[c * 2 + 1]), scroll);
            UpdateList(Patterns, 16, c => ClanIconHelper.MakeIcon(1, c, 10, 0), c => ClanIconHelper.MakeIcon(ClanIconHelper.Shape(_icon), c, ClanIconHelper.Color1(_icon), ClanIconHelper.Color2(_icon)), scroll);
            UpdateList(Shapes, 7, c => ClanIconHelper.MakeIcon(c, 0, 0, 0), c => ClanIconHelper.MakeIcon(c, ClanIconHelper.Pattern(_icon), ClanIconHelper.Color1(_icon), ClanIconHelper.Color2(_icon)), scroll);
        }

        /// <summary>
        /// Reuses existing children by index and instantiates the prefab only for missing ones;
        /// children beyond count are left as they are. The last button whose result equals _icon is
        /// highlighted and, when scroll is set, centered in the ScrollRect found two levels above
        /// the list transform.
        /// </summary>
        private void UpdateList(Transform list, int count, Func<int, int> viewMaker, Func<int, int> resultMaker, bool scroll)
        {
            RectTransform itemToCenter = null;
            for (int j = 0; j < count; j++)
            {
                GameObject o;
                if (j >= list.childCount)
                {
                    o = Instantiate(ListButtonPrefab);
                    o.transform.SetParent(list, false);
                }
                else
                {
                    o = list.GetChild(j).gameObject;
                }

                int view = viewMaker(j);
                var buttonScript = o.GetComponent<ClanIconChooserButtonScript>();
                ClanIconHelper.SetImage(buttonScript.Icon, view, false);

                int result = resultMaker(j);
                buttonScript.Index = result;
                var isSelected = result == _icon;
                buttonScript.Back.enabled = isSelected;

                if (isSelected)
                    itemToCenter = o.RectTransform();

                // Clicks route to SetIcon, so choosing a button sets Icon to the result stored on
                // it.
                buttonScript.SetAction(SetIcon);
            }

            if (scroll && itemToCenter != null)
            {
                list.parent.parent.gameObject.GetComponent<ScrollRect>().CenterToItem(itemToCenter);
            }
        }
    }
}
