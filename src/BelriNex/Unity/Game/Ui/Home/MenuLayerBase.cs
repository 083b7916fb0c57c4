/*
 * Base for popup menus placed beside a screen point, with an arrow pointing back at it. OpenMenu
 * brings the layer to the front, activates it and forces a canvas update so sizes are current,
 * then places the menu. Vertically, the menu is kept on screen and the arrow is shifted to keep
 * pointing at the point. Horizontally, it goes to the right of the point or is flipped to the left
 * with the arrow mirrored.
 */
namespace BelriNex.Unity.Game.Ui.Home
{
    using UnityEngine;
    using UnityEngine.UI;

    using global::Unity.GameEngine;
    using global::Unity.Utils;

    public abstract class MenuLayerBase: UiLayerBase
    {
        /// <summary>
        /// Auto places the menu to the right unless it would run past the screen edge; Left and
        /// Right force a side.
        /// </summary>
        protected enum Side
        {
            Auto,
            Left,
            Right
        }

        public GameObject Menu;
        public RectTransform Source;

        private void SetPosition(Vector2 position, Side sourceSide)
        {
            var rect = Menu.RectTransform();
            var scale = rect.lossyScale;
            var height = rect.GetHeight() * scale.y;
            var width = rect.GetWidth() * scale.x;

            // Space left below and above a menu centred on position.y, in scaled screen units; a
            // negative value means an overflow.
            var bottom = position.y - height/2;
            var top = Screen.height - position.y - height/2;

            var sourceLocalPos = Source.localPosition;
            // For example, position.y = 50 and height 200 give bottom = -50, so the menu moves up
            // by 50 and Source is set to local y -50 to keep the arrow near the original point.
            if (bottom < 0)
            {
                Source.localPosition = new Vector3(sourceLocalPos.x, bottom, sourceLocalPos.z);
                position.y -= bottom;
            }
            else if (top < 0)
            {
                Source.localPosition = new Vector3(sourceLocalPos.x, -top, sourceLocalPos.z);
                position.y += top;
            }
            else
            {
                Source.localPosition = new Vector3(sourceLocalPos.x, 0f, sourceLocalPos.z);
            }

            var arrowWidth = Source.GetChild(0).RectTransform().GetWidth() * Mathf.Abs(Source.lossyScale.x);

            bool isWidthExceed;
            switch (sourceSide)
            {
                default:
                    isWidthExceed = position.x + width + arrowWidth > Screen.width;
                    break;
                case Side.Left:
                    isWidthExceed = true;
                    break;
                case Side.Right:
                    isWidthExceed = false;
                    break;
            }
            // On the left side, x is clamped at 0, Source becomes the second child, and its x
            // scale of -1 mirrors the arrow. On the right side, x is clamped so the menu ends no
            // later than Screen.width.
            if (isWidthExceed)
            {
                position.x = Mathf.Max(position.x - width - arrowWidth, 0f);
                Source.SetSiblingIndex(1);
                Source.localScale = new Vector3(-1f, 1f, 1f);
            }
            else
            {
                position.x = Mathf.Min(position.x + arrowWidth, Screen.width - width);
                Source.SetSiblingIndex(0);
                Source.localScale = new Vector3(1f, 1f, 1f);
            }

            LayoutRebuilder.MarkLayoutForRebuild(rect);

            rect.position = position;
        }

        public void CloseMenu()
        {
            Active = false;
        }

        protected void OpenMenu(Vector2 position, Side sourceSide)
        {
            gameObject.transform.SetAsLastSibling();
            Active = true;

            Canvas.ForceUpdateCanvases();

            SetPosition(position, sourceSide);
        }

        protected void OpenMenu()
        {
            // Opens at the current mouse position with the side chosen automatically.
            OpenMenu(Input.mousePosition, Side.Auto);
        }
    }
}
