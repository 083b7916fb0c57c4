// Stands in for Unity's UnityEngine.ColorUtility (colours written as HTML hex strings).
namespace UnityEngine
{
    public static class ColorUtility
    {
        /// <summary>
        /// "RRGGBB" in upper-case hex, each channel rounded to 0..255.
        /// </summary>
        public static string ToHtmlStringRGB(Color color)
        {
            Color32 c = color;
            return string.Format("{0:X2}{1:X2}{2:X2}", c.r, c.g, c.b);
        }
    }
}
