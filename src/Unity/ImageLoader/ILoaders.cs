using System;
using System.Collections.Generic;
using UnityEngine;
using Object = UnityEngine.Object;

namespace Unity.ImageLoader
{
    /// <summary>
    /// Loads the image at a resources path into a container (Image, RawImage, Renderer, ...).
    /// With useFirstCallback, a repeated request for a container keeps the first callback.
    /// </summary>
    public interface IContainerLoader<TContainer>
    {
        void LoadImageForContainer(string resourcesPath, TContainer container, Action callback, bool restoreColor, bool useFirstCallback, bool silent);
    }

    public interface IContainerUnloader<TContainer>
    {
        void UnloadImageFromContainer(TContainer container, float delay, bool forceUnload, bool silent, Action callback);
    }

    /// <summary>
    /// Loads sprites of one atlas into many containers, each under its sprite name.
    /// </summary>
    public interface IAtlasLoader<TContainer>
    {
        void LoadSpritesFromAtlas(AtlasStorageParameters atlasParams, Dictionary<TContainer, string> containers, Action callback = null, bool restoreColor = true, bool silent = false);
    }

    /// <summary>
    /// Loads an image into the named texture of a container's material.
    /// </summary>
    public interface IMaterialLoader<TContainer>
    {
        void LoadImageForMaterial(string resourcesPath, TContainer container, string textureName, Action callback, bool useFirstCallback, bool silent);
    }

    public interface IMaterialUnloader<TContainer>
    {
        void UnloadImageFromMaterial(TContainer container, string textureName, float delay, bool forceUnload, bool silent, Action callback);
    }

    /// <summary>
    /// Reads and writes a container's picture and colour.
    /// </summary>
    public interface IImagePlacer<TContainer, TImage> where TContainer : Component where TImage : Object
    {
        void SetImage(TContainer container, TImage image);
        TImage GetImage(TContainer container);
        void SetColor(TContainer container, Color color);
        Color GetColor(TContainer container);
    }

    /// <summary>
    /// Counts which containers use a loaded image, so unused images can be unloaded.
    /// </summary>
    public interface IUsages<TImage>
    {
        void AddUsage<TContainer>(TImage image, TContainer container) where TContainer : Component;
    }

    /// <summary>
    /// Keeps loaded assets by their path.
    /// </summary>
    public interface IAssetLoader<TObj> where TObj : Object
    {
    }
}
