/*
 * Collects asset paths by type into packs through a fluent API. It then loads the packs one after
 * another through ImageManager's per-type loaders and records every path it started, so all of
 * them can be unloaded together. Add calls append to the last pack and PackDone opens a new one.
 * Commit walks the queue: the front pack is removed once one callback per path has fired, and the
 * final callback runs when the queue is empty. The _loading flag makes Commit ignore calls while a
 * walk runs.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Unity.ImageLoader
{
    public class StorageLoader
    {
        /// <summary>
        /// One pack; each list stays null until a path of that type is added.
        /// </summary>
        private class Paths
        {
            public List<string> Sprites;
            public List<string> Textures;
            public List<string> Textures2D;
            public List<string> UnityObjects;

            static int ListSize(List<string> list)
            {
                return list != null ? list.Count : 0;
            }

            public int Count
            {
                // Null lists count as zero. The total is the number of load callbacks
                // LoadNextPathses waits for, and repeated paths count separately.
                get { return ListSize(Sprites) + ListSize(Textures) + ListSize(Textures2D) + ListSize(UnityObjects); }
            }
        }

        /// <summary>
        /// Every path handed to a loader, per asset type; Unload reads it, and it grows with each
        /// Commit.
        /// </summary>
        private readonly Dictionary<Type, List<string>> _loadedImages = new Dictionary<Type, List<string>>();
        private readonly ImageManager _manager;
        private List<Paths> _pathses;
        private bool _loading;

        internal StorageLoader(ImageManager manager)
        {
            _manager = manager;
        }

        /// <summary>
        /// Lazily creates the queue and its first pack, and otherwise returns the last pack, which
        /// all Add calls target.
        /// </summary>
        private Paths Current
        {
            get
            {
                if (_pathses == null) _pathses = new List<Paths>();
                if (_pathses.Count == 0)
                {
                    Paths p = new Paths();
                    _pathses.Add(p);
                    return p;
                }
                return _pathses[_pathses.Count - 1];
            }
        }

        private static void Add(ref List<string> list, string s)
        {
            // Null or empty paths are skipped, so they never add to a pack's Count.
            if (string.IsNullOrEmpty(s)) return;
            if (list == null) list = new List<string>();
            list.Add(s);
        }

        public StorageLoader AddSprite(string s)
        {
            // Passing a field of the returned Paths by ref works because Paths is a class, so a
            // list created by Add is stored back into that pack.
            Add(ref Current.Sprites, s);
            return this;
        }

        public StorageLoader AddTexture2D(string s)
        {
            Add(ref Current.Textures2D, s);
            return this;
        }

        public StorageLoader AddTexture(string s)
        {
            Add(ref Current.Textures, s);
            return this;
        }

        public StorageLoader AddUnityObj(string s)
        {
            Add(ref Current.UnityObjects, s);
            return this;
        }

        public StorageLoader PackDone()
        {
            // Later Add calls go to this new empty pack; empty packs are passed over immediately
            // when loading.
            _pathses.Add(new Paths());
            return this;
        }

        private void Load<T>(List<string> paths, Action<T> callback, LoaderData<T> loaderData) where T : UnityEngine.Object
        {
            if (paths == null) return;
            int i;
            for (i = 0; i < paths.Count; i++)
            {
                // Going through LoaderData.Load means a path that is already loading joins the
                // pending request instead of starting another load.
                loaderData.Load(paths[i], callback);
            }

            List<string> list;
            if (!_loadedImages.TryGetValue(typeof(T), out list))
            {
                list = new List<string>();
                _loadedImages[typeof(T)] = list;
            }
            list.AddRange(paths);
        }

        private void OnLoad(Action callback)
        {
            // The finished pack is always the front one, because LoadNextPathses only loads
            // _pathses[0].
            _pathses.RemoveAt(0);
            LoadNextPathses(callback);
        }

        private void LoadNextPathses(Action callback)
        {
            if (_pathses == null || _pathses.Count == 0)
            {
                // _loading is cleared before the callback runs, so the callback can Commit again.
                _loading = false;
                if (callback != null) callback();
                return;
            }

            var p = _pathses[0];
            // i counts outstanding callbacks and is shared by the four lambdas through the
            // closure. With 2 sprites and 1 texture, i starts at 3, and the third callback brings
            // it to 0 and advances the queue.
            var i = p.Count;
            if (i == 0)
            {
                // An empty pack has no callbacks to wait for, so the walk moves on at once.
                OnLoad(callback);
                return;
            }
            Load(p.Sprites, s =>
            {
                if (--i == 0) OnLoad(callback);
            }, _manager.SpriteLoader);

            Load(p.Textures, s =>
            {
                if (--i == 0) OnLoad(callback);
            }, _manager.TextureLoader);

            Load(p.Textures2D, s =>
            {
                if (--i == 0) OnLoad(callback);
            }, _manager.Texture2DLoader);

            Load(p.UnityObjects, s =>
            {
                if (--i == 0) OnLoad(callback);
            }, _manager.ObjLoader);
        }

        public void Commit(Action callback = null)
        {
            // A Commit during a walk starts nothing, and its callback is never invoked.
            if (_loading) return;
            _loading = true;
            LoadNextPathses(callback);
        }

        void Unload<T>(AssetLoader<T> loader, bool force) where T : UnityEngine.Object
        {
            List<string> l;
            // Asset types that were never loaded have no entry and are skipped.
            if (!_loadedImages.TryGetValue(typeof(T), out l)) return;

            // Unloads by path with force passed through; the recorded paths are kept afterwards.
            for (int i = 0; i < l.Count; i++)
                loader.Unload(l[i], force);
        }

        /// <summary>
        /// Covers the same four loaders that LoadNextPathses uses.
        /// </summary>
        public void Unload(bool force)
        {
            Unload(_manager.SpriteLoader.Loader, force);
            Unload(_manager.TextureLoader.Loader, force);
            Unload(_manager.Texture2DLoader.Loader, force);
            Unload(_manager.ObjLoader.Loader, force);
        }
    }
}
