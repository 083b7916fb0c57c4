/*
 * Binds images from one LoaderData cache to Unity components through an image placer, and ignores
 * asynchronous results that arrive late. PrepareContainer keeps each component's original color in
 * a per-component ContainerLoadingInfo, takes a loading id and hides the component by making it
 * transparent. The load callback passes LoadConditions only if that id is still current, and
 * SetImageForContainer then swaps the image, records usage and restores the color. Unloading
 * resets the id, can wait on the coroutine host, and releases the image through usage counting in
 * CheckImageForUnload.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Unity.ImageLoader
{
    internal class ContainerLoader<TContainer, TImage> : IContainerLoader<TContainer> where TContainer : Component where TImage : Object
    {
        private readonly LoaderData<TImage> _loaderData;

        protected readonly IImagePlacer<TContainer, TImage> Placer;

        /// <summary>
        /// Holds one entry for each component ever prepared; its Color is captured the first time
        /// and reused as the restore color for every later load.
        /// </summary>
        protected readonly Dictionary<TContainer, ContainerLoadingInfo> LoadingInfos;

        private readonly MonoBehaviour _coroutiner;
        
        /// <summary>
        /// When true, one image may be shown by several components at once. Usage is then re-added
        /// even if the component already shows that image, and the image stays on a component while
        /// others still use it.
        /// </summary>
        private readonly bool _multiContainerUsage;
        
        public ContainerLoader(LoaderData<TImage> loaderData, IImagePlacer<TContainer, TImage> placer, MonoBehaviour coroutiner, bool multiContainerUsage = false)
        {
            _loaderData = loaderData;
            Placer = placer;
            _coroutiner = coroutiner;
            _multiContainerUsage = multiContainerUsage;
            LoadingInfos = new Dictionary<TContainer, ContainerLoadingInfo>();
        }

        public void LoadImageForContainer(string resourcesPath, 
            TContainer container, 
            System.Action callback = null,
            bool restoreColor = true, 
            bool useFirstCallback = true,
            bool silent = false)
        {
            if (container == null)
            {
                return;
            }
            
            int loadingId;
            ContainerLoadingInfo loadingInfo;
            Color color;
            // A false result means the same path is already loading for this component and the
            // caller asked to keep the first callback, so nothing new is requested and this
            // callback is never invoked.
            if (!PrepareContainer(container, resourcesPath, useFirstCallback, out loadingId, out loadingInfo, out color))
            {
                return;
            }

            System.Action<TImage> loadCallback = img =>
            {
                // A null component or image, or a newer request having replaced loadingId, skips
                // placement, but the caller's callback still runs.
                if (LoadConditions(container, img, loadingId, loadingInfo, resourcesPath))
                {
                    SetImageForContainer(container, img, silent, restoreColor, color, img, _loaderData);
                }
                if (callback != null)
                {
                    callback.Invoke();
                }
            };

            _loaderData.Load(resourcesPath, loadCallback);
        }

        /// <summary>
        /// Adopts the image the component already shows by registering it with the underlying
        /// loader under path, optionally counting this component as a user; does nothing if the
        /// component shows no image.
        /// </summary>
        public void StoreLoadedImage(TContainer container, string path, bool addUsage)
        {
            var image = Placer.GetImage(container);
            if (image != null)
            {
                if (addUsage)
                {
                    _loaderData.AddUsage(image, container);
                }
                _loaderData.Loader.AddAsset(image, path);
            }
        }
        
        protected bool PrepareContainer(TContainer container, string path,
            bool useFirstCallback,
            out int loadingId, out ContainerLoadingInfo loadingInfo, out Color color)
        {
            // The color is read before the component is first hidden, so later loads do not record
            // transparent as the original color.
            if (!LoadingInfos.TryGetValue(container, out loadingInfo))
            {
                var loadInfo = new ContainerLoadingInfo(Placer.GetColor(container));
                LoadingInfos[container] = loadInfo;
                loadingInfo = loadInfo;
            }
            // On a repeated path with useFirstCallback false, SetNextLoadingId still issues a
            // fresh id but returns false. The code falls through and treats the request as a new
            // load, so the earlier pending callback loses.
            if (!loadingInfo.SetNextLoadingId(path, useFirstCallback, out loadingId))
            {
                if (useFirstCallback)
                {
                    color = ImageManager.Transparent;
                    return false;
                }
            }
            color = loadingInfo.Color;
            
            // Hides the component while loading; SetImageForContainer puts the color back only if
            // it is still this transparent value.
            Placer.SetColor(container, ImageManager.Transparent);
            return true;
        }

        protected bool LoadConditions<T>(TContainer container, T img, int loadingId, ContainerLoadingInfo loadingInfo, string path)
        {
            if (container == null || img == null)
            {
                return false;
            }
            // Ids come from a counter shared by all ContainerLoadingInfo instances, so a mismatch
            // means this component was given a newer request or was reset by an unload.
            return loadingId == loadingInfo.LoadingId;
        }

        protected void SetImageForContainer<T>(TContainer container, TImage img, 
            bool silent, bool restoreColor,
            Color color, T usingImage, IUsages<TImage> usages)
        {
            var oldImage = Placer.GetImage(container);
            if (oldImage != img)
            {
                // The old image goes through a forced, immediate unload, which also resets this
                // component's loading info, so a later request for the same path starts with a
                // fresh id.
                UnloadImageFromContainer(container, 0, true, silent, null);
                Placer.SetImage(container, img);
                
                usages.AddUsage(img, container);
            }
            else if (_multiContainerUsage)
            {
                usages.AddUsage(img, container);
            }

            // Leaves the color alone if anything changed it away from transparent while the load
            // was pending.
            if (restoreColor && Placer.GetColor(container) == ImageManager.Transparent)
            {
                Placer.SetColor(container, color);
            }
        }

        public void UnloadImageFromContainer(TContainer container, float delay, bool forceUnload, bool silent, System.Action callback)
        {
            if (container == null)
            {
                return;
            }
            
            ContainerLoadingInfo loadingInfo;
            if (LoadingInfos.TryGetValue(container, out loadingInfo))
            {
                // Resetting the id makes any pending load callback for this component fail
                // LoadConditions. Setting Unloading lets a delayed unload tell that no newer load
                // has replaced it.
                loadingInfo.ResetLoadingId();
                loadingInfo.Unloading = true;
            }
            
            // Without a coroutine host the delay is ignored and the unload happens at once.
            if (delay > 0 && _coroutiner != null)
            {
                _coroutiner.StartCoroutine(UnloadImageAfterDelay(container, delay, forceUnload, silent, callback));
            }
            else
            {
                DoUnloadImageFromContainer(container, forceUnload, silent, callback);
            }
        }
        
        private IEnumerator UnloadImageAfterDelay(TContainer container, float delay, bool forceUnload, bool silent, System.Action callback)
        {
            yield return new WaitForSeconds(delay);
            if (container != null)
            {
                ContainerLoadingInfo loadingInfo;
                // Runs only if the component still exists and no load has cleared Unloading in the
                // meantime. A new load gets a fresh id and clears the flag, which cancels the
                // delayed unload, and the callback is then not invoked either.
                if (!LoadingInfos.TryGetValue(container, out loadingInfo) || loadingInfo.Unloading)
                {
                    DoUnloadImageFromContainer(container, forceUnload, silent, callback);
                }
            }
        }

        private void DoUnloadImageFromContainer(TContainer container, bool forceUnload, bool silent, System.Action callback)
        {
            var image = Placer.GetImage(container);
            if (image != null)
            {
                // A non-forced unload touches the image only when the component is inactive in the
                // hierarchy; otherwise the image stays and only the flag reset and the callback
                // below run.
                if (forceUnload || !container.gameObject.activeInHierarchy)
                {
                    bool usedInOtherContainers;
                    // False means the image was not tracked as used by this component. A forced
                    // unload then clears and unloads it anyway; otherwise it is left in place,
                    // with a warning unless silent.
                    if (!CheckImageForUnload(image, container, out usedInOtherContainers))
                    {
                        if (forceUnload)
                        {
                            Placer.SetImage(container, null);
                            _loaderData.Unload(image, true);
                        }
                        else if (!silent)
                        {
                            UnityEngine.Debug.LogWarningFormat("found image that doesnt contains in LoaderData, container {0}, img {1}", container.name, image.name);
                        }
                    }
                    else
                    {
                        // In multi-usage mode the image stays on the component while other
                        // components still use it; otherwise the slot is cleared.
                        if (!_multiContainerUsage || !usedInOtherContainers)
                        {
                            Placer.SetImage(container, null);
                        }
                    }
                }
            }

            ContainerLoadingInfo loadingInfo;
            if (LoadingInfos.TryGetValue(container, out loadingInfo))
            {
                loadingInfo.Unloading = false;
            }
            
            // The callback runs on every immediate unload, including when nothing was removed.
            if (callback != null)
            {
                callback.Invoke();
            }
        }

        /// <summary>
        /// Returns whether this component was a recorded user of the image. isUsing reports whether
        /// other users remain, and when none remain the image is unloaded from the cache.
        /// Subclasses override this to send images through a different usage tracker.
        /// </summary>
        protected virtual bool CheckImageForUnload(TImage image, TContainer container, out bool isUsing)
        {
            if (_loaderData.RemoveFromUsages(image, container, out isUsing))
            {
                if (!isUsing)
                {
                    _loaderData.Unload(image, false);
                }
                return true;
            }
            return false;
        }
    }
}
