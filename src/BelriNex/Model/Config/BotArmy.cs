/*
 * Dto for a bot army whose unit ids and counts sit in parallel arrays; Count is taken from Units
 * alone.
 */
using Common.Nexus;

namespace BelriNex.Model.Config
{
    [Dto]
    public class BotArmy
    {
        public int Id;
        public int[] Units;
        public int[] Counts;

        public BotArmy() { }

        public int Count { get { return Units.Length; } }
    }
}
