using UnityEngine;

namespace BelriNex.Unity.Game.Ui
{
    /// <summary>
    /// Tints of the UI shaders: the blue channel off greys an image out, and the red channel of a
    /// gradient colour picks its row of the gradient ramp (see ConfigGraphics.UiGradient*).
    /// </summary>
    public static class ColorUtils
    {
        public static readonly Color ColorNormal = Color.white;
        public static readonly Color ColorInactive = new Color(1f, 1f, 0f, 1f);
        public static readonly Color ColorAnavilable = new Color(1f, 1f, 0f, 0.5f);
        public static readonly Color RampGradientColorBlue1 = new Color(0.015686275f, 1f, 1f, 1f);
        public static readonly Color RampGradientColorBlue2 = new Color(0.047058824f, 1f, 1f, 1f);
    }
}
