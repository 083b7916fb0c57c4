/*
 * Creates UI layers from prefabs looked up by name and parents them under one of the root canvas's
 * four containers, chosen by LayerUiMode. The generic overloads use the type's simple name as the
 * prefab name, so a prefab must be named after its component class. Without a supplied canvas it
 * searches the scene for one. It throws when no canvas, prefab or known mode is found.
 */
using System;
using UnityEngine;

namespace Unity.GameEngine
{
    public class UiLayerManager
    {
        /// <summary>
        /// Unity layer index applied to each added layer object; 0 leaves the object's own layer
        /// unchanged.
        /// </summary>
        public static int UiLayer;

        public UiLayerManager(UiCanvas rootCanvas, GetUiLayerPrefabByName getUiLayerPrefabByName)
        {
            if (rootCanvas == null)
            {
                // Looks for an object named Canvas, then one named UiCanvas.
                rootCanvas = FindCanvas();
                if (rootCanvas == null)
                {
                    throw new Exception("Undefined Canvas");
                }
            }
            RootCanvas = rootCanvas;
            _getUiLayerPrefabByName = getUiLayerPrefabByName;
        }

        public UiCanvas RootCanvas
        {
            get;
            private set;
        }

        private readonly GetUiLayerPrefabByName _getUiLayerPrefabByName;

        public TLayer InstantiateLayer<TLayer>(LayerUiMode mode)
            where TLayer : MonoBehaviour
        {
            // Returns null if the instantiated root has no TLayer component.
            return InstantiateLayer(typeof (TLayer).Name, mode).GetComponent<TLayer>();
        }

        public GameObject InstantiateLayer(string prefabLayerName, LayerUiMode mode)
        {
            // Real elapsed time, logged only when instantiation plus parenting takes more than 0.3
            // seconds and debug logging is on.
            float deltaTime = Time.realtimeSinceStartup;
            var prefab = _getUiLayerPrefabByName(prefabLayerName);
            if (prefab == null)
            {
                throw new Exception("Undefined prefab " + prefabLayerName);
            }
            var newLayerObject = UnityEngine.Object.Instantiate(prefab);
            AddLayer(newLayerObject, mode);

            deltaTime = Time.realtimeSinceStartup - deltaTime;
            if (deltaTime > 0.3f && Common.Nexus.DebugLog.Debug)
            {
                Common.Nexus.DebugLog.Log.Info("InstantiateLayer \""+prefabLayerName +"\" delta time=" + deltaTime);
            }
            return newLayerObject;
        }

        public bool HasLayer<TLayer>() where TLayer : MonoBehaviour
        {
            return HasLayer(typeof(TLayer).Name);
        }

        /// <summary>
        /// Only checks that a prefab resolves; nothing is instantiated.
        /// </summary>
        public bool HasLayer(string prefabLayerName)
        {
            return _getUiLayerPrefabByName(prefabLayerName) != null;
        }

        public void AddLayer(GameObject layer, LayerUiMode mode)
        {
            // Adding a RectTransform replaces a plain Transform, so the layer can be laid out
            // inside the canvas.
            var layerTransform = layer.transform as RectTransform;
            if (layerTransform == null)
            {
                layerTransform = layer.AddComponent<RectTransform>();
            }

            Transform canvasTransform;
            switch (mode)
            {
                case LayerUiMode.Background:
                    canvasTransform = RootCanvas.BackgroundLayer;
                    break;
                case LayerUiMode.Base:
                    canvasTransform = RootCanvas.BaseUiLayer;
                    break;
                case LayerUiMode.Popup:
                    canvasTransform = RootCanvas.PopupLayer;
                    break;
                case LayerUiMode.Topmost:
                    canvasTransform = RootCanvas.TopmostLayer;
                    break;
                default:
                    throw new Exception("Undefined layer mode=" + mode);
            }
            // worldPositionStays is false so the prefab's local layout is kept relative to the new
            // container.
            layerTransform.SetParent(canvasTransform, false);
            if (UiLayer != 0)
            {
                layer.gameObject.layer = UiLayer;
            }
        }

        public GameObject CreateEmptyLayer(string gameObjectName, LayerUiMode mode)
        {
            var newLayerObject = new GameObject(gameObjectName);
            AddLayer(newLayerObject, mode);
            // AddLayer guaranteed a RectTransform, so the cast does not yield null.
            var rectTransform = newLayerObject.transform as RectTransform;
            // Unlike prefab layers, the empty object is stretched to fill its container with zero
            // offsets.
            rectTransform.anchorMin = Vector2.zero;
            rectTransform.anchorMax = Vector2.one;
            rectTransform.offsetMin = Vector2.zero;
            rectTransform.offsetMax = Vector2.zero;

            return newLayerObject;
        }

        public static UiCanvas FindCanvas()
        {
            // GameObject.Find sees only active objects; a found object without UiCanvas still
            // yields null.
            var obj = GameObject.Find("Canvas");
            if (obj == null)
            {
                obj = GameObject.Find("UiCanvas");
            }
            if( obj != null )
            {
                return obj.GetComponent<UiCanvas>();
            }
            return null;
        }
    }
}
