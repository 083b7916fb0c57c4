/*
 * Base content for achievement items in a scroll list: it holds the item size the scroll uses and
 * makes subclasses say whether a reward can be collected. The static OnTakeReward callback is
 * shared by all instances.
 */
using BelriNex.Unity.Game.Ui.Scroll;
using System;
using UnityEngine;
using Unity.Localization;
using Unity.Utils;
using BelriNex.Model.Config;
using BelriNex.Model.Types;
using BelriNex.Model.User;

namespace BelriNex.Unity.Game.Ui.Scroll
{
    public abstract class AchievementContentBase : IScrollItemContent
    {
        public static Action<PanelWithRewardAnimationBase> OnTakeReward;

        public Vector2 Size { get; protected set; }

        public abstract bool CanCollect();

        protected AchievementContentBase(Vector2 size)
        {
            Size = size;
        }
    }

}
