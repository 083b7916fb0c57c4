/*
 * Light-lerp variant that blends the renderer's material between its own Material field and the
 * target's, with no HD/SD switching. Init runs at Awake or on first use, caches the renderer and
 * gives it its own material instance.
 */
using WELVALIO.Scripts.Params;
using UnityEngine;
using Unity.Utils;

namespace BelriNex.Unity.Game
{
    public class BackgroundMaterialLerp2 : MonoBehaviour, IGlobalLightLerp
    {
        public string LightKey;
        public Material Material;

        private bool _inited;
        private Renderer _renderer;

        public Renderer Renderer
        {
            get
            {
                if (!_inited)
                    Init();

                return _renderer;
            }
        }

        public string GetLightKey()
        {
            return LightKey;
        }

        public void Awake()
        {
            Init();
        }

        public void Lerp(IGlobalLightLerp to, float t)
        {
            if (!_inited)
                Init();

            var target = (BackgroundMaterialLerp2)to;

            // Falls back to the target's renderer when this object has none, and only warns when
            // neither has one.
            var renderer = Renderer == null ? target.Renderer : Renderer;
            if (renderer != null)
            {
                renderer.material.Lerp(Material, target.Material, t);
            }
            else
            {
                Debug.LogWarning("Undefined Renderer at " + gameObject.FullName() + " and " + to, gameObject);
            }
        }

        private void Init()
        {
            if (_inited)
            {
                return;
            }

            _inited = true;
            _renderer = GetComponent<Renderer>();

            if (Renderer != null)
            {
                // Reading Renderer.material makes Unity create a per-renderer copy, so later lerps
                // change only this renderer and not the shared asset.
                var sdMaterial = Renderer.material;
                Renderer.material = sdMaterial;
            }
        }
    }
}
