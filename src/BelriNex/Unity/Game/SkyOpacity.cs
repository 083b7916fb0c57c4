/*
 * Fades the sky material with the main camera's pitch by writing _TotalOpacity on its renderer. It
 * reapplies the value on enable and after each background light blend.
 */
using System;
using UnityEngine;

namespace BelriNex.Unity.Game
{
    [RequireComponent(typeof(Renderer))]
    public class SkyOpacity : BackgroundMaterialLerp
    {
        private Transform _cam;
        private float _lastXAngle;
        private float _lastOpacity;

        public float StartXAngle = 40;
        public float EndXAngle = 20;

        public void Update()
        {
            if (_cam == null) {
                if(Camera.main == null) return;
                _cam = Camera.main.transform;
            }

            // Skips the work unless the pitch moved more than 0.1 degrees, and writes the material
            // only when opacity moves more than 0.001.
            var xAngle = _cam.localRotation.eulerAngles.x;
            if (Math.Abs(xAngle - _lastXAngle) > 0.1f)
            {
                _lastXAngle = xAngle;

                // Opacity is 0 at or below EndXAngle and 1 at or above StartXAngle; with the
                // defaults, 30 degrees gives 0.5.
                var newOpacity = Mathf.Clamp01(Mathf.InverseLerp(EndXAngle, StartXAngle, xAngle));
                if (Math.Abs(_lastOpacity - newOpacity) > 0.001f)
                {
                    Renderer.material.SetFloat("_TotalOpacity", newOpacity);
                    _lastOpacity = newOpacity;
                }
            }
        }

        public void OnEnable()
        {
            RefreshOpacity();
        }


        public override void Lerp(WELVALIO.Scripts.Params.IGlobalLightLerp to, float t)
        {
            base.Lerp(to, t);
            RefreshOpacity();
        }

        private void RefreshOpacity()
        {
            // -1 lies outside 0 to 1, so any computed opacity passes the change check and is
            // written, provided the pitch is more than 0.1 degrees away from 0.
            _lastXAngle = 0;
            _lastOpacity = -1;
            Update();
        }
    }
}
