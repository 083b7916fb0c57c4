/*
 * Describes a packed sprite atlas as serializable data and cuts Sprites out of an atlas texture
 * that is already loaded. Callers pick a sprite by name or by list index. Both public GetSprite
 * overloads check the atlas and the entry first. The private overload then takes the size cap for
 * the running platform and scales the stored rectangle, pixels-per-unit and borders when the atlas
 * is capped below the size it was authored at.
 */
using System.Collections.Generic;
using System.Diagnostics;
using UnityEngine;

namespace Unity.ImageLoader
{
    [System.Serializable]
    public class AtlasStorageParameters
    {
        [System.Serializable]
        public class SpriteParams
        {
            /// <summary>
            /// Matched by exact string comparison in GetSpriteParams; with duplicate names the
            /// first entry in Sprites wins.
            /// </summary>
            public string Name;

            /// <summary>
            /// X, Y, W and H are the sprite rectangle in pixels of the atlas at InitialMaxSize;
            /// GetSprite multiplies them by the downscale factor.
            /// </summary>
            public float X;
            public float Y;
            public float W;
            public float H;
            
            public Vector2 Pivot;
            public float PixelsPerUnit;
            public Vector4 Borders;
        }
        
        public string Path;
        public string Name;
        /// <summary>
        /// The size the sprite coordinates were authored against; each platform cap below is
        /// compared to it to derive the scale factor.
        /// </summary>
        public int InitialMaxSize;
        public int WebMaxSize;
        public int WebGlMaxSize;
        public int StandaloneMaxSize;
        public int AndroidMaxSize;
        public int IosMaxSize;

        public uint Extrude;
        public SpriteMeshType Type;

        public List<SpriteParams> Sprites = new List<SpriteParams>();

        /// <summary>
        /// Linear scan returning the first entry whose Name matches, or null when none does.
        /// </summary>
        private SpriteParams GetSpriteParams(string spriteName)
        {
            foreach (var spriteParams in Sprites)
            {
                if (spriteParams.Name == spriteName)
                {
                    return spriteParams;
                }
            }
            return null;
        }

        /// <summary>
        /// The scale factor k is 1 when the platform cap exceeds InitialMaxSize, otherwise the cap
        /// divided by InitialMaxSize. Example: InitialMaxSize 2048 and AndroidMaxSize 1024 give k =
        /// 0.5, so a sprite at X 100, W 64 with 100 pixels per unit becomes X 50, W 32 at 50 pixels
        /// per unit and keeps its world size. Equal sizes also give k = 1, through the division.
        /// </summary>
        private static Sprite GetSprite(AtlasStorageParameters atlasParams, Texture2D atlas, SpriteParams spriteParams, string name)
        {
            int maxSize;
            switch (Application.platform)
            {
                case RuntimePlatform.IPhonePlayer:
                    maxSize = atlasParams.IosMaxSize;
                    break;
                case RuntimePlatform.Android:
                    maxSize = atlasParams.AndroidMaxSize;
                    break;
                case RuntimePlatform.WebGLPlayer:
                    maxSize = atlasParams.WebGlMaxSize;
                    break;
                case RuntimePlatform.OSXPlayer:
                case RuntimePlatform.WindowsPlayer:
                case RuntimePlatform.LinuxPlayer:
                    maxSize = atlasParams.StandaloneMaxSize;
                    break;
                default:
                    // Any platform not listed, editor players included, logs an error and falls
                    // back to a cap of 32, which scales sprites down whenever InitialMaxSize is
                    // larger.
                    UnityEngine.Debug.LogErrorFormat("Unexpected platform {0}", Application.platform);
                    maxSize = 32;
                    break;
            }

            Rect rect;
            float k;
            if (maxSize > atlasParams.InitialMaxSize)
            {
                k = 1f;
                rect = new Rect(spriteParams.X, spriteParams.Y, spriteParams.W, spriteParams.H);
            }
            else
            {
                k = (float)maxSize / atlasParams.InitialMaxSize;
                rect = new Rect(spriteParams.X * k, spriteParams.Y * k, spriteParams.W * k, spriteParams.H * k);
            }

            // Borders are scaled by the same k so nine-slice insets stay aligned with the scaled
            // rectangle; extrude and mesh type come from the atlas, not the sprite.
            var sprite = Sprite.Create(atlas, rect, spriteParams.Pivot, spriteParams.PixelsPerUnit * k, atlasParams.Extrude, atlasParams.Type, spriteParams.Borders * k);
            sprite.name = name;
            return sprite;
        }
        
        /// <summary>
        /// Returns null with a warning when the atlas texture is null or the name has no entry; the
        /// created sprite is named after spriteName.
        /// </summary>
        public static Sprite GetSprite(AtlasStorageParameters atlasParams, Texture2D atlas, string spriteName)
        {
            if (atlas == null)
            {
                UnityEngine.Debug.LogWarningFormat("Atlas is not loaded, path {0}", atlasParams.Path);
                return null;
            }
            var spriteParams = atlasParams.GetSpriteParams(spriteName);
            if (spriteParams == null)
            {
                UnityEngine.Debug.LogWarningFormat("Sprite {0} was not found in atlas {1}", spriteName, atlas.name);
                return null;
            }
            return GetSprite(atlasParams, atlas, spriteParams, spriteName);
        }

        /// <summary>
        /// Looks the sprite up by its position in Sprites and names it with the index as decimal
        /// text, so id 3 yields a sprite named "3". A null list, or an id at or past Count, returns
        /// null with a warning.
        /// </summary>
        public static Sprite GetSprite(AtlasStorageParameters atlasParams, Texture2D atlas, int spriteId)
        {
            if (atlas == null)
            {
                UnityEngine.Debug.LogWarningFormat("Atlas is not loaded, path {0}", atlasParams.Path);
                return null;
            }
            if (atlasParams.Sprites == null || atlasParams.Sprites.Count <= spriteId)
            {
                UnityEngine.Debug.LogWarningFormat("Atlas {0} doesnt have enough sprites, received sprite id {1}", atlas.name, spriteId);
                return null;
            }
            var spriteParams = atlasParams.Sprites[spriteId];
            var spriteName = spriteId.ToString();
            return GetSprite(atlasParams, atlas, spriteParams, spriteName);
        }
    }
}
