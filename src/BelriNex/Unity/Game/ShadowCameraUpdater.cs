/*
 * Fits this object's camera, used as a shadow camera, over the ground area the main camera sees.
 * Each LateUpdate casts rays through the four viewport corners onto CameraUtils.Plane and takes
 * the x/z bounding box of the hit points. It trims that box to Share.Graphics.BaseShadowRect. Only
 * when the box changes does it publish the box to shaders as _gShadowProjBoundaries and recentre
 * and resize the shadow camera, which keeps its original height.
 */
using UnityEngine;
using Unity.GameEngine;
using Common.Nexus;

namespace BelriNex.Unity.Game {
    [RequireComponent(typeof(Camera))]
    public class ShadowCameraUpdater : MonoBehaviour {

        /// <summary>
        /// The four corners of the main camera's viewport, in viewport coordinates.
        /// </summary>
        private static readonly Vector3[] ViewportPoints = {
                new Vector3(0f, 0f),
                new Vector3(1f, 0f),
                new Vector3(0f, 1f),
                new Vector3(1f, 1f)
            };

        private Camera _shadowCam;
        private Camera _mainCam;
        /// <summary>
        /// Holds minX, minZ, maxX, maxZ in x, y, z and w. It starts as zero, so the first non-zero
        /// box is applied.
        /// </summary>
        private Vector4 _lastProjectionBoundaries;
        private float _shadowCamY;

        public void LateUpdate() {
            // Set up lazily because Camera.main can be missing at first, and until one exists
            // nothing runs. The shadow camera's starting y is captured once here and reused for
            // every later reposition.
            if (_mainCam == null) {
                _mainCam = Camera.main;
                if (_mainCam == null) {
                    return;
                }
                _shadowCam = GetComponent<Camera>();
                _shadowCamY = _shadowCam.transform.position.y;
            }

            // Starts inverted so that the first corner sets both the minimum and the maximum.
            var projection = new Vector4(float.MaxValue, float.MaxValue, float.MinValue, float.MinValue);
            foreach(var viewportPoint in ViewportPoints) {
                var ray = _mainCam.ViewportPointToRay(viewportPoint);
                float d;
                // When the raycast reports no hit, the corner is taken 100 units along its ray
                // instead.
                if(!global::Unity.GameEngine.CameraUtils.Plane.Raycast(ray, out d))
                    d = 100;
                var p = ray.GetPoint(d);

                if(p.x < projection.x) {
                    projection.x = p.x;
                }
                if(p.z < projection.y) {
                    projection.y = p.z;
                }
                if(p.x > projection.z) {
                    projection.z = p.x;
                }
                if(p.z > projection.w) {
                    projection.w = p.z;
                }
            }

            if(Share.Graphics != null) {
                var minBounds = Share.Graphics.BaseShadowRect;
                // Trims only when the rect has a positive max x or max z. For example, box
                // (-50,-40,80,60) with rect (-30,-30,30,30) becomes (-30,-30,30,30).
                if((minBounds.z > 0) || (minBounds.w > 0)) {
                    if(projection.x < minBounds.x)
                        projection.x = minBounds.x;
                    if(projection.y < minBounds.y)
                        projection.y = minBounds.y;
                    if(projection.z > minBounds.z)
                        projection.z = minBounds.z;
                    if(projection.w > minBounds.w)
                        projection.w = minBounds.w;
                }
            }

            // Vector4 inequality in Unity is approximate, so tiny jitter neither rewrites the
            // shader global nor moves the camera.
            if(_lastProjectionBoundaries != projection) {
                _lastProjectionBoundaries = projection;
                Shader.SetGlobalVector("_gShadowProjBoundaries", projection);
                var width = projection.z - projection.x;
                var height = projection.w - projection.y;
                // Example: box (-10,-5,30,15) gives width 40 and height 20, centre x 10 and z 5,
                // orthographicSize 10 and aspect 2.
                _shadowCam.transform.position = new Vector3(projection.x + width / 2, _shadowCamY, projection.y + height / 2);
                _shadowCam.orthographicSize = height / 2;
                _shadowCam.aspect = width / height;
            }
        }
    }
}
