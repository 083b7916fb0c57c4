/*
 * Wraps an AssetLoader for one asset type and adds two pieces of bookkeeping. The first is a
 * callback list per path, which merges repeated requests for the same path into one load. The
 * second is a usage map from each loaded asset to the components displaying it. Load adds the
 * caller's callback to the path's list and starts the loader only when the list was empty.
 * UnloadUnused and RemoveFromUsages use the usage map to decide when an asset is released.
 * LoaderLinkedData gives images inside a larger atlas asset the same usage contract, mapping each
 * image to its atlas and counting usages on the atlas's LoaderData.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Unity.ImageLoader
{
    internal class LoaderData<T> : IUsages<T> where T : UnityEngine.Object
    {
        public readonly AssetLoader<T> Loader;
        /// <summary>
        /// Maps each asset to the set of components showing it; the HashSet counts a container only
        /// once per asset.
        /// </summary>
        private readonly Dictionary<T, HashSet<Component>> _usages;
        /// <summary>
        /// The same list instance is handed to Loader.Load, so callbacks appended while a load is
        /// pending land in the list the loader was given.
        /// </summary>
        public readonly Dictionary<string, List<Action<T>>> Callbacks; 

        public LoaderData(AssetLoader<T> loader)
        {
            Loader = loader;
            _usages = new Dictionary<T, HashSet<Component>>();
            Callbacks = new Dictionary<string, List<Action<T>>>();
        }

        public LoaderData(MonoBehaviour coroutiner, Func<string, bool> canUnload)
        {
            Loader = new AssetLoader<T>(coroutiner, canUnload);
            _usages = new Dictionary<T, HashSet<Component>>();
            Callbacks = new Dictionary<string, List<Action<T>>>();
        }

        /// <summary>
        /// Returns true only when a non-empty list already exists for the path. Otherwise it reuses
        /// the existing empty list or stores a new one, and returns false. A non-empty list is what
        /// marks a load as in progress.
        /// </summary>
        public bool GetCallbacks(string path, out List<Action<T>> callbacks)
        {

            if (Callbacks.TryGetValue(path, out callbacks)) return callbacks.Count > 0;
            callbacks = new List<Action<T>>();
            Callbacks[path] = callbacks;
            return false;
        }

        public void Load(string path, Action<T> callback)
        {
            List<Action<T>> callbacks;
            var inProgress = GetCallbacks(path, out callbacks);

            // Two calls for the same path: the first finds no list, adds cb1 and starts the load;
            // the second sees a count of 1 and only appends cb2. The callback is added before
            // Loader.Load, so the list the loader receives already contains it.
            callbacks.Add(callback);
            if (!inProgress)
                Loader.Load(path, callbacks);
        }

        public void Unload(T asset,bool force=false)
        {
            // The usage entry is dropped only when the loader reports that it unloaded the asset;
            // a refused unload keeps the asset tracked.
            if (!Loader.Unload(asset, force)) return;
            _usages.Remove(asset);
        }

        public void UnloadUnused()
        {
            List<T> images = null;
            foreach (var kv in _usages)
            {
                // Destroyed components compare equal to null under Unity's overloaded ==. An asset
                // is therefore unused when its set is null, empty (All is true on an empty set) or
                // holds only destroyed containers.
                if (kv.Value != null && !kv.Value.All(e => e == null)) continue;
                if (images == null) images = new List<T>();
                images.Add(kv.Key);
            }

            // Keys are collected first because Unload removes entries from _usages, and changing
            // the dictionary during the foreach would throw.
            if (images == null) return;

            for (int i = 0; i < images.Count; i++)
                Unload(images[i]);
        }

        public void AddUsage<TContainer>(T image, TContainer container) where TContainer : Component
        {
            HashSet<Component> list;
            if (!_usages.TryGetValue(image, out list))
            {
                list = new HashSet<Component>();
                _usages[image] = list;
            }
            list.Add(container);
        }

        /// <summary>
        /// Returns true only when the container was in the asset's set; isUsing then says whether
        /// other containers remain. For example, removing A from {A, B} returns true with isUsing
        /// true.
        /// </summary>
        public bool RemoveFromUsages<TContainer>(T image, TContainer container, out bool isUsing) where TContainer : Component
        {
            HashSet<Component> list;
            if (_usages.TryGetValue(image, out list) && list.Remove(container))
            {
                isUsing = list.Count > 0;
                return true;
            }
            isUsing = false;
            return false;
        }
    }

    internal class LoaderLinkedData<TAtlas,TImage> : IUsages<TImage>
        where TAtlas : UnityEngine.Object
        where TImage : UnityEngine.Object
    {
        private readonly LoaderData<TAtlas> _loaderData;
        /// <summary>
        /// Maps each image to the atlas asset it was taken from; AddUsage, RemoveFromUsages and
        /// Unload all go through this map.
        /// </summary>
        private readonly Dictionary<TImage, TAtlas> _links;

        public LoaderLinkedData(LoaderData<TAtlas> loaderData)
        {
            _loaderData = loaderData;
            _links = new Dictionary<TImage, TAtlas>();
        }

        public bool GetCallbacks(string path, out List<Action<TAtlas>> callbacks)
        {
            return _loaderData.GetCallbacks(path, out callbacks);
        }

        public void AddUsage<TContainer>(TImage image, TContainer container) where TContainer : Component
        {
            TAtlas atlas;
            if (_links.TryGetValue(image, out atlas))
            {
                _loaderData.AddUsage(atlas, container);
            }
            else
            {
                Debug.LogWarningFormat("image {0} of container has no connections with any atlas", image.name, container.name);
            }
        }

        public bool RemoveFromUsages<TContainer>(TImage image, TContainer container, out bool isUsing) where TContainer : Component
        {
            TAtlas atlas;
            if (_links.TryGetValue(image, out atlas))
            {
                // The image's link is dropped before the usage is counted, so a later AddUsage for
                // this image finds no atlas until AddLink is called again.
                _links.Remove(image);
                var ret = _loaderData.RemoveFromUsages(atlas, container, out isUsing);
                // isUsing is also false when the container was not found, so in that case the
                // atlas is unloaded too.
                if (!isUsing)
                {
                    _loaderData.Unload(atlas);
                }
                return ret;
            }
            isUsing = false;
            return false;
        }
        public void AddLink(TImage img, TAtlas atlas)
        {
            _links[img] = atlas;
        }

        public bool ContainsLink(TImage img)
        {
            return _links.ContainsKey(img);
        }

        /// <summary>
        /// Unlike LoaderData.Load, this neither checks nor registers callbacks; the given list goes
        /// straight to the loader.
        /// </summary>
        public void Load(string path, List<Action<TAtlas>> callbacks)
        {
            _loaderData.Loader.Load(path, callbacks);
        }

        /// <summary>
        /// Unloads the whole atlas behind the image, not the image alone, and keeps the link.
        /// </summary>
        public void Unload(TImage img)
        {
            TAtlas atlas;
            if (_links.TryGetValue(img, out atlas))
            {
                _loaderData.Unload(atlas);
            }
            else
            {
                Debug.LogWarningFormat("cant find atlas of sprite {0} for unload", img.name);
            }
        }
    }
}
