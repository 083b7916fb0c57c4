/*
 * Scroll content for one achievement, whose state is read live from the user's achievements by id
 * on each access. OnRewardAnimationEnd is a static callback shared by all items.
 */
using BelriNex.Model.Config;
using BelriNex.Model.User;
using System;
using BelriNex.Model.Types;
using UnityEngine;

namespace BelriNex.Unity.Game.Ui.Scroll
{
    public class AchievementItemContent : AchievementContentBase
    {
        public AchievementItemContent(Vector2 size, AchievementId id) : base(size)
        {
            Id = id;
        }

        public AchievementId Id { get; private set; }

        public AchievementState State
        {
            get { return Share.User.Achievements[Id]; }
        }

        public override bool CanCollect()
        {
            AchievementState state = State;
            // A reward is collectable while the reached level exceeds the collected one; for
            // example, level 3 with 1 collected gives true, and 3 with 3 gives false.
            return state.Level > state.Collected;
        }

        public override string ToString()
        {
            return string.Format("Achieve {0}", Id);
        }

        public static Action OnRewardAnimationEnd;
    }
}
