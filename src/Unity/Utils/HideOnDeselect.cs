/*
 * Deactivates the WhatToHide object when the EventSystem reports that this object lost its
 * selection.
 */
using UnityEngine;
using UnityEngine.EventSystems;

namespace Unity.Utils
{
    public class HideOnDeselect : MonoBehaviour, IDeselectHandler
    {
        public GameObject WhatToHide;

        void IDeselectHandler.OnDeselect(BaseEventData eventData)
        {
            WhatToHide.SetActive(false);
        }
    }
} // Namespace Unity.Utils
