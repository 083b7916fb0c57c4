/*
 * Sets the intro's completion callback and its background colour lerp callback.
 */
using System;
using UnityEngine;

namespace BelriNex.Unity.Game.Ui.Intro {
    public interface IMainIntroController {
        void SetAction(Action onComplete, Action<float> startBackgroundColorLerp);
    }
}
