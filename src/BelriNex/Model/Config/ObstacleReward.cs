/*
 * One obstacle reward entry: a count, a probability and an HQ level.
 */
namespace BelriNex.Model.Config
{
    public struct ObstacleReward
    {
        public int Count;
        public int Probability;
        public int HqLevel;

        public override string ToString()
        {
            return string.Format( "{{Count: {0}, Probability: {1}, HqLevel: {2}}}", Count, Probability, HqLevel );
        }
    }
}
