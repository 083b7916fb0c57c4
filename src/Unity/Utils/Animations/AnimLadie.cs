/*
 * Repeatedly tilts an object, plays a particle effect, tilts the object back and pauses. Start
 * records the resting rotation, and Update drives a four-state machine, calling NextState at each
 * transition. NextState resets the state clock and does per-state setup. Rotations are absolute
 * offsets from the resting angles, so the object returns exactly to its start pose.
 */
using Common.Nexus;
using UnityEngine;
using Random = UnityEngine.Random;

namespace Unity.Utils.Animations
{
    public class AnimLadie : MonoBehaviour
    {
        private enum States
        {
            Pause,
            RotateForward,
            Anim,
            RotateBack
        }

        public ParticleSystem AnimLavaFall;
        public Vector3 Axis = Vector3.up;
        public float MaxAngle = 55f;
        public float RotateTime = 1f;
        public float PauseBetweenAnimation = 4f;

        private Transform _target;
        private Vector3 _startAngle;
        private float _startStateTime;
        private States _state;


        public void Start()
        {
            _target = transform;
            _startAngle = _target.localEulerAngles;
            // The first pause ends PauseBetweenAnimation seconds after this time, so it lasts
            // between one and two times that value: with 4 s and a Random.value of 0.5, it ends 6
            // s after Start.
            _startStateTime = Time.time + PauseBetweenAnimation * Random.value;
            _state = States.Pause;
        }

        public void Update()
        {
            switch (_state)
            {
                case States.Pause:
                    if (Time.time - _startStateTime >= PauseBetweenAnimation)
                    {
                        NextState();
                    }
                    break;
                case States.RotateForward:
                    {
                        float percent = (Time.time - _startStateTime) / RotateTime;
                        // Clamped before Rotate so the last frame lands exactly on the target
                        // angle.
                        if (percent >= 1.0f)
                        {
                            percent = 1.0f;
                            NextState();
                        }
                        Rotate(percent);
                    }
                    break;
                case States.Anim:
                    // Waits for the effect to finish playing; with no effect assigned, it moves on
                    // at once.
                    if (AnimLavaFall == null || !AnimLavaFall.isPlaying)
                    {
                        NextState();
                    }
                    break;
                case States.RotateBack:
                    {
                        float percent = (Time.time - _startStateTime) / RotateTime;
                        if (percent >= 1.0f)
                        {
                            percent = 1.0f;
                            NextState();
                        }
                        // Uses the same progress in reverse, from MaxAngle back to the resting
                        // angle.
                        Rotate(1.0f - percent);
                    }
                    break;
            }
        }

        private void Rotate(float percent)
        {
            _target.localEulerAngles = _startAngle + Axis * (MaxAngle * percent);
        }

        private void NextState()
        {
            _startStateTime = Time.time;
            _state = EnumUtils.NextLoop(_state);
            switch (_state)
            {
                case States.Pause:
                    // Shifts the pause start by up to half a pause either way, so later pauses
                    // last 0.5 to 1.5 times PauseBetweenAnimation, which is 2 to 6 s for 4.
                    _startStateTime += PauseBetweenAnimation * (Random.value - 0.5f);
                    break;
                case States.Anim:
                    if (AnimLavaFall != null)
                    {
                        // Clear removes leftover particles before the restart.
                        AnimLavaFall.Clear();
                        AnimLavaFall.Play();
                    }
                    break;
            }
        }
    }
}
