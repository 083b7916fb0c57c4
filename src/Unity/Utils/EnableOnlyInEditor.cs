/*
 * Destroys its GameObject on Awake in any player build, keeping it only when running in the
 * editor.
 */
using UnityEngine;

namespace Unity.Utils
{
    public class EnableOnlyInEditor:MonoBehaviour
    {
        public void Awake()
        {
            if (!Application.isEditor)
                Destroy(gameObject);
        }
    }
}
