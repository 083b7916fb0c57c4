/*
 * Feeds an animator float parameter that falls as frames slow down: MinDelta divided by frame
 * time, clamped to [0, 1].
 */
using UnityEngine;

namespace Unity.Utils {
    public class AnimatorSpeedController : MonoBehaviour {
        public string MultiplierName;

        public Animator Animator;

        public float MinDelta = 0.016f;

        public void Awake() {
            if (Animator == null) {
                Animator = GetComponent<Animator>();
            }
        }

        public void Update() {
            if (Animator.isActiveAndEnabled) {
                float dt = Time.deltaTime;
                // With the default 0.016, a 0.032 s frame gives 0.5, and a 0.01 s frame gives 1.6,
                // clamped to 1. A zero frame time gives infinity, which is also clamped to 1.
                float multiplier = Mathf.Clamp01(MinDelta / dt);
                Animator.SetFloat(MultiplierName, multiplier);
            }
        }
    }
}
