/*
 * Plays one of two camera animator states under script control and raises OnEndAnimation when it
 * finishes or is cut short. Awake maps every clip name in the controller to its length.
 * StartAnimation stops any running playback, enables the animator and starts a coroutine. The
 * coroutine sets the normalized time itself each frame and then calls EndAnimation.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Unity.Utils.Animations {
    public class TutorialCameraAnimation : MonoBehaviour {
        public event Action OnEndAnimation;

        private const string TutorialAnimationName = "TutorialCameraAnimation";
        private const string EnteredAnimationName = "EnteredCameraAnimation";

        private Animator _animator;
        private Dictionary<string, float> _animationsLengths;

        public void Awake() {
            _animator = gameObject.GetComponent<Animator>();
            AnimationClip[] batch = _animator.runtimeAnimatorController.animationClips;
            // Dictionary.Add throws on a repeated name, so clip names in the controller must be
            // unique.
            _animationsLengths = new Dictionary<string, float>(batch.Length);
            for (int i = 0; i < batch.Length; i++) {
                AnimationClip clip = batch[i];
                _animationsLengths.Add(clip.name, clip.length);
            }
        }

        public void StartAnimation(AnimationType animType) {
            StopAllCoroutines();
            if (_animator != null) {
                string animName = null;
                switch (animType) {
                    case AnimationType.Tutorial:
                        animName = TutorialAnimationName;
                        break;
                    case AnimationType.Entered:
                        animName = EnteredAnimationName;
                        break;
                    // Any other value disables the animator and returns without raising
                    // OnEndAnimation.
                    default:
                        _animator.enabled = false;
                        return;
                }

                _animator.enabled = true;
                StartCoroutine(ControllAnimationTime(animName));
            }
        }

        private IEnumerator ControllAnimationTime(string anim) {
            if (_animator != null) {
                // Speed zero stops the animator from advancing on its own, so only the Play calls
                // below move it.
                _animator.speed = 0f;
                _animator.Play(anim, 0, 0f);
                yield return null;
                
                // The state name is also used as the clip key, so a state whose clip has a
                // different name throws here.
                float length = _animationsLengths[anim];
                float elapsedTime = 0f;
                while (elapsedTime <= length) {
                    float dt = Time.deltaTime;
                    // Capping the step makes a long frame slow the animation rather than skip part
                    // of it. A 2 s clip at 60 fps takes about 120 frames.
                    if (dt > 0.04f) {
                        dt = 0.04f;
                    }
                    
                    elapsedTime += dt;
                    _animator.Play(anim, 0, elapsedTime / length);
                    yield return null;
                }

                EndAnimation();
            }
        }

        /// <summary>
        /// Public so callers can cut playback short. It stops the coroutine, disables the animator
        /// and fires the event in either case.
        /// </summary>
        public void EndAnimation() {
            StopAllCoroutines();
            if (_animator != null) {
                _animator.enabled = false;
            }

            OnEndAnimation?.Invoke();
        }
    }
}
