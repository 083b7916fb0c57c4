/*
 * Base for UI panels whose visibility goes through Active, which can defer hiding until an
 * Animator close animation finishes. Hiding sets the animator's closed flag and marks
 * DisableOnAnimationEnd. The object then stays active until SetDisabledOnAnimationEnd deactivates
 * it. Activation changes made here go through ChangeActive so ActiveChanged runs, and AddedToScene
 * records the owning scene for the virtual hooks.
 */
using UnityEngine;

namespace Unity.GameEngine
{
    /// <summary>
    /// Base class for ui layers
    /// </summary>
    public abstract class UiLayerBase : MonoBehaviour
    {
        protected bool DisableOnAnimationEnd;
        public SceneBase Scene
        {
            get;
            protected set;
        }

        public virtual bool Active
        {
            get { return gameObject.activeSelf; }
            set
            {
                // Returns early when the request matches the effective state, where a closing
                // layer counts as inactive. So Active = true during a close restarts the layer,
                // and Active = false during a close does nothing.
                if (value == (!Disabling && gameObject.activeSelf))
                {
                    return;
                }
                if (value)
                {
                    if (HaveCloseAnimation)
                    {   // Do not change active state if disable in progress.
                        if (Disabling)
                        {   // Prevents player click while disable in progress.
                            // The off-then-on cycle makes ActiveChanged see false and then true.
                            ChangeActive(false);
                        }
                        PlaySound(true);
                    }
                    DisableOnAnimationEnd = false;
                    ChangeActive(true);
                    AnimationOnEnable();
                }
                else
                {
                    // Cleared first so AnimationOnDisable can set it. If it stays false because no
                    // animator can run, the layer is deactivated at once.
                    DisableOnAnimationEnd = false;
                    if (HaveCloseAnimation)
                    {
                        PlaySound(false);
                        AnimationOnDisable();
                        if (!DisableOnAnimationEnd)
                        {
                            ChangeActive(false);
                        }
                    }
                    else
                    {
                        ChangeActive(false);
                    }
                }
            }
        }

        protected virtual void PlaySound(bool active)
        {
            
        }

        /// <summary>
        /// Skips animation and sound, and leaves any pending DisableOnAnimationEnd flag as it was.
        /// </summary>
        public void DeactivateNow()
        {
            if (gameObject.activeSelf)
            {
                ChangeActive(false);
            }
        }

        /// <summary>
        /// Subclasses return false to show and hide immediately, with no sound and no close
        /// animation.
        /// </summary>
        protected virtual bool HaveCloseAnimation { get { return true; } }

        protected virtual void AnimationOnEnable()
        {
            var animator = GetComponent<Animator>();
            // With no usable animator nothing is set, and the caller shows or hides the layer
            // immediately.
            if (animator == null || !(gameObject.activeInHierarchy && animator.isActiveAndEnabled))
            {
                return;
            }
            // Events are off while opening and on while closing, so animation events fire only
            // during a close.
            animator.fireEvents = false;
            animator.SetBool("wasopened", true);
            animator.SetBool("closed", false);
        }

        protected virtual void AnimationOnDisable()
        {
            var animator = GetComponent<Animator>();
            if (animator == null || !(gameObject.activeInHierarchy && animator.isActiveAndEnabled))
            {
                return;
            }
            animator.fireEvents = true;
            animator.SetBool("wasopened", true);
            animator.SetBool("closed", true);
            // Marks the hide as pending; the object stays active until SetDisabledOnAnimationEnd
            // runs.
            DisableOnAnimationEnd = true;
        }

        public virtual void OnSceneActivated()
        {
            Active = true;
        }

        public virtual void OnSceneDeactivated()
        {
            Active = false;
        }

        public bool Disabling
        {
            get { return DisableOnAnimationEnd; }
        }

        protected virtual void ActiveChanged(bool value)
        {
            
        }

        protected virtual void OnAddedToScene()
        {
        }

        internal void AddedToScene(SceneBase scene)
        {
            Scene = scene;
            OnAddedToScene();
        }

        protected virtual void OnExitSceneStack()
        {
        }

        internal void ExitSceneStack()
        {
            OnExitSceneStack();
        }

        protected virtual void OnEnterSceneStack()
        {
        }

        internal void EnterSceneStack()
        {
            OnEnterSceneStack();
        }

        internal void OnBackButtonPressed()
        {
            BackButtonPressed();
        }

        /// <summary>
        /// Scene is set only by AddedToScene, so a layer not yet added has none to close.
        /// </summary>
        protected virtual void BackButtonPressed()
        {
            Scene.Close();
        }

        public virtual bool NoWarnings(bool red)
        {
            return false;
        }

        /// <summary>
        /// Completes a deferred hide. It does nothing if reactivation cleared the flag in the
        /// meantime.
        /// </summary>
        public void SetDisabledOnAnimationEnd()
        {
            if (DisableOnAnimationEnd)
            {
                ChangeActive(false);
                DisableOnAnimationEnd = false;
            }
        }

        /// <summary>
        /// ActiveChanged follows each SetActive made through here.
        /// </summary>
        private void ChangeActive(bool value)
        {
            gameObject.SetActive(value);
            ActiveChanged(value);
        }
    }
}
