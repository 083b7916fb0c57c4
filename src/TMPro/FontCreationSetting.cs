/*
 * Serializable settings for creating a font asset: source path, sizing, size, padding, packing,
 * atlas size, character set, style, render mode and kerning, most stored as plain ints.
 */
using UnityEngine;


namespace TMPro
{
    [System.Serializable]
    public struct FontCreationSetting
    {
        public string fontSourcePath;
        public int fontSizingMode;
        public int fontSize;
        public int fontPadding;
        public int fontPackingMode;
        public int fontAtlasWidth;
        public int fontAtlasHeight;
        public int fontCharacterSet;
        public int fontStyle;
        public float fontStlyeModifier;
        public int fontRenderMode;
        public bool fontKerning;
    }
}
