/*
 * Lazily creates and caches one 1 by 1 fully transparent texture without mipmaps. Unity's null
 * comparison means a destroyed texture is created again on the next call.
 */
using UnityEngine;

namespace Unity.Utils
{
    public static class EmptyTexture
    {
        private static Texture2D _emptyTexture;

        public static Texture2D GetEmptyTexture()
        {
            if (_emptyTexture == null)
            {
                _emptyTexture = new Texture2D(1, 1, TextureFormat.ARGB32, false);
                _emptyTexture.SetPixel(0, 0, new Color(0,0,0,0));
                _emptyTexture.Apply();
            }
            return _emptyTexture;
        }
    }
}
