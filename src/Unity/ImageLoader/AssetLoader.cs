/*
 * Loads Resources assets by path asynchronously and caches them in two maps, path to asset and
 * asset to path, so cached requests are answered at once. Load either calls the callbacks from the
 * cache or starts a coroutine on the given MonoBehaviour that loads, caches and then calls them.
 * Callback lists are cleared after use. Unload drops both map entries and releases the asset, but
 * only after the canUnload predicate agrees unless forced.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

namespace Unity.ImageLoader
{
    internal class AssetLoader<TObj> : IAssetLoader<TObj> where TObj: UnityEngine.Object
    {        
        private readonly Dictionary<string, TObj> _path2Objs;
        private readonly Dictionary<TObj, string> _objs2Path;
        private readonly MonoBehaviour _coroutiner;
        private readonly Func<string, bool> _canUnload;

        public AssetLoader(MonoBehaviour coroutiner, Func<string, bool> canUnload)
        {            
            _path2Objs = new Dictionary<string, TObj>();
            _objs2Path = new Dictionary<TObj, string>();
            _coroutiner = coroutiner;
            _canUnload = canUnload;
        }

        /// <summary>
        /// Runs callbacks in order, then clears the list so the same callbacks do not run twice.
        /// </summary>
        private static void OnLoad( TObj asset, List<Action<TObj>> callbacks)
        {
            for (int i = 0; i < callbacks.Count; ++i)
	        {
                callbacks[i](asset);
	        }
            callbacks.Clear();
        }

        private System.Collections.IEnumerator LoadAsset(string path, List<Action<TObj>> callbacks)
        {
            // An empty path or null list ends quietly without calling anything.
            if (string.IsNullOrEmpty(path) || callbacks == null)
                yield break;
            TObj asset;
            if (_path2Objs.TryGetValue(path, out asset) && asset != null)
            {
                OnLoad(asset, callbacks);
                yield break;
            }
            var loading = Resources.LoadAsync<TObj>(path);
            yield return loading;
            // A failed load gives null. It is cached and passed to callbacks, and since null
            // entries count as misses, a later Load tries again.
            asset = loading.asset as TObj;

            AddAsset(asset, path);
			OnLoad( asset, callbacks);
        }

        internal void AddAsset( TObj asset, string path )
        {
            _path2Objs[path] = asset;
            // Null assets get only a path entry, because they cannot serve as a dictionary key.
            if( asset!=null)
            {
                _objs2Path[asset] = path;
            }
        }

        public void Load(string path, List<Action<TObj>> callbacks)
        {
            TObj asset;
            if (_path2Objs.TryGetValue(path, out asset) && asset != null)
            {
                OnLoad(asset, callbacks);
            }
            else
            {
                // Without a coroutine host, a cache miss is dropped and the callbacks never run.
                if (_coroutiner != null)
                {
                    _coroutiner.StartCoroutine(LoadAsset(path, callbacks));
                }
            }
        }

        protected virtual void UnloadAsset(TObj obj)
        {
            Resources.UnloadAsset(obj);
        }

        /// <summary>
        /// Unload asset and clear it in lists.
        /// </summary>
        public bool Unload(TObj obj, bool force)
        {
            if (!force)
            {
                // The predicate is asked by the asset's name, not its path.
                if (!_canUnload(obj.name))
                {
                    return false;
                }
            }
            string path;
            if (_objs2Path.TryGetValue(obj, out path))
            {
                _objs2Path.Remove(obj);
                _path2Objs.Remove(path);
            }
            // Released even when the asset was not tracked by this loader.
            UnloadAsset(obj);
            return true;
        }

        internal void Unload(string path, bool force)
        {
            TObj atlas;
            // Missing or null entries are ignored.
            if (_path2Objs.TryGetValue(path, out atlas) && atlas != null)
            {
                Unload(atlas, force);
            }
        }

        public TObj[] LoadedObjs()
        {
            return new TObj[0];
        }
    }
}
