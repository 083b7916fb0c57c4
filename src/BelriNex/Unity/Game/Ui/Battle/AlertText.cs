/*
 * Shows a text for a timeout, then fades it out over HideDuration seconds of unscaled time and
 * deactivates. ShowText records the hide time and the canvas group's starting alpha; Update lerps
 * the alpha toward zero once that time has passed.
 */
using JetBrains.Annotations;
using TMPro;
using UnityEngine;

namespace BelriNex.Unity.Game.Ui.Battle {
[RequireComponent(typeof(CanvasGroup))]
public class AlertText : MonoBehaviour {
    private const float HideDuration = 0.3f;
    public TextMeshProUGUI Label;
    private float _normalAlpha;

    private float _hideTime;
    private CanvasGroup _canvas;

    public void ShowText(string text, float timeout) {
        if (_canvas == null) {
            _canvas = GetComponent<CanvasGroup>();
        }

        if (string.IsNullOrEmpty(text)) {
            Hide();
        } else {
            gameObject.SetActive(true);
            _hideTime = Time.unscaledTime + timeout;
            Label.text = text;
            // The first call stores the current alpha as full opacity; later calls restore it,
            // which also cancels a fade in progress.
            if (_normalAlpha == 0) {
                _normalAlpha = _canvas.alpha;
            } else {
                _canvas.alpha = _normalAlpha;
            }
        }
    }

    public void Hide() {
        gameObject.SetActive(false);
        _hideTime = 0;
    }

    public void Update() {
        // A hide time of 0 means idle. With timeout 2, the fade runs from 2 to 2.3 seconds after
        // showing; t 0.5 gives half of the normal alpha.
        if (_hideTime <= 0 || _hideTime >= Time.unscaledTime) {
            return;
        }

        var t = (Time.unscaledTime - _hideTime) / HideDuration;
        if (t >= 1f || _canvas == null) {
            Hide();
        } else {
            _canvas.alpha = Mathf.Lerp(_normalAlpha, 0, t);
        }
    }
}
}
