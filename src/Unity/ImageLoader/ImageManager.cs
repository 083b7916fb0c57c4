/*
 * Gives one entry point for loading and unloading images into UI and renderer components, and
 * hands each component type to its own ContainerLoader. Four caches are built, for sprites, 2D
 * textures, textures and generic objects, all sharing the coroutine host and the canUnload
 * predicate. Image and SpriteRenderer share the sprite cache, RawImage uses the 2D texture cache
 * that Image atlases also use, and Renderer and every material loader share the texture cache.
 * Material loaders are created lazily, one per texture property name, so one component can hold
 * separate loads for different properties.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Unity.Utils.UiGraphics;
using UnityEngine;
using UnityEngine.UI;
using Object = UnityEngine.Object;

namespace Unity.ImageLoader
{
    public class ImageManager : 
        IAtlasLoader<Image>, IContainerUnloader<Image>,
        IContainerUnloader<RawImage>, IContainerLoader<RawImage>,
        IContainerUnloader<Renderer>, IContainerLoader<Renderer>,
        IContainerUnloader<SpriteRenderer>, IContainerLoader<SpriteRenderer>,
        IContainerUnloader<GraphicWithTextureAndSprite>, IContainerLoader<GraphicWithTextureAndSprite>,
        IMaterialUnloader<Image>, IMaterialLoader<Image>,
        IMaterialUnloader<MeshRenderer>, IMaterialLoader<MeshRenderer>,
        IContainerLoader<Image>
    {        
        internal readonly LoaderData<Sprite> SpriteLoader;
        internal readonly LoaderData<Texture2D> Texture2DLoader;
        internal readonly LoaderData<Texture> TextureLoader;
        internal readonly LoaderData<Object> ObjLoader;

        /// <summary>
        /// Fully transparent black, used as a marker: loaders set a component to it while an image
        /// is pending and restore the saved color only if the component still has it.
        /// </summary>
        internal static readonly Color Transparent = new Color(0,0,0,0);

        private readonly MonoBehaviour _coroutiner;
        
        private readonly SpriteContainerLoader<Image> _imageLoader;

        private readonly ContainerLoader<RawImage, Texture2D> _rawImageLoader;

        private readonly ContainerLoader<Renderer, Texture> _rendererLoader;

        private readonly ContainerLoader<SpriteRenderer, Sprite> _spriteRendererLoader;

        private readonly ContainerLoader<GraphicWithTextureAndSprite, Object> _graphicsLoader;
        
        /// <summary>
        /// Keyed by texture property name; each loader has its own per-component loading state and
        /// is built in multi-usage mode.
        /// </summary>
        private readonly Dictionary<string, ContainerLoader<Image, Texture>> _imageMaterialLoaders; 
        
        private readonly Dictionary<string, ContainerLoader<MeshRenderer, Texture>> _meshRendererMaterialLoaders; 

        /// <summary>
        /// Created on first access through the StorageLoader property, which passes this manager to
        /// it.
        /// </summary>
        private StorageLoader _storageLoader;

        public StorageLoader StorageLoader
        {
            get { return _storageLoader ?? (_storageLoader = new StorageLoader(this)); }
        }
        
        /// <summary>
        /// canUnload is handed to every cache; the sprite cache wraps it in a SpriteLoader, while
        /// the others take it directly.
        /// </summary>
        public ImageManager(MonoBehaviour coroutiner, System.Func<string, bool> canUnload)
        {
            _coroutiner = coroutiner;
            
            SpriteLoader = new LoaderData<Sprite>(new SpriteLoader(coroutiner, canUnload));
            Texture2DLoader = new LoaderData<Texture2D>(coroutiner, canUnload);
            
            // Image loads single sprites from the sprite cache and atlas sprites from the 2D
            // texture cache, so atlases and RawImage textures share one cache.
            _imageLoader = new SpriteContainerLoader<Image>(SpriteLoader, Texture2DLoader, new ImagePlacer(), coroutiner);

            _rawImageLoader = new ContainerLoader<RawImage, Texture2D>(Texture2DLoader, new RawImagePlacer(), coroutiner);

            TextureLoader = new LoaderData<Texture>(coroutiner, canUnload);
            
            _rendererLoader = new ContainerLoader<Renderer, Texture>(TextureLoader, new RendererPlacer(), coroutiner);

            _spriteRendererLoader = new ContainerLoader<SpriteRenderer, Sprite>(SpriteLoader, new SpriteRendererPlacer(), coroutiner);
            
            ObjLoader = new LoaderData<Object>(coroutiner, canUnload);
            _graphicsLoader = new ContainerLoader<GraphicWithTextureAndSprite, Object>(ObjLoader, new GraphicPlacer(), coroutiner);
            
            _imageMaterialLoaders = new Dictionary<string, ContainerLoader<Image, Texture>>();
            _meshRendererMaterialLoaders = new Dictionary<string, ContainerLoader<MeshRenderer, Texture>>();
        }

        /// <summary>
        /// Each call builds a new SyncImageLoader over this manager; nothing is kept.
        /// </summary>
        public SyncImageLoader GetSyncLoader()
        {
            return new SyncImageLoader(this);
        }

        /// <summary>
        /// Releases unused entries from each cache in turn; with unloadStorage true, the storage
        /// loader is created first if needed and then unloaded.
        /// </summary>
        public void UnloadUnusedImages(bool unloadStorage)
        {
            SpriteLoader.UnloadUnused();
            Texture2DLoader.UnloadUnused();
            TextureLoader.UnloadUnused();
            ObjLoader.UnloadUnused();
            if (unloadStorage)
            {
                StorageLoader.Unload(false);
            }
        }

        /// <summary>
        /// useFirstCallback defaults to false here, unlike in ContainerLoader, so a repeated
        /// request for the same path replaces the earlier pending one.
        /// </summary>
        public void LoadImageForContainer(string resourcesPath, Image container, 
            Action callback = null, bool restoreColor = true, 
            bool useFirstCallback = false, bool silent = false)
        {
            _imageLoader.LoadImageForContainer(resourcesPath, container, callback, restoreColor, useFirstCallback, silent);
        }

        /// <summary>
        /// The default delay of one second lets a quick reload of the same component cancel the
        /// unload before it runs.
        /// </summary>
        public void UnloadImageFromContainer(Image container, float delay = 1f, bool forceUnload = false, bool silent = false, Action callback = null)
        {
            _imageLoader.UnloadImageFromContainer(container, delay, forceUnload, silent, callback);
        }
        
        /// <summary>
        /// Each Image in containers gets the sprite named by its value, all cut from the one atlas
        /// texture at atlasParams.Path; callback is invoked from each container's action.
        /// </summary>
        public void LoadSpritesFromAtlas(AtlasStorageParameters atlasParams, Dictionary<Image, string> containers, System.Action callback = null, bool restoreColor = true, bool silent = false)
        {
            _imageLoader.LoadSpritesFromAtlas(atlasParams, containers, callback, restoreColor, silent);
        }

        public void LoadImageForContainer(string resourcesPath, RawImage container, 
            System.Action callback = null, bool restoreColor = true, 
            bool useFirstCallback = false, bool silent = false)
        {
            _rawImageLoader.LoadImageForContainer(resourcesPath, container, callback, restoreColor, useFirstCallback, silent);
        }

        public void UnloadImageFromContainer(RawImage container, float delay = 1f, bool forceUnload = false, bool silent = false, Action callback = null)
        {
            _rawImageLoader.UnloadImageFromContainer(container, delay, forceUnload, silent, callback);
        }

        /// <summary>
        /// Registers the texture a RawImage already shows with the 2D texture cache under path;
        /// addUsage also records this component as a user.
        /// </summary>
        public void StoreLoadedImage(RawImage image, string path, bool addUsage)
        {
            _rawImageLoader.StoreLoadedImage(image, path, addUsage);
        }

        public void StoreLoadedImage(Image image, string path, bool addUsage)
        {
            _imageLoader.StoreLoadedImage(image, path, addUsage);
        }

        public void LoadImageForContainer(string resourcesPath, Renderer container, 
            System.Action callback = null, bool restoreColor = true, 
            bool useFirstCallback = false, bool silent = false)
        {
            _rendererLoader.LoadImageForContainer(resourcesPath, container, callback, restoreColor, useFirstCallback, silent);
        }

        public void UnloadImageFromContainer(Renderer container, float delay = 1f, bool forceUnload = false, bool silent = false, Action callback = null)
        {
            _rendererLoader.UnloadImageFromContainer(container, delay, forceUnload, silent, callback);
        }

        public void StoreLoadedImage(Renderer renderer, string path, bool addUsage)
        {
            _rendererLoader.StoreLoadedImage(renderer, path, addUsage);
        }
        
        public void LoadImageForContainer(string resourcesPath, SpriteRenderer container, 
            System.Action callback = null, bool restoreColor = true, 
            bool useFirstCallback = false, bool silent = false)
        {
            _spriteRendererLoader.LoadImageForContainer(resourcesPath, container, callback, restoreColor, useFirstCallback, silent);
        }

        public void UnloadImageFromContainer(SpriteRenderer container, float delay = 1f, bool forceUnload = false, bool silent = false, Action callback = null)
        {
            _spriteRendererLoader.UnloadImageFromContainer(container, delay, forceUnload, silent, callback);
        }

        public void StoreLoadedImage(SpriteRenderer renderer, string path, bool addUsage)
        {
            _spriteRendererLoader.StoreLoadedImage(renderer, path, addUsage);
        }

        public void LoadImageForContainer(string resourcesPath, GraphicWithTextureAndSprite container, 
            System.Action callback = null, bool restoreColor = true, 
            bool useFirstCallback = false, bool silent = false)
        {
            _graphicsLoader.LoadImageForContainer(resourcesPath, container, callback, restoreColor, useFirstCallback, silent);
        }

        public void UnloadImageFromContainer(GraphicWithTextureAndSprite container, float delay = 1f, bool forceUnload = false, bool silent = false, Action callback = null)
        {
            _graphicsLoader.UnloadImageFromContainer(container, delay, forceUnload, silent, callback);
        }

        public void StoreLoadedImage(GraphicWithTextureAndSprite graphic, string path, bool addUsage)
        {
            _graphicsLoader.StoreLoadedImage(graphic, path, addUsage);
        }

        /// <summary>
        /// Returns the loader for one texture property, creating and storing it on first use;
        /// unload and store calls create it too.
        /// </summary>
        private ContainerLoader<Image, Texture> GetImageMaterialLoader(string textureName)
        {
            ContainerLoader<Image, Texture> loader;
            if (!_imageMaterialLoaders.TryGetValue(textureName, out loader))
            {
                var imageLoader = new ContainerLoader<Image, Texture>(TextureLoader, new ImageMaterialPlacer(textureName), _coroutiner, true);
                _imageMaterialLoaders[textureName] = imageLoader;
                loader = imageLoader;
            }
            return loader;
        }

        public void LoadImageForMaterial(string resourcesPath, Image container, string textureName,
            System.Action callback = null,
            bool useFirstCallback = false, bool silent = false)
        {
            var loader = GetImageMaterialLoader(textureName);
            // restoreColor is false, so the saved color is never written back through the material
            // placer after the load.
            loader.LoadImageForContainer(resourcesPath, container, callback, restoreColor: false, useFirstCallback: useFirstCallback, silent: silent);
        }

        public void UnloadImageFromMaterial(Image container, string textureName, float delay = 1, bool forceUnload = false, bool silent = false, Action callback = null)
        {
            var loader = GetImageMaterialLoader(textureName);
            loader.UnloadImageFromContainer(container, delay, forceUnload, silent, callback);
        } 

        /// <summary>
        /// Store and unload must use the same textureName as the load, since each name has its own
        /// loader and per-component state.
        /// </summary>
        public void StoreLoadedImage(Image container, string textureName, string path, bool addUsage)
        {
            var loader = GetImageMaterialLoader(textureName);
            loader.StoreLoadedImage(container, path, addUsage);
        }

        private ContainerLoader<MeshRenderer, Texture> GetMeshRendererMaterialLoader(string textureName)
        {
            ContainerLoader<MeshRenderer, Texture> loader;
            if (!_meshRendererMaterialLoaders.TryGetValue(textureName, out loader))
            {
                var rendererLoader = new ContainerLoader<MeshRenderer, Texture>(TextureLoader, 
                    new MeshRendererMaterialPlacer(textureName), _coroutiner, true);
                _meshRendererMaterialLoaders[textureName] = rendererLoader;
                loader = rendererLoader;
            }
            return loader;
        }

        public void LoadImageForMaterial(string resourcesPath, MeshRenderer container, string textureName,
            System.Action callback = null,
            bool useFirstCallback = false, bool silent = false)
        {
            var loader = GetMeshRendererMaterialLoader(textureName);
            loader.LoadImageForContainer(resourcesPath, container, callback, restoreColor: false, useFirstCallback: useFirstCallback, silent: silent);
        }

        public void UnloadImageFromMaterial(MeshRenderer container, string textureName, float delay = 1, bool forceUnload = false, bool silent = false, Action callback = null)
        {
            var loader = GetMeshRendererMaterialLoader(textureName);
            loader.UnloadImageFromContainer(container, delay, forceUnload, silent, callback);
        }

        public void StoreLoadedImage(MeshRenderer container, string textureName, string path, bool addUsage)
        {
            var loader = GetMeshRendererMaterialLoader(textureName);
            loader.StoreLoadedImage(container, path, addUsage);
        }

        /// <summary>
        /// Logs the names of every object held by the four caches as a single message, one line per
        /// cache.
        /// </summary>
        public void PrintAllLoadedObjs()
        {
            StringBuilder sb = new StringBuilder();
            sb.AppendFormat("sprites: {0}\n", string.Join(", ", SpriteLoader.Loader.LoadedObjs().Select(o => o.name).ToArray()));
            sb.AppendFormat("textures2d: {0}\n", string.Join(", ", Texture2DLoader.Loader.LoadedObjs().Select(o => o.name).ToArray()));
            sb.AppendFormat("textures: {0}\n", string.Join(", ", TextureLoader.Loader.LoadedObjs().Select(o => o.name).ToArray()));
            sb.AppendFormat("objs: {0}\n", string.Join(", ", ObjLoader.Loader.LoadedObjs().Select(o => o.name).ToArray()));
            Debug.LogFormat(sb.ToString());
        }
    }
}
