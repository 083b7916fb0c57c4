/*
 * Laboratory building that runs one weapon research at a time. Start records the weapon and the
 * start time, Busy holds while that time is set, and the finish time comes from the research
 * duration in config. Complete applies the learned level and clears the start time once enough
 * time has passed or when forced; SkipTime shifts the start earlier so the research finishes
 * sooner.
 */
using System;
using System.Text;
using BelriNex.Model.Config;
using BelriNex.Model.Types;

namespace BelriNex.Model.User
{
    public class LaboratoryBuilding : Building, ICompletable, ISkipable
    {
        public LaboratoryBuilding()
        {
        }

        public DateTime ResearchStart { get; internal set; }
        public WeaponType ResearchType { get; internal set; }
        public int ResearchId { get; internal set; }
        public int ResearchLevel { get; internal set; }
        public bool ImmediateCompleteAvailable { get { return true; } }

        public bool Busy
        {
            // The default DateTime is the idle marker; Complete resets to it.
            get { return ResearchStart != default(DateTime); }
        }

        public BuildingConfig BuildingConfig { get { return Parent.Config.Building; } }

        public DateTime StartTime { get { return ResearchStart; } }

        public DateTime FinishTime { get { return ResearchStart + RequiredDuration; } }

        public TimeSpan TimeLeft { get { return FinishTime - Parent.Now; } }

        public TimeSpan RequiredDuration
        {
            get { return Parent.Config.Research.Get(ResearchType, ResearchId, ResearchLevel).ResearchTime; }
        }

        bool ICompletable.FreeComplete { get { return false; } }
        ImmediateType ICompletable.ImmediateType { get { return ImmediateType.Default; } }

        public override void Accept(IBuildingVisitor visitor)
        {
            visitor.Visit(this);
        }

        public override int ExtraBlock { get { return 5; } }
        protected override void AppendFields(StringBuilder builder)
        {
            base.AppendFields(builder);
            builder.Append(",researchStart=").Append(ResearchStart);
            if (Busy)
            {
                builder.Append(",researchType=").Append(ResearchType);
                builder.Append(",researchId=").Append(ResearchId);
                builder.Append(",researchLevel=").Append(ResearchLevel);
            }
        }

        /// <summary>
        /// Does not check Busy, so a running research is replaced.
        /// </summary>
        public void Start(WeaponType type, int id, int level)
        {
            ResearchStart = Parent.Now;
            ResearchType = type;
            ResearchId = id;
            ResearchLevel = level;
            Modified();
        }

        public void Complete(bool forced)
        {
            if (!Busy)
                return;
            // Forced completion treats the elapsed time as unlimited, so it always finishes.
            var left = forced ? TimeSpan.MaxValue : Parent.Now - ResearchStart;
            if (left >= RequiredDuration)
            {
                Parent.Research.ChangeLearnedLevel(ResearchType, ResearchId, ResearchLevel);
                ResearchStart = default(DateTime);
                Modified();
            }
        }

        public void SkipTime(TimeSpan duration)
        {
            if (Busy)
            {
                // Moving the start back lengthens the elapsed time: a 2 hour research started 90
                // minutes ago reaches 150 minutes after skipping 1 hour, and the next Complete
                // finishes it.
                ResearchStart -= duration;
                Modified();
            }
        }
    }
}
