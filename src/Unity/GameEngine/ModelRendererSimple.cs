/*
 * Renders a model into a render texture through the camera found in an instantiated prefab, for
 * display in UI images or for copying into a Texture2D. A nested MonoBehaviour added to that
 * camera passes Update, OnPostRender and OnDestroy back to the owning instance. Through it the
 * instance recreates a lost texture each frame, marks that a frame was drawn, and releases the
 * texture on destruction. SetModel parents a model under the root and enables it, and Ready turns
 * true only after the camera renders again. RenderToRawImage derives a size from the image rect,
 * and SetRenderSize swaps in a new texture when that size requires it.
 */
using System;
using Unity.Utils;
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.UI;

namespace Unity.GameEngine
{
    public class ModelRendererSimple
    {
        public readonly Camera RenderCamera;
        protected readonly GameObject Root;
        protected GameObject Model;

        /// <summary>
        /// The camera's target: it starts as whatever the prefab camera already targets and is
        /// replaced by SetRenderSize.
        /// </summary>
        private RenderTexture _rt;
        /// <summary>
        /// Set by the camera's OnPostRender and cleared by SetModel, so it shows whether a frame
        /// was drawn since the last model change.
        /// </summary>
        private bool _onPostRender;

        public ModelRendererSimple(GameObject prefab)
        {
            Root = UnityEngine.Object.Instantiate(prefab);
            RenderCamera = Root.GetComponentInChildren<Camera>();
            // The prefab must hold a camera somewhere in its hierarchy, otherwise construction
            // throws.
            if (RenderCamera == null)
                throw new ArgumentNullException("Camera");

            _rt = RenderCamera.targetTexture;
            RenderCamera.forceIntoRenderTexture = true;
            RenderCamera.opaqueSortMode = UnityEngine.Rendering.OpaqueSortMode.NoDistanceSort;

            // По умолчанию ортографическая проекция - так как портреты плоские,
            // но чтобы часто не ставить ортографическую вручную, мы ставим её 100% в префабе.
            // Камера будет соответствовать макету. Но вот это плохо.
            // http://docs.unity3d.com/ScriptReference/Camera-aspect.html
            RenderCamera.aspect = 1f;

            // The helper component routes the camera's callbacks here; without it the texture is
            // never restored or released and Ready never turns true.
            var mono = RenderCamera.gameObject.AddComponent<ModelRendererSimpleMono>();
            mono.SetParent(this);

            // Starts disabled, which deactivates the root and discards any texture contents;
            // SetModel turns it on.
            Enabled = false;
        }

        public bool Ready
        {
            // Requires a frame rendered after the latest SetModel, a model, and an active root.
            get { return _onPostRender && Model != null && Enabled; }
        }

        public bool Enabled
        {
            get { return Root != null && Root.activeSelf; }
            set
            {
                if (Root != null && Root.activeSelf != value)
                {
                    Root.SetActive(value);
                }

                // Contents are discarded on every false assignment, even when the root was already
                // inactive.
                if (!value && _rt != null)
                {
                    _rt.DiscardContents();
                }
            }
        }

        public float AspectRatio
        {
            get { return RenderCamera.aspect; }
            set { RenderCamera.aspect = value; }
        }

        public void SetModel(GameObject model, bool destroyOldModel = true)
        {
            // A different model destroys the old one unless destroyOldModel is false; passing the
            // same model again keeps it.
            if (Model != null && Model != model)
            {
                if (destroyOldModel)
                    DestroyModel();
            }

            if (Root != null)
            {
                Enabled = true;
                // Reset so that Ready waits for the camera's next post-render with the new model.
                _onPostRender = false;

                Model = model;
                if (Model != null)
                {
                    Model.transform.SetParent(Root.transform, false);
                    // Hook for subclasses, called only when a non-null model was attached.
                    OnModelUpdated();
                }
            }
            else Enabled = false;
        }

        public bool RenderToRawImage(RawImage image, float canvasScale, int maxSize = 1024)
        {
            var hasRenderResult = false;

            var imageSize = image.rectTransform.GetSize();
            var hasSize = imageSize.x > 0 && imageSize.y > 0;
            if (!hasSize)
            {
                Debug.LogWarning("Zero size at " + Unity.Utils.Utils.FullName(image.gameObject), image);
            }

            // For a zero-size rect a texture is still built if none exists yet, so the image has
            // something to show; an existing texture is kept unchanged.
            if (hasSize || _rt == null || !_rt.IsCreated())
            {
                if (hasSize)
                {
                    AspectRatio = imageSize.x / imageSize.y;
                    // Small rects render at double size. Example: a 100x50 rect at canvasScale 1
                    // sets aspect 2, doubles to 200x100, and yields a 200x100 texture.
                    if (imageSize.x < 256 || imageSize.y < 256)
                        imageSize = imageSize * 2;
                }

                // Each side is clamped between 64 and maxSize pixels, so a zero-size rect gives
                // 64x64.
                var width = Mathf.Max(64, Mathf.Min(maxSize, Mathf.RoundToInt(imageSize.x * canvasScale)));
                var height = Mathf.Max(64, Mathf.Min(maxSize, Mathf.RoundToInt(imageSize.y * canvasScale)));

                // Strong sizing recreates the texture on any size difference; the result is true
                // only when a new texture was made.
                hasRenderResult = this.SetRenderSize(width, height, true);
            }

            // The image is pointed at the current texture even when nothing was recreated.
            image.texture = _rt;

            return hasRenderResult;
        }

        public Texture2D GetTexture()
        {
            if (_rt == null || !_rt.IsCreated())
                return null;

            // Returns a new texture owned by the caller, read back from the render texture; null
            // when that texture is missing or lost.
            var texture2D = new Texture2D(_rt.width, _rt.height, TextureFormat.ARGB32, false);
            var active = RenderTexture.active;
            RenderTexture.active = _rt;
            texture2D.ReadPixels(new Rect(0, 0, _rt.width, _rt.height), 0, 0, false);
            texture2D.Apply();
            // Restores whichever render texture was active before the read.
            RenderTexture.active = active;
            return texture2D;
        }

        public bool SetRenderSize(int textureWidth, int textureHeight, bool strongSize)
        {
            var width = 0;
            var height = 0;
            // A missing or lost texture counts as 0x0, so any positive size request builds a new
            // one.
            if (_rt != null && _rt.IsCreated())
            {
                width = _rt.width;
                height = _rt.height;
            }

            // Strong mode skips only an exact match; otherwise a texture at least as large on both
            // sides is kept. Example: existing 512x512 with a 256x256 request returns false when
            // not strong and true when strong.
            if ((strongSize && width == textureWidth && height == textureHeight) || (!strongSize && width >= textureWidth && height >= textureHeight))
                return false;

            var oldRT = _rt;
            _rt = new RenderTexture(textureWidth, textureHeight, 16, RenderTextureFormat.ARGB32, RenderTextureReadWrite.Default);
            _rt.antiAliasing = 2;
            _rt.autoGenerateMips = false;
            _rt.Create();

            // The camera is retargeted before the old texture is released, so it never renders
            // into a released texture.
            RenderCamera.targetTexture = _rt;

            if (oldRT != null)
                oldRT.Release();
            return true;
        }

        public void DestroyModel()
        {
            if (Model != null)
            {
                UnityEngine.Object.Destroy(Model);
                Model = null;
            }
        }

        internal void CheckRenderTexture()
        {
            // Called each frame from the helper's Update; a texture lost by the graphics device is
            // recreated in place with its existing settings.
            if (_rt != null && !_rt.IsCreated())
            {
                // http://forum.unity3d.com/threads/unity-4-3-spams-me-with-this-line-cannot-grab-image-device-is-lost.201643/#post-1443104
                RenderCamera.targetTexture = null;
                // The camera is detached while the texture is recreated and reattached afterwards.
                _rt.Create();
                RenderCamera.targetTexture = _rt;
            }
        }

        internal void DoDestroy()
        {
            if (_rt != null)
            {
                // Runs when the camera's object is destroyed; the texture is released and dropped.
                _rt.Release();
                _rt = null;
            }
        }

        internal void DoPostRender()
        {
            _onPostRender = true;
        }

        protected virtual void OnModelUpdated()
        {
        }

        public class ModelRendererSimpleMono : MonoBehaviour
        {
            private ModelRendererSimple _parent;

            public void Update()
            {
                if (_parent != null)
                {
                    _parent.CheckRenderTexture();
                }
            }

            public void OnDestroy()
            {
                if (_parent != null)
                    _parent.DoDestroy();
            }

            public void OnPostRender()
            {
                if (_parent != null)
                    _parent.DoPostRender();
            }

            public void SetParent(ModelRendererSimple parent)
            {
                _parent = parent;
            }
        }
    }
}
