/*
 * Position and rotation component for letank units whose only change to the base is that
 * LookToMove returns true.
 */
using BelriNex.Model.Battle;
using BelriNex.Unity.Game.Ui.Battle;
using UnityEngine;

namespace BelriNex.Unity.Game.Components.Battle
{
    public class UnitLetankPositionAndRotationComponent : UnitPositionAndRotationComponent
    {
        private LetankAnimatorUnity _animator;

        public UnitLetankPositionAndRotationComponent(BattleScene scene, GameObject obj, IUnit unit)
            : base(scene, obj, unit)
        {
        }

        private LetankAnimatorUnity UnityAnimator
        {
            get
            {
                if (_animator == null && ModelTransform != null && ModelTransform.childCount > 0)
                {
                    _animator = ModelTransform.GetComponentInChildren<LetankAnimatorUnity>();
                }

                return _animator;
            }
        }

        /// <summary>
        /// Always true; what that choice selects is decided in UnitPositionAndRotationComponent.
        /// </summary>
        protected override bool LookToMove()
        {
            return true;
        }
    }
}
