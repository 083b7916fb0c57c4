/*
 * Reports the size of a scroll item's content.
 */
using UnityEngine;

namespace BelriNex.Unity.Game.Ui.Scroll {
    public interface IScrollItemContent {
        Vector2 Size { get; }
    }
}
