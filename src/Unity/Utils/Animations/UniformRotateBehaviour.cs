/*
 * A base for rotating components. Awake copies SpeedRpm into the protected _speed that subclasses
 * read, and the interface's enabled property forwards to the component's own enabled flag.
 */
using UnityEngine;

namespace Unity.Utils.Animations {
    public class UniformRotateBehaviour : MonoBehaviour, IRotateBehaviour {
        public float SpeedRpm = 10;
        protected float _speed;

        public void Awake() {
            _speed = SpeedRpm;
        }

        bool IRotateBehaviour.enabled {
            get { return enabled; }
            set { enabled = value; }
        }
    }
}
