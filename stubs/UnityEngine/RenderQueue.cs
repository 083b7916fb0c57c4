// Stands in for Unity's UnityEngine.Rendering.RenderQueue (the draw order bands of materials).
namespace UnityEngine.Rendering
{
    public enum RenderQueue
    {
        Background = 1000,
        Geometry = 2000,
        AlphaTest = 2450,
        GeometryLast = 2500,
        Transparent = 3000,
        Overlay = 4000,
    }
}
