/*
 * A UI layer for help tips that starts hidden when its scene activates and hides itself once the
 * event system deselects it. Activating a tip selects its GameObject. The _inSelection flag
 * ignores any deselect raised during that call, so the tip is not closed by its own activation.
 */
using UnityEngine;
using UnityEngine.EventSystems;

namespace Unity.GameEngine
{
    /// <summary>
    /// This scene can be opened to show help tips.
    /// </summary>
    public abstract class TipLayer : UiLayerBase, IDeselectHandler
    {
        public RectTransform BroderObject;
        private bool _inSelection;

        public override void OnSceneActivated()
        {
            // Overrides the base, which shows layers on scene activation, so tips open only when
            // asked.
            Active = false;
        }

        public override bool Active
        {
            get
            {
                return base.Active;
            }
            set
            {
                // Prevents disabling active tips.
                if (value && Disabling)
                {
                    DisableOnAnimationEnd = false;
                    gameObject.SetActive(false);
                }
                base.Active = value;
            }
        }

        protected override void ActiveChanged(bool value)
        {
            base.ActiveChanged(value);
            if (value)
            {
                _inSelection = true;
                try
                {
                    Scene.UiEngine.EventSystem.SetSelectedGameObject(gameObject);
                }
                finally
                {
                    _inSelection = false;
                }
            }
        }

        void IDeselectHandler.OnDeselect(BaseEventData eventData)
        {
            if (!_inSelection)
            {
                Active = false;
            }
        }
    }
}
