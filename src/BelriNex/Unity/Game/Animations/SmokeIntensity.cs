/*
 * Switches a particle system between preset smoke levels by copying one SmokeStateParams entry's
 * start size range and start speed into its main module; Start applies StateOnStart.
 */
using BelriNex.Unity.Game.Animations;
using UnityEngine;

namespace BelriNex.Unity.Game.Animations {
    public class SmokeIntensity: MonoBehaviour {
        public ParticleSystem Target;
        public SmokeStateParams[] States;
        public int StateOnStart;

        public void Start() {
            SetState(StateOnStart);
        }

        public void SetState(int state) {
            // An out-of-range index or a missing Target logs an error and leaves the particle
            // system unchanged.
            if ((state < 0) || (state >= States.Length)) {
                Debug.LogError("State is out of range");
                return;
            }

            if (Target == null) {
                Debug.LogError("Target particle system is null");
                return;
            }
            var st = States[state];
            var main = Target.main;
            var size = main.startSize;
            size.constantMin = st.StartSizeMin;
            size.constantMax = st.StartSizeMax;
            // The curve is a value copy, so it must be assigned back to the main module for the
            // change to take effect.
            main.startSize = size;

            var speed = main.startSpeed;
            speed.constant = st.StartSpeed;
            main.startSpeed = speed;
        }
    }

    [System.Serializable]
    public class SmokeStateParams {
        public float StartSpeed;
        public float StartSizeMin;
        public float StartSizeMax; 
    }
}
