using BelriNex.Unity.Game.Audio;
using UnityEngine;

namespace BelriNex.Unity.Game.Components.Home
{
    /// <summary>
    /// Forwards an integer work state to a builder's Animator and switches the build sound on its
    /// effect. ChangeState always records the state but sends it only once Start has run and the
    /// Animator is active. Start and OnEnable then re-send the stored state, so requests made
    /// earlier are not lost.
    /// </summary>
    public class BuilderAnimator : MonoBehaviour
    {
        public Animator MyAnimator;
        public string AnimatorFieldName = "State";
        private const string DefOffsetName = "DefOffset";
        public GameObject BuildEffect;

        private bool _inited;
        /// <summary>
        /// A value of 0 means no state has been stored. Start and OnEnable skip re-applying it.
        /// </summary>
        private int _lastType;

        private AudioEffectOnEnable _buildAudioEffect;
        private bool _enableBuildSound;

        public bool EnableBuildSound
        {
            get { return _enableBuildSound; }
            set
            {
                // The value is kept even before Start finds the audio component, and Start applies
                // it then.
                _enableBuildSound = value;

                if (_buildAudioEffect != null)
                {
                    _buildAudioEffect.enabled = _enableBuildSound;
                }
            }
        }

        public void ChangeState(int type)
        {
            // Repeated requests for the same state are ignored, even if the earlier request was
            // never sent to the Animator.
            if (_lastType == type)
            {
                return;
            }

            _lastType = type;
            if (_inited && MyAnimator.isActiveAndEnabled)
            {
                MyAnimator.SetInteger(AnimatorFieldName, type);
            }
        }

        public void Start()
        {
            _inited = true;

            if (MyAnimator == null)
            {
                // Falls back to an Animator on the same GameObject when none is assigned.
                MyAnimator = GetComponent<Animator>();
            }

            MyAnimator.SetFloat(DefOffsetName, Random.value);

            if (BuildEffect != null && _buildAudioEffect == null)
            {
                _buildAudioEffect = BuildEffect.GetComponent<AudioEffectOnEnable>();
                _buildAudioEffect.enabled = _enableBuildSound;
            }

            if (_lastType != 0)
            {
                MyAnimator.SetInteger(AnimatorFieldName, _lastType);
            }
        }

        public void OnEnable()
        {
            if (_inited && _lastType != 0)
            {
                var t = _lastType;
                // Clearing _lastType first stops ChangeState's duplicate check from swallowing the
                // call, so the stored state reaches the Animator again after re-enabling.
                _lastType = 0;
                ChangeState(t);
            }
        }

    }
}
