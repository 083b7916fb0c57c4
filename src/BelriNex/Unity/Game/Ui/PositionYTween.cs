/*
 * Reuses ScaleTween's interpolation of Tween.Value between from and to, but writes it to the
 * target's local Y position.
 */
namespace BelriNex.Unity.Game.Ui
{
    using BelriNex.Unity.Game.Ui.Common;
    using UnityEngine;

    public class PositionYTween : ScaleTween
    {
        public PositionYTween(Transform target, float from, float to): base(target, from, to) { }

        protected override void UpdateValues()
        {
            var pos = this.Target.localPosition;
            // Only y is replaced; the local x and z from the current position are kept.
            pos.y = Tween.Value;
            this.Target.transform.localPosition = pos;
        }
    }
}
