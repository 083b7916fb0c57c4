/*
 * Calls the inherited DoInstantiate from Awake, which runs before Unity's Start callbacks.
 */
namespace Unity.Utils.Animations
{
    public class InstantiateParticlesOnAwake : InstantiateParticlesOnStart
    {
        public void Awake()
        {
            DoInstantiate();
        }
    }
}
