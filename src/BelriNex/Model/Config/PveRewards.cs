/*
 * Weighted random reward table. Assigning Rewards recomputes TotalWeight, and Generate picks one
 * entry in proportion to its weight.
 */
namespace BelriNex.Model.Config
{
    using System;
    using System.Linq;

    using global::Common.Nexus;

    using BelriNex.Model.Types;

    public class PveRewards
    {
        /// <summary>
        /// Shared instance with no rewards, so Generate on it returns empty resources.
        /// </summary>
        public static readonly PveRewards Empty = new PveRewards();

        public int TotalWeight { get; private set; }
        private PveReward[] _rewards;

        public PveReward[] Rewards
        {
            get { return _rewards; }
            set
            {
                _rewards = value;
                UpdateRewards();
            }
        }

        public override string ToString()
        {
            return string.Format("{0}", Output.Enumerable(Rewards));
        }

        private void UpdateRewards()
        {
            // Null rewards give a total of 0.
            TotalWeight = _rewards != null ? _rewards.Sum( reward => reward.Weight ) : 0;
        }

        public Resources Generate( System.Random random )
        {
            if(_rewards != null)
            {
                // Picks n in [0, TotalWeight) and subtracts weights until n drops below 0.
                // Example: weights 3 and 1 pick the first entry for n 0-2 and the second for n 3.
                // An empty array gives TotalWeight 0, and the result is empty resources.
                int n = random.Next( TotalWeight );
                for (int i = 0; i != _rewards.Length; ++i )
                {
                    n -= _rewards[ i ].Weight;
                    if(n < 0)
                    {
                        return Resources.FromCost( _rewards[ i ].Reward );
                    }
                }
            }
            return new Resources();
        }
    }
}
