/*
 * Shakes the 3D camera at the end of the frame in which this object starts or is enabled again.
 * Unity calls OnEnable before Start, so _inited stops the first activation from shaking twice.
 */
using UnityEngine;
using System.Collections;
using Unity.Utils;

namespace BelriNex.Unity.Game.Components.Battle {
    public class ShakeCameraOnEnable : MonoBehaviour {
        private bool _inited;

        public void Play() {
            if (Share.Graphics != null && Share.Graphics.Camera3D != null) {
                StartCoroutine(DelayedShake());
            }
        }

        public void Start() {
            _inited = true;
            Play();
        }

        public void OnEnable() {
            if (_inited) {
                Play();
            }
        }

        private IEnumerator DelayedShake() {
            // After waiting, the shake happens only if the object is still active and the camera
            // still exists.
            yield return new WaitForEndOfFrame();

            if (gameObject.activeSelf && Share.Graphics != null && Share.Graphics.Camera3D != null) {
                Share.Graphics.Camera3D.Shake();
            }
        }
    }
}
