/*
 * Queues image-load requests for several Unity container types and hands them all to the
 * ImageManager in one Commit, which reports completion through a single callback. Each Add
 * overload picks a per-type queue, records the request's arguments, increments _counter and
 * returns this, so calls can be chained. Commit creates a countdown that starts at _counter and
 * merges it into every queued request's own callback. The user callback runs when that merged
 * callback has been invoked _counter times. Queues are created lazily on the first request of
 * their kind.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Unity.Utils.UiGraphics;

namespace Unity.ImageLoader
{
    public class SyncImageLoader
    {
        /// <summary>
        /// Implements IContainerLoader so it can take requests through the same call a real loader
        /// takes, but it only stores the arguments. Load later replays them in insertion order onto
        /// a real loader.
        /// </summary>
        private class PartialLoader<TContainer> : IContainerLoader<TContainer> where TContainer : Component
        {
            /// <summary>
            /// Holds the arguments of one recorded LoadImageForContainer call, unchanged, so the
            /// replay forwards exactly what the caller passed.
            /// </summary>
            protected struct LoadInfo
            {
                public string Path;
                public TContainer Container;
                public Action Callback;
                public bool RestoreColor;
                public bool UseFirstCallback;
                public bool Silent;
            }

            /// <summary>
            /// Stays null until the first request arrives, and Load treats null as an empty queue.
            /// </summary>
            protected List<LoadInfo> ImagesToLoad;

            public void LoadImageForContainer(string resourcesPath, TContainer container, Action callback, bool restoreColor, bool useFirstCallback, bool silent)
            {
                if (ImagesToLoad == null)
                {
                    ImagesToLoad = new List<LoadInfo>();
                }
                ImagesToLoad.Add(new LoadInfo { Path = resourcesPath, Container = container, Callback = callback, RestoreColor = restoreColor, UseFirstCallback = useFirstCallback, Silent = silent });
            }

            /// <summary>
            /// Returns the other callback when either one is null, so two nulls give null and no
            /// wrapper is allocated. Otherwise the result runs cb1 first, so a request's own
            /// callback fires before the shared countdown.
            /// </summary>
            protected static Action MergeCallbacks(Action cb1, Action cb2)
            {
                if (cb1 == null)
                {
                    return cb2;
                }
                if (cb2 == null)
                {
                    return cb1;
                }
                return () => { cb1(); cb2(); };
            }

            /// <summary>
            /// Each replayed request gets its own merged callback, so the shared callback is
            /// invoked once per request, which is what Commit's count expects.
            /// </summary>
            public virtual void Load(IContainerLoader<TContainer> loader, Action callback)
            {
                if (ImagesToLoad != null)
                {
                    for (int i = 0; i < ImagesToLoad.Count; i++)
                    {
                        var imgInfo = ImagesToLoad[i];
                        loader.LoadImageForContainer(imgInfo.Path, imgInfo.Container, MergeCallbacks(imgInfo.Callback, callback), imgInfo.RestoreColor, imgInfo.UseFirstCallback, imgInfo.Silent);
                    }
                }
            }
        }

        /// <summary>
        /// Adds recording of atlas sprite requests. Only the Image queue uses this type, so only
        /// Image containers can be loaded from an atlas.
        /// </summary>
        private class PartialAtlasLoader<TContainer> : PartialLoader<TContainer>, IAtlasLoader<TContainer>
            where TContainer : Component
        {
            private struct AtlasLoadInfo
            {
                public AtlasStorageParameters AtlasParams;
                public Dictionary<TContainer, string> Containers;
                public Action Callback;
                public bool RestoreColor;
                public bool Silent;
            }

            private List<AtlasLoadInfo> _atlasesToLoad;

            /// <summary>
            /// One call stores a whole dictionary of Image containers and sprite names, and it
            /// counts as a single request.
            /// </summary>
            public void LoadSpritesFromAtlas(AtlasStorageParameters atlasParams, Dictionary<TContainer, string> containers, Action callback = null, bool restoreColor = true, bool silent = false)
            {
                if (_atlasesToLoad == null)
                {
                    _atlasesToLoad = new List<AtlasLoadInfo>();
                }
                _atlasesToLoad.Add(new AtlasLoadInfo { AtlasParams = atlasParams, Containers = containers, Callback = callback, RestoreColor = restoreColor, Silent = silent });
            }

            /// <summary>
            /// Replays the plain image requests first and then the atlas batches, each batch with
            /// one merged callback.
            /// </summary>
            public override void Load(IContainerLoader<TContainer> loader, Action callback)
            {
                base.Load(loader, callback);

                if (_atlasesToLoad != null)
                {
                    for (int i = 0; i < _atlasesToLoad.Count; i++)
                    {
                        // The loader must also implement IAtlasLoader, because the as-cast yields
                        // null for any loader that does not.
                        var atlasInfo = _atlasesToLoad[i];
                        (loader as IAtlasLoader<TContainer>).LoadSpritesFromAtlas(atlasInfo.AtlasParams, atlasInfo.Containers, MergeCallbacks(atlasInfo.Callback, callback), atlasInfo.RestoreColor, atlasInfo.Silent);
                    }
                }
            }
        }

        /// <summary>
        /// A material queue is tied to one texture name, which is supplied at construction and
        /// applied to every request it replays. The RestoreColor value it records is not forwarded.
        /// </summary>
        private class PartialMaterialLoader<TContainer> : PartialLoader<TContainer> where TContainer : Component
        {
            private readonly string _textureName;

            public PartialMaterialLoader(string textureName)
            {
                _textureName = textureName;
            }

            /// <summary>
            /// This method takes an IMaterialLoader, so it does not override the base Load.
            /// Commit's dictionary overload is what reaches it.
            /// </summary>
            public void Load(IMaterialLoader<TContainer> loader, Action callback)
            {
                if (ImagesToLoad != null)
                {
                    for (int i = 0; i < ImagesToLoad.Count; i++)
                    {
                        var imgInfo = ImagesToLoad[i];
                        loader.LoadImageForMaterial(imgInfo.Path, imgInfo.Container, _textureName, MergeCallbacks(imgInfo.Callback, callback), imgInfo.UseFirstCallback, imgInfo.Silent);
                    }
                }
            }
        }

        /// <summary>
        /// Commit passes this one manager both as IContainerLoader and as IMaterialLoader for every
        /// queued container type.
        /// </summary>
        private readonly ImageManager _manager;
        private PartialAtlasLoader<Image> _imageLoader;
        private PartialLoader<RawImage> _rawImageLoader;
        private PartialLoader<Renderer> _rendererLoader;
        private PartialLoader<SpriteRenderer> _spriteRendererLoader;
        private PartialLoader<GraphicWithTextureAndSprite> _graphicsLoader;
        /// <summary>
        /// Keyed by texture name, so requests for different material textures stay in separate
        /// queues.
        /// </summary>
        private Dictionary<string, PartialMaterialLoader<Image>> _imageMaterialLoaders;
        private Dictionary<string, PartialMaterialLoader<MeshRenderer>> _meshRendererMaterialLoaders;
        /// <summary>
        /// Counts Add calls: one for each single request and one for each atlas batch. It must
        /// equal the number of merged callback invocations Commit waits for.
        /// </summary>
        private int _counter;
        private PartialAtlasLoader<Image> ImageLoader
        {
            get { return _imageLoader ?? (_imageLoader = new PartialAtlasLoader<Image>()); }
        }

        internal SyncImageLoader(ImageManager manager)
        {
            _manager = manager;
        }

        /// <summary>
        /// Dispatches on the generic argument, not on the object's runtime type. If TContainer is
        /// inferred as MeshRenderer, the call is not routed to the Renderer queue and throws
        /// ArgumentException.
        /// </summary>
        private IContainerLoader<TContainer> GetLoader<TContainer>() where TContainer : Component
        {
            System.Type contType = typeof(TContainer);
            if (contType == typeof(Image))
            {
                return (IContainerLoader<TContainer>)ImageLoader;
            }
            if (contType == typeof(RawImage))
            {
                return (IContainerLoader<TContainer>)(_rawImageLoader ?? (_rawImageLoader = new PartialLoader<RawImage>()));
            }
            if (contType == typeof(Renderer))
            {
                return (IContainerLoader<TContainer>)(_rendererLoader ?? (_rendererLoader = new PartialLoader<Renderer>()));
            }
            if (contType == typeof(SpriteRenderer))
            {
                return (IContainerLoader<TContainer>)(_spriteRendererLoader ?? (_spriteRendererLoader = new PartialLoader<SpriteRenderer>()));
            }
            if (contType == typeof(GraphicWithTextureAndSprite))
            {
                return (IContainerLoader<TContainer>)(_graphicsLoader ?? (_graphicsLoader = new PartialLoader<GraphicWithTextureAndSprite>()));
            }
            throw new ArgumentException();
        }

        /// <summary>
        /// The dictionary is passed by ref so that a lazily created dictionary is stored back into
        /// the caller's field. A texture name that is already present reuses its queue.
        /// </summary>
        private static IContainerLoader<TContainer> GetMaterialLoader<TContainer>(
            ref Dictionary<string, PartialMaterialLoader<TContainer>> loaders, string textureName)
            where TContainer : Component
        {
            if (loaders == null)
            {
                loaders = new Dictionary<string, PartialMaterialLoader<TContainer>>();
            }

            PartialMaterialLoader<TContainer> partialMaterialLoader;
            if (!loaders.TryGetValue(textureName, out partialMaterialLoader))
            {
                var res = new PartialMaterialLoader<TContainer>(textureName);
                loaders[textureName] = res;
                partialMaterialLoader = res;
            }
            return partialMaterialLoader;
        }

        /// <summary>
        /// Only Image and MeshRenderer support material loading. Any other container type throws
        /// ArgumentException.
        /// </summary>
        private IContainerLoader<TContainer> GetMaterialLoader<TContainer>(string textureName) where TContainer : Component
        {
            System.Type contType = typeof(TContainer);
            if (contType == typeof(Image))
            {
                return (IContainerLoader<TContainer>)GetMaterialLoader<Image>(ref _imageMaterialLoaders, textureName);
            }
            if (contType == typeof(MeshRenderer))
            {
                return (IContainerLoader<TContainer>)GetMaterialLoader<MeshRenderer>(ref _meshRendererMaterialLoaders, textureName);
            }
            throw new ArgumentException();
        }

        /// <summary>
        /// Chaining example: loader.Add(path1, image).Add(path2, rawImage).Commit(done) queues two
        /// requests and sets _counter to 2.
        /// </summary>
        public SyncImageLoader Add<TContainer>(string resourcesPath, TContainer container, Action callback = null,
            bool restoreColor = true, bool useFirstCallback = false, bool silent = false)
            where TContainer : Component
        {
            var loader = GetLoader<TContainer>();
            loader.LoadImageForContainer(resourcesPath, container, callback, restoreColor, useFirstCallback, silent);
            _counter++;
            return this;
        }

        public SyncImageLoader Add(AtlasStorageParameters atlasParams, Dictionary<Image, string> containers, Action callback = null,
            bool restoreColor = true, bool silent = false)
        {
            ImageLoader.LoadSpritesFromAtlas(atlasParams, containers, callback, restoreColor, silent);
            _counter++;
            return this;
        }

        /// <summary>
        /// restoreColor is always recorded as false for material requests.
        /// </summary>
        public SyncImageLoader Add<TContainer>(string resourcesPath, TContainer container, string textureName, Action callback = null,
            bool useFirstCallback = false, bool silent = false)
            where TContainer : Component
        {
            var loader = GetMaterialLoader<TContainer>(textureName);
            loader.LoadImageForContainer(resourcesPath, container, callback, false, useFirstCallback, silent);
            _counter++;
            return this;
        }

        /// <summary>
        /// Skips queues that were never created.
        /// </summary>
        private static void Load<TContainer>(PartialLoader<TContainer> loader, IContainerLoader<TContainer> manager,
            Action onLoad) where TContainer : Component
        {
            if (loader != null)
            {
                loader.Load(manager, onLoad);
            }
        }

        private static void Load<TContainer>(Dictionary<string, PartialMaterialLoader<TContainer>> loaders, IMaterialLoader<TContainer> manager,
            Action onLoad) where TContainer : Component
        {
            if (loaders != null)
            {
                foreach (var partialLoader in loaders)
                {
                    partialLoader.Value.Load(manager, onLoad);
                }
            }
        }

        /// <summary>
        /// With no Add calls the callback runs at once, synchronously, before Commit returns.
        /// </summary>
        public void Commit(Action callback = null)
        {
            if (_counter == 0)
            {
                if (callback != null)
                {
                    callback();
                }
                return;
            }
            // The countdown is a local copy captured by the closure. Example: with three requests,
            // count goes 3, 2, 1, 0, and only the third invocation calls the callback.
            var count = _counter;
            Action minusLocalCallback = () =>
            {
                if (--count == 0)
                {
                    if (callback != null)
                    {
                        callback();
                    }
                }
            };

            // Queues are handed over in a fixed order: Image, RawImage, Renderer, SpriteRenderer,
            // GraphicWithTextureAndSprite, then the Image and MeshRenderer material queues.
            Load(_imageLoader, _manager, minusLocalCallback);
            Load(_rawImageLoader, _manager, minusLocalCallback);
            Load(_rendererLoader, _manager, minusLocalCallback);
            Load(_spriteRendererLoader, _manager, minusLocalCallback);
            Load(_graphicsLoader, _manager, minusLocalCallback);
            Load(_imageMaterialLoaders, _manager, minusLocalCallback);
            Load(_meshRendererMaterialLoaders, _manager, minusLocalCallback);
        }
    }
}
