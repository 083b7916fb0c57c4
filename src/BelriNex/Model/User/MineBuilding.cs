/*
 * Models a resource mine whose stock is derived from time rather than stored: the amount available
 * comes from the time since `ProductionStart`, capped at the level's capacity. A boost window
 * lengthens the counted time wherever it overlaps the production period. Collecting, partial
 * collecting and skipping time all work by moving `ProductionStart` or the boost window and then
 * calling `Modified`. The level's production is an hourly rate, so amounts and times are converted
 * through milliseconds per hour.
 */
using System;
using System.Text;
using Common.Nexus;
using BelriNex.Model.Config;

namespace BelriNex.Model.User
{
    public class MineBuilding : Building, ISkipable, IBoostable
    {
        public const int MinCountToCollect = 5;
        public const float MinPercentToCollect = 0.004f;
        private const int MillisecondsPerHour = 3600000;

        public MineBuilding()
        {
        }

        public DateTime ProductionStart { get; internal set; }

        public DateTime BoostStart { get; internal set; }
        public DateTime BoostStop { get; internal set; }
        public TimeSpan BoostLeft { get { return TimeSpan.Zero; } }

        public bool CanBeCollected
        {
            // The threshold is the larger of 0.4% of capacity and 5 per level. With capacity 10000
            // at level 3, that is max(40, 15) = 40, so at least 40 units must have built up, and
            // never while under construction.
            get { return ResourceAvailable() >= Math.Max(MineLevel.Capacity * MinPercentToCollect, MinCountToCollect * Level) && !UnderConstruction; }
        }

        public MineLevel MineLevel { get { return (MineLevel)LevelDescription; } }

        BoostConfig IBoostable.Config { get { return MineLevel.Boost; } }

        /// <summary>
        /// `preLeft` is 0 here, so `preMs` is 0 and in both branches production restarts at the
        /// `finish` time.
        /// </summary>
        public override void DoneConstruction(DateTime start, DateTime finish)
        {
            if (Level > 0)
            {
                int preLeft = 0;
                var next = (MineLevel)NextLevelDescription;
                long preMs = (long)preLeft * MillisecondsPerHour / next.Production; 
                ProductionStart = finish - TimeSpan.FromMilliseconds(preMs);
            }
            else
                ProductionStart = finish;
            base.DoneConstruction(start, finish);
            Modified();
        }

        /// <summary>
        /// Counts the time from `ProductionStart` to `when` (the parent's current time by default).
        /// The part overlapping the boost window is counted `Power` times in total. With 2 h
        /// elapsed, a 1 h overlap and Power 2, 3 h are counted; at 100 per hour that is 300, cut
        /// down to capacity if larger. The result is 0 before production starts or at level 0 or
        /// below.
        /// </summary>
        public int ResourceAvailable(DateTime? preWhen = null)
        {
            DateTime when = preWhen != null ? preWhen.Value : Parent.Now;
            if (when < ProductionStart || Level <= 0)
                return 0;
            var duration = when - ProductionStart;
            var pivotStart = MathUtils.Max(ProductionStart, BoostStart);
            var pivotStop = MathUtils.Min(when, BoostStop);
            if (pivotStop > pivotStart)
            {
                var config = BoostableUtils.BoostConfig(this);
                if (config.Power != 0)
                {
                    duration += (pivotStop - pivotStart).Mul(config.Power - 1);
                }
                
            }
            var levelParams = MineLevel; 
            return (int)Math.Min(levelParams.Capacity, levelParams.Production * duration.TotalMilliseconds / MillisecondsPerHour);
        }

        public bool CanCollectNow()
        {
            return ResourceAvailable() > 0;
        }

        public override int ExtraBlock
        {
            get { return 2; }
        }

        public override void Accept(IBuildingVisitor visitor)
        {
            visitor.Visit(this);
        }

        /// <summary>
        /// Collects everything available and restarts production at the current time. The boost
        /// window is left unchanged, so any remaining boost time still applies after collecting.
        /// </summary>
        public int TakeResources()
        {
            var assets = ResourceAvailable();
            if (assets > 0)
            {
                ProductionStart = Parent.Now;
                Modified();
            }
            return assets;
        }

        /// <summary>
        /// Backdates `ProductionStart` so that the remainder is exactly what has built up at the
        /// base rate. With 500 available and 200 taken, the remaining 300 at 100 per hour moves the
        /// start back 3 h. The remainder never goes below zero.
        /// </summary>
        public void TakeResources(int amount)
        {
            if (amount > 0)
            {
                var assets = ResourceAvailable() - amount;
                if (assets < 0)
                    assets = 0;
                long ms = (long)assets * MillisecondsPerHour / MineLevel.Production;
                ProductionStart = Parent.Now - TimeSpan.FromMilliseconds(ms);
                Modified();
            }
        }

        protected override void AppendFields(StringBuilder builder)
        {
            base.AppendFields(builder);
            builder.Append(",productionStart=").Append(ProductionStart);
            builder.Append(",available=").Append(ResourceAvailable());
        }

        public override BuildingFill Fill
        {
            // The fill shown is the available amount as a fraction of capacity.
            get { return BuildingUtils.PercentToFill((float)ResourceAvailable() / MineLevel.Capacity); }
            set { throw new NotSupportedException(); }
        }

        /// <summary>
        /// Moves the production start and the boost window back by `duration`, which makes more
        /// stock build up. The first check stops the production start from being moved below
        /// `DateTime.MinValue`. A boost start of `MinValue` means no boost was ever set, so the
        /// window is left alone.
        /// </summary>
        public void SkipTime(TimeSpan duration)
        {
            if (DateTime.MinValue + duration < ProductionStart)
            {
                ProductionStart -= duration;
            }
            if (BoostStart > DateTime.MinValue)
            {
                BoostStart -= duration;
                BoostStop -= duration;
            }
            Modified();
        }

        public void Boost()
        {
            BoostStart = Parent.Now;
            BoostStop = BoostStart + BoostableUtils.BoostConfig(this).Duration;
            Modified();
            Parent.NotifyChanged(this, BuildingChangeReason.Boosted);
        }

        /// <summary>
        /// The time at which capacity is reached at the base production rate, without any boost.
        /// Under construction it returns `DateTime.MinValue`.
        /// </summary>
        public DateTime FullTime()
        {
            if (UnderConstruction)
                return DateTime.MinValue;
            var levelParams = MineLevel;
            long duration = (long)levelParams.Capacity * MillisecondsPerHour / levelParams.Production;
            return ProductionStart + TimeSpan.FromMilliseconds(duration);
        }
    }
}
