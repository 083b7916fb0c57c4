using System;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

namespace BelriNex.Unity.Game.Ui.Scroll
{
    /// <summary>
    /// A panel of a VerticalScrollOptimizer list, refilled whenever it is given another item's
    /// content.
    /// </summary>
    public abstract class RealScrollItem<T> : MonoBehaviour where T : class, IScrollItemContent
    {
        private GameObject _gameObject;

        public T Content { get; private set; }

        public GameObject GameObject
        {
            get { return _gameObject ?? (_gameObject = gameObject); }
        }

        public RectTransform Rect
        {
            get { return (RectTransform)transform; }
        }

        public void SetContent(T content)
        {
            Content = content;
            ApplyContent();
        }

        protected abstract void ApplyContent();

        /// <summary>
        /// Waits a frame for the layout of new content, then reports the panel's measured size to
        /// content that can be resized, and calls onReset.
        /// </summary>
        protected IEnumerator ResetSize(T content, Action onReset = null)
        {
            yield return null;
            var resizable = content as IResizableScrollItem;
            if (resizable == null || content != Content)
                yield break;
            LayoutRebuilder.ForceRebuildLayoutImmediate(Rect);
            resizable.ResetSize(Rect.rect.width, LayoutUtility.GetPreferredHeight(Rect));
            if (onReset != null)
                onReset();
        }
    }
}
