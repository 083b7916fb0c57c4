/*
 * Config item of obstacle descriptions, plus obstacle group settings and a versioned list of
 * initial obstacles. The constructor hands ConfigItemId.Obstacle, Sign and a
 * ConfigSerialization<ObstacleConfig> to the base class.
 */
namespace BelriNex.Model.Config
{
    using global::Common.Geometry;
    using global::Common.Nexus;

    using BelriNex.Model.Types;

    public class ObstacleConfig : ConfigItemBase<ObstacleDescription>
    {
        const uint Sign = 0xDEB4000B;

        public ObstacleGroupConfig[] Groups;
        public int InitialObstaclesVersion;
        public InitialObstacle[] InitialObstacles;

        public ObstacleConfig( LogMaker.Factory logFactory, IIoProvider ioProvider ) : base( logFactory, ConfigItemId.Obstacle, Sign, new ConfigSerialization<ObstacleConfig>( ioProvider ) )
        {
        }
    }
}
