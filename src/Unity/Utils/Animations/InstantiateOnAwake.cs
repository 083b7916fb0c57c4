/*
 * Creates the prefab in Awake, and the inherited guard stops Start from adding a second.
 */
namespace Unity.Utils.Animations
{
    public class InstantiateOnAwake : InstantiateOnStart
    {
        public void Awake()
        {
            DoInstantiate();
        }
    }
}
