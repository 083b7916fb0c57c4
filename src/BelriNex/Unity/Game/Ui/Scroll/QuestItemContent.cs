using System;
using BelriNex.Model.Config;
using UnityEngine;

namespace BelriNex.Unity.Game.Ui.Scroll
{
    public class QuestItemContent : AchievementContentBase
    {
        public QuestItemContent(Vector2 size, int id, ProgressConditionVisitor progress) : base(size)
        {
            Id = id;
            Progress = progress;
        }

        public int Id { get; private set; }

        /// <summary>
        /// Shared by every quest of the list; it is set to a quest's config when its panel fills.
        /// </summary>
        public ProgressConditionVisitor Progress { get; private set; }

        public override bool CanCollect()
        {
            return Share.Quests.Collectable.Contains(Id);
        }

        public override string ToString()
        {
            return string.Format("Quest {0}", Id);
        }

        public static Action OnRewardAnimationEnd;
    }
}
