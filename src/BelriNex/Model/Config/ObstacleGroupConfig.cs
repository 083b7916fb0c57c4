/*
 * Settings for one obstacle group: its generation config and an initial count.
 */
namespace BelriNex.Model.Config
{
    public struct ObstacleGroupConfig
    {
        public GenerationConfig Generation;
        public int Initial;

        public override string ToString()
        {
            return string.Format( "{{Generation: {0}, Initial: {1}}}", Generation, Initial );
        }
    }
}
