using System;
using System.Collections;
using System.Collections.Generic;
using Common.Geometry;
using BelriNex.Model;
using BelriNex.Model.Config;
using BelriNex.Model.Types;
using BelriNex.Model.User;
using BelriNex.Unity.Game.Audio;
using BelriNex.Unity.Game.Common;
using TMPro;
using Unity.ImageLoader;
using Unity.Localization;
using Unity.Utils;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace BelriNex.Unity.Game.Ui.Home
{
    public class ShopButton : MonoBehaviour, IUiCacheable, IPointerDownHandler, IPointerUpHandler, IPointerClickHandler
    {
        public enum BackgroundStyle
        {
            Common,
            Resources,
        }

        /// <summary>
        /// Indexed by the gem pack id passed to SetGemsButton; the value picks the image slot used
        /// by ImageForSize (0 full, 1 Image75, 2 Image50). An id outside 0..5 throws
        /// IndexOutOfRangeException.
        /// </summary>
        private static readonly int[] GemsSizes = { 1, 1, 1, 1, 0, 0 };
        /// <summary>
        /// Same scheme for SetResourcesButton ids, e.g. id 0 gives size 2 and so draws into
        /// Image50.
        /// </summary>
        private static readonly int[] ResourcesSizes = { 2, 1, 0, 2, 1, 0 };

        public GameObject SimpleTitle;
        public TextMeshProUGUI SimpleTitleText;
        public GameObject TreasureTitle;
        public TextMeshProUGUI GemsTitleText;
        public TextMeshProUGUI ResourcesTitleText;
        public ResourceAmount TreasureCount;
        public GameObject GemsBonusBlock;
        public TextMeshProUGUI GemsBonusText;
        public GameObject FirstPaymentBonusText;
        public GameObject BonusGemsImage;
        public GameObject BonusGiftsImage;
        public GameObject GiftsBlock2;
        public TextMeshProUGUI GiftsBonusText2;
        public ResourceAmount SimpleCost;
        public TextMeshProUGUI GemsCost;
        public TextMeshProUGUI Note;
        public Image Image;
        public Image Image75;
        public Image Image50;
        public Button Button;
        public Image Back;
        public TextMeshProUGUI DescriptionText;
        public TextMeshProUGUI DescriptionTitle;
        public TextMeshProUGUI BuiltText;
        public TextMeshProUGUI BuildTime;
        public TextMeshProUGUI Cooldown;
        public CountDownTimerScript Available;
        public Image Background;
        public Image BackgroundPrice;
        public Button InfoButton;
        public Button InfoButtonTreasure;
        public Image ResourceIcon;
        public Image TimeIcon;
        public GameObject TutorialArrow;
        public AudioUiOnClick Sound;
        public Image ExtraClickArea;

        public Transform ShineParentTransform;
        private GameObject _shine;

        public event Action Clicked;

        private Description _description;
        /// <summary>
        /// Set only by the shield overload of SetDescription; DoUpdate treats a button with neither
        /// _description nor _info as having no build or cooldown state.
        /// </summary>
        private KeyValuePair<TimeSpan, ShieldInfo>? _info;
        /// <summary>
        /// Remembers whether this button shows info buttons on its face side, so the flip animation
        /// and SetToFaceState can restore them after the description side is hidden.
        /// </summary>
        private bool _defaultInfoButtonActive = false;

        private bool _enabled = true;
        /// <summary>
        /// Shown by OnClick only while the button is disabled; cleared at the start of every
        /// DoUpdate so a stale reason never survives a state change.
        /// </summary>
        private string _warningText;

        private Action _updatePrice;
        private BackgroundStyle _backgroundStyle;

        /// <summary>
        /// Step per frame in the flip; with 0.25 the scale goes 1 to 0 in four frames and back in
        /// four more.
        /// </summary>
        private const float ScaleSpeed = 0.25f;

        public bool InDescriptionState { get; private set; }

        private int _size;

        // Use this for initialization
        private void Start()
        {
            // The larger hit area only takes raycasts on mobile platforms.
            ExtraClickArea.raycastTarget = Application.isMobilePlatform;
            SimpleCost.CheckEnough = true;
        }

        private void OnEnable ()
        {
            // A button re-enabled mid-flip would otherwise keep a partial x scale and the wrong
            // side visible.
            SetToFaceState();
        }

        public static ShopButton Instantiate(GameObject prefab, Transform parent)
        {
            var go = Instantiate(prefab);
            go.transform.SetParent(parent, false);
            return go.GetComponent<ShopButton>();
        }

        /// <summary>
        /// Returns every shared element to the plain item layout; each Set method calls this first
        /// because buttons are reused from a cache.
        /// </summary>
        public void Reset()
        {
            _description = null;
            _info = null;

            _size = 0;

            BuiltText.text = string.Empty;
            Note.text = string.Empty;
            BuildTime.text = string.Empty;
            Cooldown.text = string.Empty;

            Available.SetUpdating(false);
            TutorialArrow.SetActive(false);

            SetEnabled(true);
            _updatePrice = null;

            _defaultInfoButtonActive = false;

            InfoButton.gameObject.SetActive(false);
            InfoButtonTreasure.gameObject.SetActive(false);

            DisableImages();
            if (_shine != null)
            {
                _shine.SetActive(false);
            }
            SimpleTitle.SetActive(true);
            SimpleCost.gameObject.SetActive(true);
            TreasureTitle.SetActive(false);
            GemsCost.gameObject.SetActive(false);
            GemsBonusBlock.SetActive(false);
            GiftsBlock2.SetActive(false);

            // Ends with the face side showing and the info buttons hidden, since
            // _defaultInfoButtonActive was just cleared.
            SetToFaceState();
        }

        /// <summary>
        /// The shine object is made once and reused; later calls only re-activate it. If the prefab
        /// link is null nothing is shown.
        /// </summary>
        public void SetHighlight()
        {
            if (_shine == null)
            {
                var prefab = Share.PrefabLinks.UiLinks.RectLightsShopButton;
                if (prefab != null)
                {
                    _shine = Instantiate(prefab);
                    _shine.transform.SetParent(ShineParentTransform, false);
                    _shine.transform.SetAsLastSibling();
                        //to place shine above header because of the shine particle effect
                }
            }

            if (_shine != null)
            {
                _shine.SetActive(true);
            }
        }

        public void OnInfoClick()
        {
            SwitchToInfo();
        }

        public void OnBackClick()
        {
            SwitchToFace();
        }

        /// <summary>
        /// Ignored when already on the description side, so repeated taps do not start overlapping
        /// flip coroutines.
        /// </summary>
        private void SwitchToInfo()
        {
            if (InDescriptionState)
            {
                return;
            }
            InDescriptionState = true;
            StartCoroutine(ScaleDown());
        }

        private void SwitchToFace()
        {
            if (!InDescriptionState)
            {
                return;
            }
            InDescriptionState = false;
            StartCoroutine(ScaleDown());
        }

        /// <summary>
        /// Snaps instantly to the face side without animating; only x scale is touched.
        /// </summary>
        private void SetToFaceState()
        {
            InDescriptionState = false;
            var scale = transform.localScale;
            scale.x = 1;
            transform.localScale = scale;
            Back.gameObject.SetActive(InDescriptionState);
            InfoButton.gameObject.SetActive(_defaultInfoButtonActive);
            InfoButtonTreasure.gameObject.SetActive(_defaultInfoButtonActive);
        }

        /// <summary>
        /// First half of the flip: shrink to zero width, swap which side is visible while nothing
        /// is seen, then grow back. The loop stops at x &lt;= 0 so it can overshoot below zero by
        /// up to one step.
        /// </summary>
        private IEnumerator ScaleDown()
        {
            while (transform.localScale.x > 0)
            {
                var scale = transform.localScale;
                scale.x -= ScaleSpeed;
                transform.localScale = scale;
                yield return null;
            }

            Back.gameObject.SetActive(InDescriptionState);
            // Info buttons appear only on the face side and only if this button was set up to show
            // them.
            InfoButton.gameObject.SetActive(!InDescriptionState && _defaultInfoButtonActive);
            InfoButtonTreasure.gameObject.SetActive(!InDescriptionState && _defaultInfoButtonActive);

            StartCoroutine(ScaleUp());

        }

        /// <summary>
        /// Can end slightly above 1 if the shrink overshot; the next SetToFaceState resets x to
        /// exactly 1.
        /// </summary>
        private IEnumerator ScaleUp()
        {
            while (transform.localScale.x < 1)
            {
                var scale = transform.localScale;
                scale.x += ScaleSpeed;
                transform.localScale = scale;
                yield return null;
            }
        }

        /// <summary>
        /// Returns null for any _size other than 0, 1 or 2, and callers dereference the result.
        /// </summary>
        public Image ImageForSize()
        {
            if (_size == 0)
            {
                return Image;
            }

            if (_size == 1)
            {
                return Image75;
            }

            if (_size == 2)
            {
                return Image50;
            }

            return null;
        }

        /// <summary>
        /// Load callback: re-applies the enabled colour to the images and only then shows the slot
        /// that received the sprite.
        /// </summary>
        public void ImageLoaded()
        {
            SetEnabled(_enabled);
            ImageForSize().enabled = true;
        }

        /// <summary>
        /// With blankFill the sprite load and size selection are skipped, leaving all images
        /// disabled.
        /// </summary>
        public void SetDescription (BuildingDescription description, SyncImageLoader loader, bool blankFill = false)
        {
            Reset();
            if (!blankFill)
            {
                // Traps use the smallest image slot; description id 23 overrides to the middle
                // one.
                _size = description.SpecialType == SpecialBuilding.Trap ? 2 : 0;
                if (description.DescriptionId == 23)
                {
                    _size = 1;
                }

                DisableImages();
                var image = ImageForSize();
                Share.ImageManager.AddShopSpriteToLoad(loader, image, description.Name, (ImageLoaded));
            }

            _description = description;

            if (_description != null)
            {
                DescriptionTitle.text = SimpleTitleText.text = ShareUtils.DisplayName(description);
                // Stored as a delegate so UpdatePrice can refresh the cost later without
                // re-running the whole setup.
                _updatePrice = () => SimpleCost.Set(ShareUtils.Cost((BuildingDescription)_description));
                UpdatePrice();
                UpdateDescriptionText();
            }

            _backgroundStyle = BackgroundStyle.Common;

            DoUpdate();
        }

        public void SetDescription(ObstacleDescription description, SyncImageLoader loader)
        {
            Reset();
            DisableImages();
            var image = ImageForSize();
            Share.ImageManager.AddShopSpriteToLoad(loader, image, description.Name, (ImageLoaded));

            _description = description;

            if (_description != null)
            {
                // Both numbers in the bracket read Width.
                SimpleTitleText.text = ShareUtils.DisplayName(description) + "[" + description.Id + " " +
                                       description.Size(Rotation.R0).Width.IntValue + "x" +
                                       description.Size(Rotation.R0).Width.IntValue + "]";
                // Shown with a fixed cost of zero gold.
                SimpleCost.Set(ResourceId.Gold, 0, false);
            }

            _backgroundStyle = BackgroundStyle.Common;
            SetEnabled(true);

            DoUpdate();
        }

        public void SetDescription(SyncImageLoader loader, KeyValuePair<TimeSpan, ShieldInfo>? info, int id)
        {
            Reset();
            DisableImages();
            // A null info leaves the title, text and cost empty but still shows the info button
            // and loads the shield image.
            _info = info;
            if (info.HasValue)
            {
                DescriptionTitle.text = SimpleTitleText.text =
                    "Shop.BuyShield".Lang(info.Value.Key.ToUiString());
                DescriptionText.text = "Shop.ShieldDescription".Lang();
                SimpleCost.Set(ResourceId.Gems, info.Value.Value.Price, false);
            }

            _backgroundStyle = BackgroundStyle.Common;

            SetEnabled(true);
            DoUpdate();

            ShowInfoButton();
            Share.ImageManager.AddShieldToLoad(loader, ImageForSize(), id, (ImageLoaded));
        }

        public void SetGemsButton (SyncImageLoader loader, string title, int id, Action updatePrice)
        {
            Reset();
            // _size must be set before DisableImages and ImageForSize so the sprite lands in the
            // slot that ImageLoaded later enables.
            _size = GemsSizes[id];
            _updatePrice = updatePrice;

            SimpleTitle.SetActive(false);
            GemsTitleText.text = title;
            GemsTitleText.gameObject.SetActive(true);
            ResourcesTitleText.gameObject.SetActive(false);
            TreasureTitle.SetActive(true);
            SimpleCost.gameObject.SetActive(false);
            GemsCost.gameObject.SetActive(true);
            UpdatePrice();
            _backgroundStyle = BackgroundStyle.Resources;

            SetEnabled(true);
            DisableImages();
            DoUpdate();
            Share.ImageManager.AddGemsSpriteToLoad(loader, ImageForSize(), id, (ImageLoaded));
        }

        public void SetResourcesButton (SyncImageLoader loader, string title, int id, int cost)
        {
            Reset();
            _size = ResourcesSizes[id];

            SimpleTitle.SetActive(false);
            GemsTitleText.gameObject.SetActive(false);
            ResourcesTitleText.text = title;
            ResourcesTitleText.gameObject.SetActive(true);
            TreasureTitle.SetActive(true);
            SimpleCost.Set(ResourceId.Gems, cost, false);

            _backgroundStyle = BackgroundStyle.Resources;

            SetEnabled(true);
            DisableImages();
            DoUpdate();
            Share.ImageManager.AddShopResourceSpriteToLoad(loader, ImageForSize(), id, (ImageLoaded));
        }

        /// <summary>
        /// Gems take priority for the main bonus block; when both values are positive the gifts
        /// move to the second block, so each amount is shown once.
        /// </summary>
        public void SetBonus (int gemsValue, int giftsValue)
        {
            if (gemsValue > 0)
            {
                GemsBonusBlock.SetActive(true);
                GemsBonusText.text = string.Format(ConfigGraphics.ShopButtonBonusGemsText, gemsValue.ToStringWithSpaces());
                FirstPaymentBonusText.SetActive(true);
                BonusGemsImage.SetActive(true);
                BonusGiftsImage.SetActive(false);
            }
            else if (giftsValue > 0)
            {
                GemsBonusBlock.SetActive(true);
                GemsBonusText.text = string.Format(ConfigGraphics.ShopButtonBonusGemsText, giftsValue.ToStringWithSpaces());
                FirstPaymentBonusText.SetActive(false);
                BonusGemsImage.SetActive(false);
                BonusGiftsImage.SetActive(true);
            }
            else
            {
                GemsBonusBlock.SetActive(false);
            }
            if (gemsValue > 0 && giftsValue > 0)
            {
                GiftsBlock2.SetActive(true);
                GiftsBonusText2.text = string.Format(ConfigGraphics.ShopButtonBonusGemsText, giftsValue.ToStringWithSpaces());
            }
            else
            {
                GiftsBlock2.SetActive(false);
            }
        }

        /// <summary>
        /// Only replaces the two description texts; unlike the other overloads it does not Reset
        /// the button.
        /// </summary>
        public void SetDescription (string descriptionTitle, string description)
        {
            DescriptionTitle.text = descriptionTitle;
            DescriptionText.text = description;
        }

        public void ShowTutorialArrow()
        {
            TutorialArrow.SetActive(true);
        }

        public void ShowInfoButton()
        {
            _defaultInfoButtonActive = true;
            InfoButton.gameObject.SetActive(true);
            InfoButtonTreasure.gameObject.SetActive(true);
        }

        /// <summary>
        /// Recomputes enabled state, warning text and which info rows are visible from current city
        /// and user state. Each row is shown only when its text is non-empty.
        /// </summary>
        private void DoUpdate()
        {
            _warningText = string.Empty;

            var building = _description as BuildingDescription;
            var obstacle = _description as ObstacleDescription;

            if (obstacle != null)
            {
                BuiltText.text = string.Empty;
                BuildTime.text = string.Empty;
                Note.text = string.Empty;
            }
            else if (building != null)
            {
                var buildings = Share.City.Buildings;
                var hq = buildings.Hq();
                int hqLevel = hq.Level;

                // we have no functionality to build traps when observatory is to be built
                var traptrap = building.SpecialType == SpecialBuilding.Trap;
                var spell = building.SpecialType == SpecialBuilding.SpellFactory;
                // Traps and spell factories stay locked until the matching quest step allows them,
                // even if the HQ level would permit one.
                var requireObservatory = (traptrap && !QuestsUtils.CanMakeTraps()) || (spell && !QuestsUtils.CanMakeSpells());

                int availableCount = building.AvailableCount(hqLevel);
                if (availableCount > 0 && !requireObservatory)
                {
                    int builtCount = buildings.CountType(building);
                    TimeSpan buildTimeSpan = building.Level(1).BuildTime;

                    // Disabled when the build limit for the current HQ level is reached, e.g. 3
                    // built of 3 available.
                    SetEnabled(builtCount < availableCount);

                    if (!_enabled)
                    {
                        var maxHqAvailableCount = building.AvailableCount(hq.Description.MaxLevel);
                        // At the overall cap no HQ upgrade can help, so the message says max HQ
                        // instead of naming a level.
                        if (builtCount == maxHqAvailableCount)
                        {
                            _warningText = "Warning.MaxHQ".Lang();
                        }
                        else
                        {
                            var requiredHqLevel = building.NextHqLevelForAvailableCount(hqLevel);
                            // int.MaxValue means no higher HQ level raises the count, so it falls
                            // back to the max-HQ message.
                            _warningText = requiredHqLevel != int.MaxValue
                                ? "Warning.UpgradeHQ".Lang(requiredHqLevel)
                                : "Warning.MaxHQ".Lang();
                        }
                    }

                    BuiltText.text = string.Format("{0}/{1}", builtCount, availableCount);
                    BuildTime.text = buildTimeSpan <= TimeSpan.Zero ? "No".Lang() : buildTimeSpan.ToUiString();
                }
                else
                {
                    if (requireObservatory)
                    {
                        Note.text = "Shop.RequiresObservatory".Lang();
                        _warningText = "Shop.RequiresObservatory".Lang();
                    }
                    else
                    {
                        var minHQLevel = building.MinHqLevel();
                        if (minHQLevel > 0)
                        {
                            Note.text = "Shop.RequiresHQ".Lang(minHQLevel);
                            _warningText = "Warning.MinRequiresHQ".Lang(minHQLevel);
                        }
                    }
                    // Always disabled here: either nothing is available at this HQ level or the
                    // observatory step is missing.
                    SetEnabled(false);
                }
            }
            else
            {
                if (_info.HasValue)
                {
                    if (CityActions.ShieldPurchaseRecovered(Share.User, _info.Value.Key))
                    {
                        SetEnabled(true);
                        Cooldown.text = _info.Value.Value.Cooldown.ToUiString();
                    }
                    else
                    {
                        Note.text = "Shop.ShieldCharging".Lang();
                        SetEnabled(false);

                        // Starts the countdown once; when it reaches zero DoUpdate runs again and
                        // re-enables the button if the shield has recovered.
                        if (!Available.Updating)
                        {
                            bool shieldsWereUsed;
                            int lastPurchaseIndex = CityActions.LastShieldPurchaseIndex(Share.User, _info.Value.Key, out shieldsWereUsed);
                            // Ready time is the last matching purchase plus that shield's
                            // cooldown.
                            Available.Set(Share.User.LastShieldPurchase[lastPurchaseIndex].Value.Add(_info.Value.Value.Cooldown));
                            Available.OnZero = DoUpdate;
                        }
                    }
                }
            }

            BuiltText.transform.parent.gameObject.SetActive(!string.IsNullOrEmpty(BuiltText.text));
            Note.gameObject.SetActive(!string.IsNullOrEmpty(Note.text));
            BuildTime.transform.parent.gameObject.SetActive(!string.IsNullOrEmpty(BuildTime.text));
            Cooldown.transform.parent.gameObject.SetActive(!string.IsNullOrEmpty(Cooldown.text));
            Available.transform.parent.gameObject.SetActive(Available.Updating);

            UpdateBackground();
        }

        /// <summary>
        /// Ignores clicks while the button is hidden in the cache. A disabled button explains
        /// itself with the warning, except during the tutorial.
        /// </summary>
        public void OnClick()
        {
            if (!gameObject.activeSelf)
            {
                return;
            }
            if (_enabled)
            {
                if (Clicked != null)
                {
                    Clicked();
                }
            }
            else
            {
                if (!QuestsUtils.InTutorial() && !string.IsNullOrEmpty(_warningText))
                {
                    MessageBoxLayer.Warning(_warningText, true);
                }
            }
        }

        /// <summary>
        /// Clears subscribers so a reused button does not fire handlers from its previous use.
        /// </summary>
        void IUiCacheable.Reinit()
        {
            gameObject.SetActive(true);
            Clicked = null;
        }

        void IUiCacheable.Hide()
        {
            gameObject.SetActive(false);
        }

        private void UpdateDescriptionText()
        {
            var building = _description as BuildingDescription;
            if (building == null)
            {
                DescriptionText.text = string.Empty;
                return;
            }
            DescriptionText.text = ShareUtils.DescriptionTxt(building);
        }

        /// <summary>
        /// Tints every visual and swaps the click sound, then re-applies the background tint that
        /// overrides Back and Background.
        /// </summary>
        private void SetEnabled (bool value)
        {
            _enabled = value;

            var color = value ? ColorUtils.ColorNormal : ColorUtils.ColorInactive;
            Back.color = color;
            BackgroundPrice.color = color;
            Background.color = color;
            Image75.color = color;
            Image50.color = color;
            Image.color = color;
            ResourceIcon.color = color;
            TimeIcon.color = color;
            Sound.Type = value ? AudioSounds.ButtonClick : AudioSounds.DisabledButtonClick;

            UpdateBackground();
        }

        private void UpdateBackground ()
        {
            Color color = _backgroundStyle == BackgroundStyle.Resources ? ColorUtils.RampGradientColorBlue2 : ColorUtils.RampGradientColorBlue1;
            if (!_enabled)
            {
                // Disabled buttons lose the blue channel of the gradient colour.
                color.b = 0;
            }
            Back.color = Background.color = color;
        }

        private void DisableImages()
        {
            Image.enabled = false;
            Image50.enabled = false;
            Image75.enabled = false;
        }

        public void UpdatePrice()
        {
            if (_updatePrice != null)
            {
                _updatePrice();
            }
        }

        public void OnPointerDown(PointerEventData eventData)
        {
        }

        public void OnPointerUp(PointerEventData eventData)
        {
        }

        public void OnPointerClick(PointerEventData eventData)
        {
        }
    }
}
