/*
 * Map cell content for a work: id, name, duration, reward, recharge time, a gating condition and
 * an artifact id. PveMapConfig indexes works by Id.
 */
namespace BelriNex.Model.Config
{
    using System;

    using global::Common.Nexus;

    using BelriNex.Model.Types;

    public class PveWork : ICellContent
    {
        public int Id;
        public string Name;
        public TimeSpan Time;
        public Resources Reward;
        public TimeSpan Recharge;
        public IQuestCondition Condition;
        public int Artifact;

        public void Accept(ICellContentVisitor visitor)
        {
            visitor.Visit(this);
        }
    }
}
