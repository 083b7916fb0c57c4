/*
 * Marker read by BackgroundEnvironment to pick which background children show for a light number
 * and HD mode.
 */
using UnityEngine;

namespace BelriNex.Unity.Game
{
    public class BackgroundLightNumber : MonoBehaviour 
    {
        public int LightNum;
        public bool AlwaysEnabled;
        public bool OnlyHdMode;
    }
}
