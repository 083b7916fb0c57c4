/*
 * At Start, activates the assigned EnableGameobject if one is set; it never deactivates it.
 */
using UnityEngine;

namespace BelriNex.Unity.Game.Components.Pve
{
    public class PveEnableClouds : MonoBehaviour
    {
        public GameObject EnableGameobject;

        public void Start()
        {
            if (EnableGameobject != null)
            {
                EnableGameobject.SetActive(true);
            }
        }
    }
}
