/*
 * Destroys its whole GameObject as soon as it wakes, in every build.
 */
using UnityEngine;

namespace Unity.Utils
{
    public class DisableOnStart : MonoBehaviour
    {
        public void Awake()
        {
            Destroy(gameObject);
        }
    }
}
