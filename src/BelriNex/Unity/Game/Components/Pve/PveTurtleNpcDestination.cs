/*
 * Registers the most recently started instance as the spot for the turtle's death explosion.
 */
using UnityEngine;

namespace BelriNex.Unity.Game.Components.Pve
{
    public class PveTurtleNpcDestination : MonoBehaviour
    {
        public static PveTurtleNpcDestination Instance;

        public void Start()
        {
            Instance = this;
        }
    }
}
