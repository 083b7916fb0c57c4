/*
 * Writes the FpsCounter reading into FpsText every frame, so FpsText must be assigned.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Unity.GameEngine
{
    public class FpsLayer : MonoBehaviour
    {
        public Text FpsText;
        readonly FpsCounter _fpsCounter = new FpsCounter();

        public void Update()
        {
            FpsText.text = _fpsCounter.Tick();
        }
    }
}
