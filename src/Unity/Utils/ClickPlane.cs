/*
 * An empty click handler that makes this object a click target for Unity's event system.
 */
using UnityEngine;
using UnityEngine.EventSystems;

namespace Unity.Utils
{
        public class ClickPlane : MonoBehaviour, IPointerClickHandler 
        {
            public void OnPointerClick(PointerEventData eventData)
            {
            }
        }
}
