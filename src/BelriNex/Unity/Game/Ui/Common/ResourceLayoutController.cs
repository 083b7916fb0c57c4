/*
 * Drives one resource bar. Each frame it reads the city's amount of its resource and the
 * buildings' capacity for it, and when either changes it pushes both into a smooth progress filler
 * that animates the amount label and the fill mask. Capacity is never shown below the current
 * amount. Clicks are forwarded through the Click event except during the tutorial. Tint and button
 * enabling are applied to whichever child graphics and buttons are assigned, and the max label is
 * refreshed when capacity or the language changes.
 */
using System;
using BelriNex.Model.Config;
using BelriNex.Model.Types;
using BelriNex.Unity.Game.Common;
using Unity.Localization;
using Unity.Utils;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;

using TMPro;

namespace BelriNex.Unity.Game.Ui.Common
{
    public class ResourceLayoutController : MonoBehaviour
    {
        public event UnityAction Click;

        public TextMeshProUGUI ResourceMax;
        public TextMeshProUGUI ResourceAmount;
        public Image FillerImageMask;
        public Image FillerImage;
        public Image ResourceImage;
        public Image BarImage;
        public Image PlusImage;

        public ResourceId Resource;

        public bool DoNotUpdateAmount;

        public Transform TipPosition;
        public Button[] Buttons;

        [SerializeField] 
        private bool _smoothUpdate = true;
        public bool SmoothUpdate
        {
            get { return _smoothUpdate; }
            set
            {
                _smoothUpdate = value;
                if (_progressFiller != null)
                    _progressFiller.Smooth = _smoothUpdate;
            }
        }

        public RectTransform ResourceIcon;
        public RectTransform ResourceArrivingPosition;

        private int _resource;
        private int _capacity;

        private ScaleTween _iconTween;
        private UiProgressSmoothFiller _progressFiller;

        private Color _tint = Color.white;

        public void Awake()
        {
            // Falls back to the icon so there is always a target for arriving-resource effects.
            if (ResourceArrivingPosition == null)
                ResourceArrivingPosition = ResourceIcon;
            // Icon pulse scales from 1 to 1.2; AnimateIcon starts it.
            _iconTween = new ScaleTween(ResourceIcon, 1, 1.2f);

            // Built here because Update uses it every frame, so Awake must run before Update or
            // SetValues. FillerImageMask drives the fill, while FillerImage only receives the
            // tint.
            _progressFiller = new UiProgressSmoothFiller
            {
                ResourceAmount = ResourceAmount,
                FillerImage = FillerImageMask,
                MaxFillTime = 1.3f,
                Smooth = _smoothUpdate
            };
        }

        public void Start()
        {
            if (ResourceMax != null)
            {
                Lang.Instance.LanguageChanged += OnLangChanged;
            }
        }

        public void AnimateIcon()
        {
            // Requests made while a pulse is running are ignored, so repeated calls don't restart
            // it.
            if (!_iconTween.Running)
                _iconTween.Start(0.07f);
        }

        public void Update()
        {
            var resource = Share.City.Resources.Value[Resource];
            // Capacity is raised to the amount; for example, 1200 stored with a capacity of 1000
            // is shown as 1200 of 1200 rather than overfilling the bar.
            int capacity = Math.Max(Share.City.Buildings.ResourceCapacity(Resource), resource);
            // With DoNotUpdateAmount, the stored amount stays frozen, and only a capacity change
            // triggers SetValues, which resends the old amount.
            if ((resource != _resource && !DoNotUpdateAmount) || capacity != _capacity)
                SetValues(DoNotUpdateAmount ? _resource : resource, capacity );
            if (_iconTween.Running)
                _iconTween.Update();
            _progressFiller.Update();
        }

        public void InstantUpdate()
        {
            Update();
            // Update first picks up the current values, then they are resent with instant set so
            // the bar jumps without animating.
            SetValues(_resource, _capacity, true);
        }

        public void SetAmount(int amount)
        {
            Update();
            // The amount is clamped to capacity; for example, SetAmount(1500) with a capacity of
            // 1000 shows 1000. Unless DoNotUpdateAmount is set, the next Update replaces it with
            // the city's real amount when they differ.
            SetValues(Math.Min(amount, _capacity), _capacity);
        }

        public void OnClick()
        {
            if (Click != null && !QuestsUtils.InTutorial())
                Click();
        }

        private void SetValues(int resource, int capacity, bool instant = false)
        {
            _capacity = capacity;
            _resource = resource;
            UpdateMaxResourceLabel();
            _progressFiller.SetValues(_resource, _capacity, 0, instant);
        }

        private void UpdateMaxResourceLabel()
        {
            if (ResourceMax != null)
            {
                // A localized "Max" string formatted with the capacity in space-grouped digits.
                ResourceMax.text = "Max".Lang(_capacity.ToStringWithSpaces());
            }
        }

        private void OnLangChanged()
        {
            UpdateMaxResourceLabel();
        }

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

        public bool Interactable
        {
            set
            {
                if (Buttons != null)
                {
                    foreach (var button in Buttons)
                        button.enabled = value;
                }
            }
        }

        public void UpdateTint()
        {
            if (ResourceMax != null)
                ResourceMax.color = _tint;
            if (ResourceAmount != null)
                ResourceAmount.color = _tint;
            if (FillerImage != null)
                FillerImage.color = _tint;
            if (ResourceImage != null)
                ResourceImage.color = _tint;
            if (BarImage != null)
                BarImage.color = _tint;
            if (PlusImage != null)
                PlusImage.color = _tint;
        }
    }
}
