/*
 * Ensures the canvas has four child containers for background, base UI, popups and topmost UI. Any
 * container not already assigned is created and stretched to fill the canvas.
 */
using UnityEngine;

namespace Unity.GameEngine
{
    public class UiCanvas : MonoBehaviour
    {
        public RectTransform BackgroundLayer;
        public RectTransform BaseUiLayer;
        public RectTransform PopupLayer;
        public RectTransform TopmostLayer;

        // Use this for initialization
        public void Awake()
        {
            if (BackgroundLayer == null)
            {
                BackgroundLayer = CreateNewLayer("BackgroundLayer");
                // Index 0 puts the background first among siblings. Layers created after it are
                // appended in creation order, so popups end up after base UI and topmost after
                // both.
                BackgroundLayer.SetSiblingIndex(0);
            }
            if (BaseUiLayer == null)
            {
                BaseUiLayer = CreateNewLayer("BaseUiLayer");
            }
            if (PopupLayer == null)
            {
                PopupLayer = CreateNewLayer("PopupLayer");
            }
            if (TopmostLayer == null)
            {
                TopmostLayer = CreateNewLayer("TopmostLayer");
            }
        }

        // Create new layer
        private RectTransform CreateNewLayer(string layerName)
        {
            var go = new GameObject(layerName);
            // worldPositionStays is false so the local values set below are taken relative to the
            // canvas.
            go.transform.SetParent(transform, false);
            var trans = go.AddComponent<RectTransform>();
            trans.localPosition = Vector3.zero;
            trans.localRotation = Quaternion.identity;
            trans.localScale = Vector3.one;
            // Anchors spanning 0..1 with a zero size delta make the layer cover the whole parent.
            trans.anchorMin = Vector2.zero;
            trans.anchorMax = Vector2.one;
            trans.sizeDelta = Vector2.zero;
            return trans;
        }
    }
}
