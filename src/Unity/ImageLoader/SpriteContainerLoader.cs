/*
 * Extends the generic loader for sprite components so that sprites can also be cut from a shared
 * atlas texture. Atlas sprites are linked to their texture and counted as users of the atlas
 * rather than of the sprite cache. The unload check sends linked sprites back through that atlas
 * tracker.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Unity.ImageLoader
{
    internal class SpriteContainerLoader<TContainer> : ContainerLoader<TContainer, Sprite> 
        where TContainer : Component
    {
        /// <summary>
        /// Wraps the 2D texture cache and tracks which sprites were created from which atlas.
        /// </summary>
        private readonly LoaderLinkedData<Texture2D, Sprite> _atlasLoaderData;
        
        public SpriteContainerLoader(LoaderData<Sprite> loaderData, LoaderData<Texture2D> atlasLoaderData, 
            IImagePlacer<TContainer, Sprite> placer, MonoBehaviour coroutiner) : 
            base(loaderData, placer, coroutiner)
        {
            _atlasLoaderData = new LoaderLinkedData<Texture2D, Sprite>(atlasLoaderData);
        }

        public void LoadSpritesFromAtlas(AtlasStorageParameters atlasParams, 
            Dictionary<TContainer, string> containers, System.Action callback, 
            bool restoreColor, bool silent)
        {
            List<System.Action<Texture2D>> actions;
            // actions is the callback list this call appends to; when hasLoading is true, no new
            // load is started below.
            var hasLoading = _atlasLoaderData.GetCallbacks(atlasParams.Path, out actions);
            foreach (var pair in containers)
            {
                var container = pair.Key;
                int loadingId;
                ContainerLoadingInfo loadingInfo;
                Color color;
                // useFirstCallback is false, so each container always gets a fresh id, and a newer
                // atlas request for it replaces this one.
                if (!PrepareContainer(container, atlasParams.Path, false, out loadingId, out loadingInfo, out color))
                {
                    continue;
                }
                var spriteName = pair.Value;

                System.Action<Texture2D> action = atlas =>
                {
                    if (LoadConditions(container, atlas, loadingId, loadingInfo, atlasParams.Path))
                    {
                        // Usage is recorded against the atlas through _atlasLoaderData, and the
                        // sprite is linked so that unloads can find its atlas.
                        var sprite = AtlasStorageParameters.GetSprite(atlasParams, atlas, spriteName);
                        _atlasLoaderData.AddLink(sprite, atlas);
                        SetImageForContainer(container, sprite, 
                            silent, restoreColor, 
                            color, atlas, _atlasLoaderData);
                    }
                    if (callback != null)
                    {
                        callback.Invoke();
                    }
                };

                actions.Add(action);
            }
            if (!hasLoading)
            {
                _atlasLoaderData.Load(atlasParams.Path, actions);
            }
        }

        /// <summary>
        /// Linked sprites only have this container's usage removed from the atlas tracker; unlike
        /// the base check, no unload is called here when usage drops to zero.
        /// </summary>
        protected override bool CheckImageForUnload(Sprite image, TContainer container, out bool isUsing)
        {
            if (_atlasLoaderData.ContainsLink(image))
            {
                return _atlasLoaderData.RemoveFromUsages(image, container, out isUsing);
            }
            return base.CheckImageForUnload(image, container, out isUsing);
        }
    }
}
