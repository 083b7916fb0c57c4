/*
 * Hides an effect smoothly. Hide deactivates the listed objects and stops particle emission.
 * Update then polls until none of the listed systems has a live particle, and sets Done. Enabling
 * the component turns the objects and emission back on.
 */
using UnityEngine;

namespace Unity.Utils.Animations {
    public class WaitParticlesDone : MonoBehaviour, ISmothHideAnimation {
        public GameObject[] Disable;
        public ParticleSystem[] ParticlesWait;

        private bool _doWait;

        public void Hide() {
            DoEnable(false);
            _doWait = true;
            Done = false;
        }

        public void Update() {
            if (_doWait) {
                // With an empty ParticlesWait array, Done becomes true on the first Update after
                // Hide.
                bool anyActive = false;
                foreach (var particle in ParticlesWait) {
                    if (particle.particleCount > 0) {
                        anyActive = true;
                        break;
                    }
                }

                if (!anyActive) {
                    _doWait = false;
                    Done = true;
                }
            }
        }

        public bool Done { get; private set; }

        public void OnEnable() {
            DoEnable(true);
        }

        private void DoEnable(bool enable) {
            foreach (var go in Disable) {
                go.SetActive(enable);
            }
            foreach (var particle in ParticlesWait) {
                // The emission module is a handle onto its system, so setting enabled on this
                // local copy changes the system itself.
                var emission = particle.emission;
                emission.enabled = enable;
            }
        }
    }
}
