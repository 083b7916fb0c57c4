/*
 * Packs a clan icon's shape, pattern and two colour indices into one int, one byte each, and
 * writes them into an Image colour for display; it also picks a league sprite.
 */
using UnityEngine;
using UnityEngine.UI;

namespace BelriNex.Unity.Game.Ui.Home
{
    public static class ClanIconHelper
    {
        public const int ColorsMax = 15;
        public const int ShapesMax = 9;
        public const int PatternsMax = 16;

        public static int MakeIcon(int shape, int pattern, int color1, int color2)
        {
            // Shape 1, pattern 2 and colours 3 and 4 give 0x01020304; a part that does not fit in
            // a byte overlaps the byte of its neighbour.
            return (shape << 24) | (pattern << 16) | (color1 << 8) | color2;
        }

        public static int Shape(int icon)
        {
            return icon >> 24 & 0xff;
        }

        public static int Pattern(int icon)
        {
            return icon >> 16 & 0xff;
        }

        public static int Color1(int icon)
        {
            return icon >> 8 & 0xff;
        }

        public static int Color2(int icon)
        {
            return icon & 0xff;
        }

        public static void SetImage(Image img, int icon, bool log = false)
        {
            SetImage(img, Shape(icon), Pattern(icon), Color1(icon), Color2(icon), log);
        }

        public static void SetImage(Image img, int shape, int pattern, int color1, int color2, bool log = false)
        {
            if (img != null)
            {
                // Red carries shape*16+pattern, while green and blue scale the colour indices to
                // 0..255, so shape 2 with pattern 3 gives 35 and colour 7 gives 119.
                img.color = new Color32((byte) (shape * 16 + pattern), (byte) (color1 * 255 / ColorsMax), (byte) (color2 * 255 / ColorsMax),
                    255);
            }
        }

        public static void SetLeagueImage(Image img, int league)
        {
            if (league > 0 && img != null)
            {
                var sprites = Share.PrefabLinks.UiLinks.Sprites.ClanLeagueIcons;
                // League 1 maps to the first sprite, and any value above the array length uses the
                // last one.
                league = Mathf.Clamp(league, 1, sprites.Length) - 1;
                img.sprite = sprites[league];
            }
        }
    }
}
