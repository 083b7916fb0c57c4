/*
 * Plays a one-shot tween on an icon: after Delay seconds it scales the transform and moves its
 * local Y over Duration. A coroutine updates both tweens each frame until neither is running.
 * Create attaches or reuses the component, and Restart or OnEnable start playback only when
 * Share.Client exists and no tutorial is running.
 */
using BelriNex.Client;
using BelriNex.Unity.Game.Ui;
using UnityEngine;
using BelriNex.Unity.Game.Ui.Common;

namespace BelriNex.Unity.Game {
    public class BuildingIconAnim : MonoBehaviour {
        public float TargetYOffset;
        public float TargetScale;
        public bool RestartOnEnable;

        public float Duration = .5f;
        public float Delay = .4f;
        private ScaleTween _scaleTween;
        private PositionYTween _positionTween;

        /// <summary>
        /// The arguments are applied only when the component is added here; an existing component
        /// keeps its own settings.
        /// </summary>
        public static BuildingIconAnim Create(GameObject obj, float targetScale, float targetYOffset, float duration, float delay,
            bool restartOnEnable) {
            var a = obj.GetComponent<BuildingIconAnim>();
            if (a == null) {
                a = obj.AddComponent<BuildingIconAnim>();
                a.TargetScale = targetScale;
                a.TargetYOffset = targetYOffset;
                a.RestartOnEnable = restartOnEnable;
                a.Duration = duration;
                a.Delay = delay;
            }
            if (Share.Client != null && !QuestsUtils.InTutorial()) {
                a.Restart();
            }
            return a;
        }

        public void OnEnable() {
            if (RestartOnEnable && Share.Client != null && !QuestsUtils.InTutorial()) {
                Restart();
            }
        }

        private System.Collections.IEnumerator RunTweensRoutine(float delay) {
            if (delay > 0f) {
                yield return new WaitForSeconds(delay);
            }

            // Both tweens are built on the first run from the current scale x and local Y, and
            // every later run reuses those endpoints.
            if (_scaleTween == null) {
                _scaleTween = new ScaleTween(transform, transform.localScale.x, TargetScale);
            }
            _scaleTween.Reset();
            _scaleTween.Start(Duration);

            if (_positionTween == null) {
                var t = transform.localPosition.y;
                _positionTween = new PositionYTween(transform, t, t + TargetYOffset);
            }
            _positionTween.Reset();
            _positionTween.Start(Duration);

            while (_scaleTween.Running || _positionTween.Running) {
                _scaleTween.Update();
                _positionTween.Update();
                yield return null;
            }
        }

        /// <summary>
        /// StopAllCoroutines ends any run in progress before a new one starts. An inactive object
        /// is skipped because Unity cannot start coroutines on it.
        /// </summary>
        public void Restart() {
            if (gameObject.activeInHierarchy) {
                StopAllCoroutines();
                StartCoroutine(RunTweensRoutine(Delay));
            }
        }
    }
}
