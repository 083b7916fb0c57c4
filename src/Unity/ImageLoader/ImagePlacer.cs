/*
 * Abstract base for placers; each subclass supplies how one component type reads and writes its
 * shown image and color, which ContainerLoader then calls.
 */
using Unity.Utils.UiGraphics;
using UnityEngine;
using Object = UnityEngine.Object;

namespace Unity.ImageLoader
{
    internal abstract class ImagePlacer<TContainer, TImage> : 
        IImagePlacer<TContainer, TImage> where TContainer : Component where TImage : Object
    {
        public abstract void SetImage(TContainer container, TImage image);
        
        public abstract TImage GetImage(TContainer container);
        
        public abstract void SetColor(TContainer container, Color color);

        public abstract Color GetColor(TContainer container);
    }
}
