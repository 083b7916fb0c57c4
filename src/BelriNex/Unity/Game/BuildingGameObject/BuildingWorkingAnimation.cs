/*
 * Switches a building's visuals between idle and working. Setting Working turns extra speed on or
 * off for each rotator and swaps two smoke effects. Start wraps both smoke objects in
 * ParticleSystemWaitDone helpers and activates the one that matches the current state. On a switch
 * the new smoke plays while the old one is stopped. Update then deactivates the old smoke object
 * only after its minimum particle life has passed and its particles are no longer alive, so
 * existing puffs finish instead of vanishing.
 */
using Unity.Utils;
using Unity.Utils.Animations;
using UnityEngine;

namespace BelriNex.Unity.Game.BuildingGameObject {

    public class BuildingWorkingAnimation : MonoBehaviour {
        public Transform[] Rotators;
        public GameObject IdleSmokes;
        public GameObject WorkingSmokes;

        private ParticleSystemWaitDone _idleSmokesParticles;
        private ParticleSystemWaitDone _workingSmokesParticles;
        private float _waitTime;
        private bool _working;


        public bool Working {
            get {
                return _working;
            }
            // Only a real change calls UpdateWorking, so setting the same value again doesn't
            // restart the smokes.
            set {
                if (value != _working) {
                    _working = value;
                    UpdateWorking();
                }
            }
        }

        public void Start() {
            // The helper null checks keep the objects from being wrapped twice if Start runs
            // again.
            if (IdleSmokes != null && _idleSmokesParticles == null) {
                _idleSmokesParticles = new ParticleSystemWaitDone(IdleSmokes, false);
                IdleSmokes.SetActive(!Working);
            }
            if (WorkingSmokes != null && _workingSmokesParticles == null) {
                _workingSmokesParticles = new ParticleSystemWaitDone(WorkingSmokes, false);
                WorkingSmokes.SetActive(Working);
            }
        }

        public void Update() {
            if (IdleSmokes != null && WorkingSmokes != null) {
                if (Working) {
                    // Only the smoke that is not current is looked at. For example, switching to
                    // working at time 10 with MinLifeDuration 3 keeps the idle smoke active until
                    // at least time 13, and then until CheckAlive reports no live particles.
                    if (IdleSmokes.activeSelf && Time.time >= _waitTime && !_idleSmokesParticles.CheckAlive()) {
                        IdleSmokes.SetActive(false);
                    }
                } else if (WorkingSmokes.activeSelf && Time.time >= _waitTime && !_workingSmokesParticles.CheckAlive()) {
                    WorkingSmokes.SetActive(false);
                }
            }
        }

        private void UpdateWorking() {
            var working = Working;
            if (Rotators != null) {
                foreach (var item in Rotators) {
                    // Each rotator should carry an IExtraSpeedRotateBehaviour; one without it only
                    // logs a warning and keeps its speed.
                    var extraSpeed = item.GetComponent<IExtraSpeedRotateBehaviour>();
                    if (extraSpeed != null) {
                        extraSpeed.ExtraSpeed = working;
                    } else {
                        Debug.LogWarning("Object " + item.gameObject + " has not IRotateBehaviour", item.gameObject);
                    }
                }
            }
            SwitchSmokes();
        }

        private void SwitchSmokes() {
            // This is skipped until Start has created both helpers. A Working value set before
            // Start still changes the rotators, and Start then activates the matching smoke
            // object.
            if (_idleSmokesParticles != null && _workingSmokesParticles != null) {
                if (Working) {
                    WorkingSmokes.SetActive(true);
                    _workingSmokesParticles.Play();
                    _idleSmokesParticles.Stop();
                    // Update compares against this wait, which is based on the old smoke's minimum
                    // life duration.
                    _waitTime = Time.time + _idleSmokesParticles.MinLifeDuration;
                } else {
                    IdleSmokes.SetActive(true);
                    _idleSmokesParticles.Play();
                    _workingSmokesParticles.Stop();
                    _waitTime = Time.time + _workingSmokesParticles.MinLifeDuration;
                }
            }
        }
    }
}
