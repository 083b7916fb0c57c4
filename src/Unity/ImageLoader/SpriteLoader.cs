/*
 * A sprite loader that releases a sprite's underlying texture rather than the sprite object.
 */
namespace Unity.ImageLoader
{
    internal class SpriteLoader : AssetLoader<UnityEngine.Sprite>
    {
        public SpriteLoader(UnityEngine.MonoBehaviour coroutiner, System.Func<string, bool> canUnload)
            : base(coroutiner, canUnload)
        {
        }

        protected override void UnloadAsset(UnityEngine.Sprite sprite)
        {
            // Null sprites are ignored.
            if (sprite != null)
                UnityEngine.Resources.UnloadAsset(sprite.texture);
        }
    }
}
