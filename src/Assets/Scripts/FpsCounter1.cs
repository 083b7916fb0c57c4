/*
 * Shows a frame rate in a Text label, using the label on the same GameObject when none is
 * assigned. A coroutine repeatedly counts frames over a cached WaitForSeconds interval and divides
 * them by the real time that passed.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

namespace Assets.Scripts
{
    public class FpsCounter1 : MonoBehaviour
    {
        public Text Label;
        public float Frequency = 0.25f;
        private YieldInstruction waitInstruction;
        private int fps;

        private void Start()
        {
            if (Label == null)
            {
                Label = GetComponent<Text>();
            }

            this.waitInstruction = new WaitForSeconds(this.Frequency);
            StartCoroutine(CalculateFps());
        }

        private IEnumerator CalculateFps()
        {
            // The loop condition is checked only after each wait, so once the component is
            // disabled one more sample can finish before the coroutine ends.
            while (this.enabled)
            {
                var frames = Time.frameCount;
                var time = Time.realtimeSinceStartup;

                yield return waitInstruction;

                var timeDelta = Time.realtimeSinceStartup - time;
                var frameDelta = Time.frameCount - frames;
                // Example: 15 frames over 0.25 s of real time gives 60. The int frame count is
                // divided by a float, so the division is fractional.
                fps = Mathf.RoundToInt(frameDelta / timeDelta);
                Label.text = string.Format("FPS: {0}", fps);
            }
        }
    }
}
