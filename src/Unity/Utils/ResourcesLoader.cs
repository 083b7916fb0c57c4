/*
 * Loads assets asynchronously from Unity's Resources by a name built from a folder and a short
 * name, caches them by that full name, and hands them to callbacks. Load answers at once from the
 * cache, joins a pending request for the same name, or starts a new Resources.LoadAsync and queues
 * it. Callbacks for queued requests run only when Update is called, either directly or by reading
 * Done. Update moves finished requests into the cache and runs their callbacks in the order they
 * were added. Clear empties the cache and asks Unity to unload unused assets, but leaves pending
 * requests queued.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Unity.Utils
{
    public class ResourcesLoader
    {
        public bool Done
        {
            get
            {
                // Reading Done advances the queue first, so it can fire callbacks before it
                // reports whether anything is still pending.
                Update();
                return _wait.Count == 0;
            }
        }

        private struct ResourcesData
        {
            public string ShortName;
            public string FullName;
            public ResourceRequest Request;
            public List<Action<string, UnityEngine.Object>> OnLoaded;
        }

        private readonly Dictionary<string, UnityEngine.Object> _loaded;
        private readonly List<ResourcesData> _wait;

        public ResourcesLoader()
        {
            _loaded = new Dictionary<string, UnityEngine.Object>(32);
            _wait = new List<ResourcesData>(32);
        }

        public void Load(string path, string prefabName, Action<string, UnityEngine.Object> onLoaded)
        {
            // Example: path "Ui" and name "Button" give "Ui/Button", and a null or empty path uses
            // the name alone. Callbacks always receive the short name.
            string fullName = string.IsNullOrEmpty(path) ? prefabName : path + "/" + prefabName;
            UnityEngine.Object loaded;
            if (_loaded.TryGetValue(fullName, out loaded))
            {
                if (onLoaded != null)
                {
                    onLoaded(prefabName, loaded);
                }
                return;
            }

            for (int i = 0; i < _wait.Count; i++)
            {
                if (_wait[i].FullName == fullName)
                {
                    // A second request for a name already in flight does not start another load.
                    // Its callback is attached to that load unless the same delegate is already
                    // there.
                    if (!_wait[i].OnLoaded.Contains(onLoaded))
                    {
                        _wait[i].OnLoaded.Add(onLoaded);
                    }
                    return;
                }
            }

            // Each pending full name has one request. Its callback list starts with this caller's
            // callback even when that is null, since null entries are skipped at delivery.
            ResourceRequest loadAsync = Resources.LoadAsync<UnityEngine.Object>(fullName);
            List<Action<string, UnityEngine.Object>> onLoadedList = new List<Action<string, UnityEngine.Object>>(8)
            {
                onLoaded
            };

            _wait.Add(new ResourcesData
            {
                ShortName = prefabName,
                FullName = fullName,
                OnLoaded = onLoadedList,
                Request = loadAsync
            });
        }

        public void Clear()
        {
            _loaded.Clear();
            Resources.UnloadUnusedAssets();
        }

        public void Update()
        {
            if (_wait.Count == 0)
            {
                return;
            }

            // The i-- after a removal keeps the index on the entry that slid into the removed
            // slot, so no finished request is skipped in this pass.
            for (int i = 0; i < _wait.Count; i++)
            {
                ResourcesData data = _wait[i];

                if (data.Request.isDone)
                {
                    // Leaves the queue before its callbacks run, so a callback that reads Done does
                    // not handle it a second time.
                    _wait.RemoveAt(i--);

                    // The asset is cached before its callbacks run, so a Load made from inside a
                    // callback for the same name is answered from the cache at once.
                    _loaded.Add(data.FullName, data.Request.asset);

                    if (data.OnLoaded != null)
                    {
                        for (int j = 0; j < data.OnLoaded.Count; j++)
                        {
                            if (data.OnLoaded[j] != null)
                            {
                                data.OnLoaded[j](data.ShortName, data.Request.asset);
                            }
                        }
                    }
                }
            }
        }
    }
}
