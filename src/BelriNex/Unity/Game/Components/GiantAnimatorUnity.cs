/*
 * Presents a giant in battle by setting Animator parameters instead of firing projectiles. The
 * shooter callbacks map onto two state flags: ShowFlash turns attacking on, and GotoNextTarget
 * turns it off and sets flying. The property setters write to the Animator only when a value
 * actually changes. Parameter hashes are computed once per process in the first Awake and stored
 * in statics that all instances share.
 */
using BelriNex.Model.Battle;
using UnityEngine;

namespace BelriNex.Unity.Game.Components
{
    public class GiantAnimatorUnity : ShoterUnityBase
    {
        public Animator MyAnimator;
        public ParticleSystem Smoke;
        private const string AnimNameBornFlying = "BornFlying";
        private const string AnimNameFlying = "Flying";
        private const string AnimNameFlyingRandom = "FlyExpression";
        private const string AnimNameAttack = "Attack";
        private const string DefOffsetName = "DefOffset";

        /// <summary>
        /// A hash of 0 marks these as not yet computed; see Awake.
        /// </summary>
        private static int _animBornFlying;
        private static int _animFlying;
        private static int _animNameFlyingRandom;
        private static int _animAttack;

        private bool _attack;

        private bool _flying;

        public bool Attack
        {
            get { return _attack; }
            // The smoke emits only while the giant is not attacking. Unchanged values return
            // early, so no redundant Animator writes are made.
            set
            {
                if (_attack != value)
                {
                    _attack = value;
                    MyAnimator.SetBool(_animAttack, value);
                    var emission = Smoke.emission;
                    emission.enabled = !value;
                }
            }
        }

        public bool Flying
        {
            get { return _flying; }
            set
            {
                if (_flying != value)
                {
                    _flying = value;
                    MyAnimator.SetBool(_animFlying, value);
                }
            }
        }

        /// <summary>
        /// Writes the bool directly, bypassing the Flying setter's change check, so the parameter
        /// is set to true even if _flying already was.
        /// </summary>
        public void SetFlyFast()
        {
            MyAnimator.SetTrigger(_animBornFlying);
            MyAnimator.SetBool(_animFlying, true);
            _flying = true;
        }

        public override float ShowFlash(LiveBattleObject target = null)
        {
            // No flash effect is spawned here; the attack is expressed only through the Animator
            // bool.
            Attack = true;
            return 0;
        }

        public override void GotoNextTarget(LiveBattleObject target = null)
        {
            Attack = false;
            Flying = true;
        }

        public override void GetBulletWorldPosition(out Vector3 pos, out Quaternion rotate)
        {
            // Both outputs get default values, because this shooter has no bullet origin to
            // report.
            pos = default(Vector3);
            rotate = default(Quaternion);
        }

        /// <summary>
        /// The expression trigger fires only while flying and not attacking. The return value tells
        /// the caller whether it fired.
        /// </summary>
        public bool DoFlyRandom()
        {
            if (Flying && !Attack && MyAnimator != null)
            {
                MyAnimator.SetTrigger(_animNameFlyingRandom);
                return true;
            }
            return false;
        }

        public void Awake()
        {
            if (_animFlying == 0)
            {
                _animFlying = Animator.StringToHash(AnimNameFlying);
                _animNameFlyingRandom = Animator.StringToHash(AnimNameFlyingRandom);
                _animBornFlying = Animator.StringToHash(AnimNameBornFlying);
                _animAttack = Animator.StringToHash(AnimNameAttack);
            }
        }

        public void Start()
        {
            if (MyAnimator != null)
            {
                // Gives each instance a random value in the range 0 to 1 for the Animator's
                // DefOffset parameter.
                MyAnimator.SetFloat(DefOffsetName, UnityEngine.Random.value);
            }
        }
    }
}
