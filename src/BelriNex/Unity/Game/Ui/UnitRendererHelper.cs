using BelriNex.Model.Types;
using Unity.GameEngine;
using UnityEngine;
using UnityEngine.UI;

namespace BelriNex.Unity.Game.Ui
{
    /// <summary>
    /// Renders one unit model at a time into a RawImage through a single shared renderer, as
    /// BuildingRendererHelper does for buildings.
    /// </summary>
    public static class UnitRendererHelper
    {
        private static ModelRendererSimple _renderer;
        private static RawImage _image;

        private static ModelRendererSimple Renderer
        {
            get
            {
                if (_renderer == null)
                {
                    _renderer = new ModelRendererSimple(Share.PrefabLinks.UiModelCamera);
                }
                return _renderer;
            }
        }

        public static Camera RenderCamera
        {
            get { return Renderer.RenderCamera; }
        }

        /// <summary>
        /// The last request wins: a model that loads for an image asked for earlier is dropped.
        /// </summary>
        public static void RenderUnitToImage(int descriptionId, int level, RawImage image)
        {
            _image = image;
            Share.PrefabLinks.UnitLinks.LoadWeaponPrefab(WeaponType.Unit, descriptionId, level, delegate(string prefabName, Object o)
            {
                var prefab = o as GameObject;
                if (prefab == null || _image != image || image == null)
                {
                    return;
                }
                Renderer.SetModel(Object.Instantiate(prefab));
                Renderer.RenderToRawImage(image, Share.UiEngine.UiCanvas.scaleFactor);
            }, UnitLinks.ModelType.HighPoly);
        }

        public static void Disable()
        {
            _image = null;
            Renderer.Enabled = false;
        }
    }
}
