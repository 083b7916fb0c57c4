/*
 * Calls PlaceSpriteBorders(-1) on the Image attached to this object. It does so on enable,
 * whenever the rect's dimensions change, and every Update, including in edit mode because of
 * ExecuteInEditMode. The RectTransform and Image are fetched once and cached. As an
 * ILayoutSelfController, its layout callbacks are empty, so the layout pass itself changes nothing
 * here. Every path goes through IsActive, so a disabled component or an inactive object does no
 * work.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Unity.Utils
{
    [ExecuteInEditMode]
    [RequireComponent(typeof(Image))]
    public class ImageBorderPlacer : UIBehaviour, ILayoutSelfController
    {
        #region Local Variables

        /// <summary>
        /// NonSerialized keeps the cached reference out of the saved scene. It is looked up again
        /// on first use after loading.
        /// </summary>
        [System.NonSerialized] private RectTransform m_Rect;
        private RectTransform rectTransform
        {
            get
            {
                if (m_Rect == null)
                    m_Rect = GetComponent<RectTransform>();
                return m_Rect;
            }
        }
        [System.NonSerialized] private Image m_Image;
        private Image image
        {
            get
            {
                if (m_Image == null)
                    m_Image = GetComponent<Image>();
                return m_Image;
            }
        }
        private DrivenRectTransformTracker m_Tracker;

        #endregion  //Local Variables

        #region Monobehaviour Messages

        protected ImageBorderPlacer() {}

        protected override void OnEnable()
        {
            base.OnEnable();
            SetDirty();
        }

        protected override void OnDisable()
        {
            // On disable, any driven properties are released and the layout is marked for rebuild,
            // so surrounding layouts recompute without this component.
            m_Tracker.Clear();
            LayoutRebuilder.MarkLayoutForRebuild(rectTransform);
            base.OnDisable();
        }

        protected override void OnRectTransformDimensionsChange()
        {
            UpdateRect();
        }

        /// <summary>
        /// Runs every frame, so the borders are placed again even when no dimension change was
        /// reported.
        /// </summary>
        public void Update()
        {
            UpdateRect();
        }

        #endregion  //Monobehaviour Messages

        #region Private Methods

        private void UpdateRect()
        {
            // IsActive is false while the component is disabled or its object is inactive in the
            // hierarchy.
            if (!IsActive())
                return;

            image.PlaceSpriteBorders(-1);
        }

        #endregion

        #region Interface Implementation

        /// <summary>
        /// Callback for when properties of the layout element have been updated.
        /// </summary>
        public virtual void SetLayoutHorizontal() {}
        public virtual void SetLayoutVertical() {}

        #endregion

        #region Public Methods

        protected void SetDirty()
        {
            if (!IsActive())
                return;

            UpdateRect();
        }

        #endregion
    }
} // Namespace Unity.Utils
