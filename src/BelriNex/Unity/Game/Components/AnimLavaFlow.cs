/*
 * Animates the lava flow by driving two material properties, _VisRampMin and _VisRampMax, through
 * five fixed states. Each state's values are written exactly when its step ends, and between steps
 * the values blend linearly over that state's Duration. StartLavaFlowAnim shows the Target
 * renderer and Update hides it after the last state. OnEnable also sets a random DefOffset on any
 * Animator on the same object.
 */
using UnityEngine;

namespace BelriNex.Unity.Game.Components {
    /// Компонент анимации появления "потока лавы" при пуске субмарины, после того, как орудие подняло свой ствол
    // Играть с аниматором нельзя, вы еще кто-то материалом параллельно играет
    // Поэтому анимацию продублирована в коде и играется параллельно аниматору с теми же самыми параметрами. 
    public class AnimLavaFlow : MonoBehaviour {
        private const string LavaFlowKeyMin = "_VisRampMin";
        private const string LavaFlowKeyMax = "_VisRampMax";
        private const string FloatOffsetName = "DefOffset";

        public float StartFadeDuration = 1;
        public float Duration = 2f;
        public float EndFadeDuration = 1;

        public MeshRenderer Target;

        StateOne[] _states;
        Material _mat;

        int _stateIndex;
        float _startTime;
        float _duration;

        public void StartLavaFlowAnim() {
            if (Target == null) 
                return;
            if (_states == null) {
                // The states are built only once, so StartFadeDuration, Duration and
                // EndFadeDuration are read on the first start and later edits are ignored.
                _states = Init();
                // Reading Target.material gives this renderer its own material copy, which
                // OnDestroy destroys.
                _mat = Target.material;
            }
            Target.enabled = true;
            _stateIndex = 0;
            _startTime = Time.time;
            _duration = 0;
            // Calling Update at once writes state 0 in the same frame, without waiting for the
            // next tick.
            Update();
        }

        public void Start() {
            if (Target == null) {
                // Without a Target the component switches itself off. Otherwise the renderer stays
                // hidden until a start.
                enabled = false;
            } else {
                Target.enabled = false;
            }
        }

        public void OnEnable() {
            SetRandomOffset();
        }

        private void SetRandomOffset() {
            var anim = GetComponent<Animator>();
            if (anim != null) {
                anim.SetFloat(FloatOffsetName, Random.value);
            }
        }

        public void OnDestroy() {
            if (_mat != null) {
                Destroy(_mat);
                _mat = null;
            }
            _states = null;
        }

        public void Update() {
            // A _startTime of zero means no animation is running.
            if (_startTime > 0) {
                var t = _duration <= 0 ? 1 : Mathf.Clamp01((Time.time - _startTime)/_duration);
                // Index 0, or a finished step, writes the current state and moves on. After state
                // 2, state 3 has Duration 0, so it is written on the very next frame as a jump.
                // State 4 is then approached over EndFadeDuration.
                if (t >= 1 || _stateIndex == 0) {
                    _mat.SetFloat(LavaFlowKeyMin, _states[_stateIndex].Min);
                    _mat.SetFloat(LavaFlowKeyMax, _states[_stateIndex].Max);
                    _stateIndex++;
                    if (_stateIndex >= _states.Length) {
                        _startTime = 0;
                        Target.enabled = false;
                    } else {
                        _startTime = Time.time;
                        _duration = _states[_stateIndex].Duration;
                    }
                } else {
                    // Blends from the previous state toward the current one. States 1 and 2 share
                    // the same values, so the Duration step holds them steady.
                    _mat.SetFloat(LavaFlowKeyMin, Mathf.Lerp(_states[_stateIndex - 1].Min,_states[_stateIndex].Min, t));
                    _mat.SetFloat(LavaFlowKeyMax, Mathf.Lerp(_states[_stateIndex - 1].Max, _states[_stateIndex].Max, t));
                }
            }
        }

        StateOne[] Init() {
            StateOne[] st = new StateOne[5];
            st[0] = new StateOne{ Min = 1f, Max = 1.5f, Duration = 0};
            st[1] = new StateOne{ Min = -0.5f, Max = 0, Duration = StartFadeDuration};
            st[2] = new StateOne{ Min = -0.5f, Max = 0, Duration = Duration};
            st[3] = new StateOne{ Min = 1.5f, Max = 1, Duration = 0};
            st[4] = new StateOne{ Min = 0f, Max = -0.5f, Duration = EndFadeDuration};
            return st;
        }

        struct StateOne {
            public float Min;
            public float Max;
            public float Duration;
        }
    }
}
