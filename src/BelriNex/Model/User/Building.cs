/*
 * Defines the base for placed buildings, which holds level, position and rotation and looks up
 * size and level data from its BuildingDescription. BuilderBuilding is a concrete subclass that
 * dispatches itself to a visitor. Changes are reported back to the owning Buildings through its
 * Modified, SetModified and City mask calls, so most members need Parent to be set. The TryUpdate
 * helpers copy new values over old ones and raise a shared changed flag.
 */
using System;
using Common.Geometry;
using System.Text;
using System.Collections.Generic;
using BelriNex.Model.Config;

namespace BelriNex.Model.User
{
    public class BuilderBuilding : Building
    {
        /// <summary>
        /// Double dispatch: the visitor receives the concrete type.
        /// </summary>
        public override void Accept(IBuildingVisitor visitor) { visitor.Visit(this); }
    }

    public abstract class Building : IBuilding, ICityObject
    {
        public int Index;

        public abstract void Accept(IBuildingVisitor visitor);
        protected Building() { }

        public Buildings Parent { get; internal set; }

        public BuildingDescription Description { get; internal set; }

        public int Level { get; internal set; }

        public FVector Position { get; internal set; }

        public Rotation Rotation { get; internal set; }

        /// <summary>
        /// Derived on each read from the rotation, so rotating a building changes its footprint.
        /// </summary>
        public FSize Size { get { return Description.Size(Rotation); } }

        public DateTime Now { get { return Parent.Now; } }

        public virtual BuildingFill Fill { get; set; }

        public bool UpgradeAvailable
        {
            // True when a higher level exists, the current level is marked upgradable, and the
            // next level's RequiresHq does not exceed the HQ description's MaxLevel.
            get { return Level < Description.MaxLevel && LevelDescription.Upgradable && Description.Level(Level + 1).RequiresHq <= BuildingsUtils.Hq(Parent).Description.MaxLevel; }
        }

        public bool UnderConstruction { get { return BuildingUtils.Worker(this) != null; } }

        public int DescriptionId { get { return Description.Id; } }

        protected void Modified()
        {
            // Marks the block given by ExtraBlock in Parent.Modified.
            Parent.Modified.Set(ExtraBlock);
        }

        public virtual void Init() { }

        public virtual void InitConstruction() { Level = 0; }

        /// <summary>
        /// Upgradable levels step up by one; otherwise the level is set to the HQ's level. The
        /// block is marked only when a subclass overrides ExtraBlock.
        /// </summary>
        public virtual void DoneConstruction(DateTime start, DateTime finish)
        {
            if (LevelDescription.Upgradable) Level++;
            else Level = BuildingsUtils.HqLevel(Parent);

            var b = ExtraBlock;
            if (b != -1) Parent.Modified.Set(b);
        }

        public virtual void Added() { }

        public BuildingLevel LevelDescription { get { return Description.Level(Level); } }

        public BuildingLevel NextLevelDescription { get { return Description.Level(Level + 1); } }

        public BuildingLevel MaxLevelDescription { get { return Description.Level(Description.MaxLevel); } }

        /// <summary>
        /// InitConstruction resets Level to 0, so a building counts as constructed only once the
        /// first construction finishes.
        /// </summary>
        public bool Constructed { get { return Level > 0; } }

        /// <summary>
        /// -1 means the building has no extra block of its own.
        /// </summary>
        public virtual int ExtraBlock { get { return -1; } }

        protected virtual void AppendFields(StringBuilder builder)
        {
            builder.Append(", Type=").Append(Description.Id);
            builder.Append(", Index=").Append(Index);
            builder.Append(", Level=").Append(Level);
            builder.Append(", Center=").Append(Position);
        }

        public override string ToString()
        {
            // The namespace prefix is stripped, giving e.g. "[BuilderBuilding, Type=…, Index=…,
            // Level=…, Center=…]"; a name without a dot is kept whole, since LastIndexOf then
            // yields -1 + 1 = 0.
            var classname = GetType().ToString();
            var lastIndexOf = classname.LastIndexOf('.') + 1;
            var stringBuilder = new StringBuilder();
            stringBuilder.Append('[');
            stringBuilder.Append(classname, lastIndexOf, classname.Length - lastIndexOf);
            AppendFields(stringBuilder);
            stringBuilder.Append(']');
            return stringBuilder.ToString();
        }

        internal void Locate(FVector p, Rotation rotation)
        {
            // The old footprint must be cleared while Position and Rotation still hold their old
            // values; clearing afterwards would clear the new area instead.
            if (Parent != null) Parent.City.ClearMask(this.ObjectRect(), true);
            Position = p;
            Rotation = rotation;
            if (Parent != null)
            {
                Parent.City.SetMask(this, false, false);
                Parent.SetModified(UserBlock.Header);
            }
        }

        /// <summary>
        /// Only ever sets changed to true, so one flag can gather the results of several calls.
        /// </summary>
        protected static void TryUpdatePrimitive<TValue>(ref TValue exists, ref TValue newValue, ref bool changed) { if (!exists.Equals(newValue)) { exists = newValue; changed = true; } }

        protected static void TryUpdate(ref int exists, ref int newValue, ref bool changed) { TryUpdatePrimitive(ref exists, ref newValue, ref changed); }

        protected static void TryUpdate(ref DateTime exists, ref DateTime newValue, ref bool changed) { TryUpdatePrimitive(ref exists, ref newValue, ref changed); }

        /// <summary>
        /// Overwrites the shared prefix, then appends extra items or removes surplus items from the
        /// end; e.g. [1,2,3,4] updated with [1,5] becomes [1,5] after removing indices 3 and then
        /// 2.
        /// </summary>
        protected static void TryUpdate<TValue>(IList<TValue> exists, IList<TValue> newValue, ref bool changed)
        {
            var existsCount = exists.Count;
            var newCount = newValue.Count;
            var min = Math.Min(existsCount, newCount);
            for (var i = 0; i != min; i++) { if (!exists[i].Equals(newValue[i])) { exists[i] = newValue[i]; changed = true; } }

            if (min < newCount)
            {
                changed = true;
                exists.Add(newValue[min]);
                while (++min != newCount) { exists.Add(newValue[min]); }
            }
            else if (min < existsCount)
            {
                changed = true;
                exists.RemoveAt(--existsCount);
                while (existsCount-- > min) { exists.RemoveAt(existsCount); }
            }
        }
    }
}
