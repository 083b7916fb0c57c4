/*
 * Adds a one-way death flag to ObjectComponent. Setting Death to true the first time starts a
 * removal animation taken from the model, and NeedDestroyContainer reports when the container can
 * go.
 */
using JetBrains.Annotations;
using BelriNex.Model.User;
using Unity.Utils;
using UnityEngine;

namespace BelriNex.Unity.Game.Components
{
    public class ObjectComponentWithDeath : ObjectComponent, IShowDeath
    {
        private bool _death;
        private IRemovableModel _deathAnimation;
        public ObjectComponentWithDeath(string name, GameObject source = null) : base(name, source)
        {
        }

        public bool Death
        {
            get { return _death; }
            set
            {
                // Setting false, or true a second time, does nothing, so AnimateDeath runs once.
                if (value && !_death)
                {
                    _death = true;
                    AnimateDeath();
                }
            }
        }

        public bool NeedDestroyContainer
        {
            // True right after death when the model has no IRemovableModel; otherwise true only
            // once its RemoveDone reports finished.
            get { return _death && (_deathAnimation == null || _deathAnimation.RemoveDone); }
        }

        public virtual void PrepareForBattle()
        {
        }

        protected virtual void AnimateDeath()
        {
            // With no model nothing is animated and _deathAnimation stays null, so
            // NeedDestroyContainer turns true at once.
            if (Model == null)
            {
                return;
            }
            _deathAnimation = Model.GetComponent<IRemovableModel>();
            if (_deathAnimation != null)
            {
                _deathAnimation.DoRemove();
            }
        }
    }
}
