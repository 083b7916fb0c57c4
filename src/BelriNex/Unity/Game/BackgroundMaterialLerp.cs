/*
 * Light-lerp component that switches a renderer between its HD shared material and an optional SD
 * material, and blends between the chosen materials of two instances. Init captures the shared
 * material once as the HD one, picks SD when HD is off and SD is set, and assigns it to the
 * renderer; the accessors call Init on demand. Only with SdMaterial set does Start subscribe to HD
 * changes, and each change forces Init to run again.
 */
using WELVALIO.Scripts.Params;
using Unity.Utils;
using UnityEngine;

namespace BelriNex.Unity.Game
{
    [RequireComponent(typeof(Renderer))]
    public class BackgroundMaterialLerp : MonoBehaviour, IGlobalLightLerp
    {
        public string LightKey;
        public Material SdMaterial;

        private Renderer _renderer;
        private Material _hdMaterial;
        private Material _originalMaterial;
        private bool _inited;

        public Renderer Renderer
        {
            get
            {
                if (!_inited)
                    Init();

                return _renderer;
            }
        }

        public Material OriginalMaterial
        {
            get
            {
                if (!_inited)
                    Init();

                return _originalMaterial;
            }
        }

        public string GetLightKey()
        { 
            return LightKey;
        }

        public virtual void Lerp(IGlobalLightLerp to, float t)
        {
            // The cast throws InvalidCastException if the target is another IGlobalLightLerp type,
            // because pairs are matched only by light key.
            var target = (BackgroundMaterialLerp)to;

            // The factor t runs from this instance's chosen material at 0 to the target's at 1,
            // written into this renderer's own material.
            Renderer.material.Lerp(OriginalMaterial, target.OriginalMaterial, t);
        }

        public void Start()
        {
            if (SdMaterial != null)
            {
                HdManager.HdChanged += OnHdChanged;

                if (!HdManager.Hd)
                {
                    // sd switch
                    Init();
                }
            }
        }

        public void OnDestroy()
        {
            if (SdMaterial != null)
            {
                HdManager.HdChanged -= OnHdChanged;
            }
        }

        private void OnHdChanged(bool hd, bool manual)
        {
            _inited = false;
            Init();
        }

        private void Init()
        {
            if (_inited)
            {
                return;
            }
            
            _inited = true;
            _renderer = GetComponent<Renderer>();

            // Captured only once, because after the SD material is assigned the shared material
            // would no longer be the HD one.
            if (_hdMaterial == null)
            {
                _hdMaterial = _renderer.sharedMaterial;
            }

            _originalMaterial = HdManager.Hd || SdMaterial == null ? _hdMaterial : SdMaterial;
            Renderer.material = _originalMaterial;
        }
    }
}
