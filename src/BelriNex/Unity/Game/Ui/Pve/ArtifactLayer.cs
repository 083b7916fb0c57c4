/*
 * Shows how many artifact pieces are collected, with an optional congratulation block. Each time
 * the layer becomes active it records the time and fades the background in. CloseTime uses that
 * time to ignore close requests during the first half second.
 */
namespace BelriNex.Unity.Game.Ui.Pve
{
    using System;
    using System.Collections;
    using global::Unity.GameEngine;
    using global::Unity.Localization;
    using UnityEngine;
    using UnityEngine.UI;

    public class ArtifactLayer : UiLayerBase
    {
        public Image Background;
        public TMPro.TextMeshProUGUI Title;
        public GameObject CongratulationContainer;
        private float _normalAlpha;
        private DateTime _activateTime;

        public void Close()
        {
            this.Scene.Close();
        }

        public void CloseTime() {
            var timeAfterActivate = DateTime.Now - this._activateTime;
            // A close request 0.3 s after activation is ignored; one at 0.6 s closes the scene.
            if (timeAfterActivate > TimeSpan.FromSeconds(0.5)) {
                this.Scene.Close();
            }
        }

        public void UpdateInfo(int collectedPieces, int allPieces, bool showCongratulation)
        {
            if (CongratulationContainer != null) {
                CongratulationContainer.SetActive(showCongratulation);
            }
            // The title is the localized "Artifact.Collected" text filled with the collected and
            // total piece counts.
            this.Title.text = LangUtils.Lang("Artifact.Collected", collectedPieces, allPieces);
        }

        protected override void ActiveChanged(bool value) {
            base.ActiveChanged(value);
            if (value) {
                this._activateTime = DateTime.Now;
                
                this.StartCoroutine(this.TweenBackground());
            }
        }

        private IEnumerator TweenBackground() {
            // The background's own alpha is captured on the first run and kept, so later fades
            // reach the same target after the color was reset. An alpha of 0 is captured again on
            // the next run.
            if (this._normalAlpha <= 0f) {
                this._normalAlpha = Background.color.a;
            }
            Color clr = Background.color;
            var startTime = Time.time;
            while (true) {
                // The fade lasts 0.4 s; at 0.2 s the alpha is half the normal value, and the loop
                // stops once percent reaches 1.
                var percent = (Time.time - startTime) / 0.4f;
                clr.a = Mathf.Lerp(0f, this._normalAlpha, percent);
                Background.color = clr;
                if (percent >= 1f) {
                    break;
                }
                yield return null;
            }
        }
    }
}
