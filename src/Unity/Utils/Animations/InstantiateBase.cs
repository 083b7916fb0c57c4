/*
 * Base for components that create a prefab child; PreInstantiate lets other code trigger that
 * creation on an object's component now, and returns the component or null.
 */
using UnityEngine;

namespace Unity.Utils.Animations
{
    public abstract class InstantiateBase : MonoBehaviour
    {
        public abstract GameObject PrefabLink { get; }

        protected abstract void DoInstantiate();


        public static InstantiateBase PreInstantiate(GameObject o)
        {
            if (o == null)
            {
                return null;
            }
            InstantiateBase parent = o.GetComponent<InstantiateBase>();
            if (parent != null)
            {
                parent.DoInstantiate();
            }

            return parent;
        }
    }
}
