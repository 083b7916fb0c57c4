/*
 * One weighted reward choice: a cost and its selection weight.
 */
namespace BelriNex.Model.Config
{
    using global::Common.Nexus;

    using BelriNex.Model.Types;

    public class PveReward
    {
        public Cost Reward;
        public int Weight;

        public override string ToString()
        {
            return string.Format("{{Reward: {0}, Weight: {1}}}", Reward, Weight);
        }
    }
}
