/*
 * Shows the Top and Bottom indicators while the scroll content reaches more than Eps world units
 * past the scroll rect's top or bottom edge, and hides them otherwise. The check runs on every
 * scroll change and also once a second of real time, which catches content changes that raise no
 * scroll event.
 */
using Common.Nexus;
using UnityEngine;
using UnityEngine.UI;

namespace Unity.Utils
{
    public class ScrollBounderVertical : MonoBehaviour
    {
        public ScrollRect Scroll;

        public GameObject Top;

        public GameObject Bottom;

        private const float Eps = 5f;

        private float _nextUpdate;

        public void Start()
        {
            Scroll.onValueChanged.AddListener(OnChangePosition);
        }

        public void Update()
        {
            // realtimeSinceStartup ignores time scale, so the once-a-second check keeps running
            // while the game is paused.
            float t = Time.realtimeSinceStartup;
            if (t > _nextUpdate)
            {
                // The position argument is ignored; only the world-space edges matter.
                OnChangePosition(default(Vector2));
                _nextUpdate = t + 1f;
            }
        }

        private void OnChangePosition(Vector2 p)
        {
            if (Top != null)
            {
                float postopWorld = Scroll.content.gameObject.TopWorld();
                float topWorld = Scroll.gameObject.TopWorld();
                // With Eps at 5, the indicator appears only when the content top is more than 5
                // units above the frame top, so a tiny overhang does not make it flicker.
                Top.SetActive(postopWorld > topWorld + Eps);
            }

            if (Bottom != null)
            {
                float posbottomWorld = Scroll.content.gameObject.BottomWorld();
                float bottomWorld = Scroll.gameObject.BottomWorld();
                Bottom.SetActive(posbottomWorld < bottomWorld - Eps);
            }
        }
    }
}
