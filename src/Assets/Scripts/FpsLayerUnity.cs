/*
 * Gives the shared FpsLayer component a type in Assets.Scripts, adding nothing.
 */
namespace Assets.Scripts
{
    public class FpsLayerUnity : Unity.GameEngine.FpsLayer
    {
        
    }
}
