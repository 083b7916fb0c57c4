/*
 * A Toggle that, unless ClickMode is set, flips when the pointer goes down rather than on click,
 * so it reacts as soon as it is touched. In that mode click events are ignored, so one tap does
 * not toggle twice. With ClickMode set, it behaves like a standard Toggle.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Unity.Utils
{
    public class TouchToggle : Toggle
    {
        private bool _clickMode;
        
        public bool ClickMode
        {
            get
            {
                return _clickMode;
            }
            set
            {
                _clickMode = value;
            }
        }

        public override void OnPointerClick(PointerEventData eventData)
        {
            if (ClickMode)
            {
                base.OnPointerClick(eventData);
            }
        }

        public override void OnPointerDown(PointerEventData eventData)
        {
            if (ClickMode)
            {
                base.OnPointerDown(eventData);
            }
            else
            {
                // Press is handled as a click here, which is what flips the toggle.
                base.OnPointerClick(eventData);
            }
        }
    }
}
