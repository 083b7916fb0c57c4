/*
 * Config item for the PVE mode: two map configs and the monster config, with ConfigItemId.Pve and
 * Sign handed to the base class.
 */
namespace BelriNex.Model.Config
{
    using global::Common.Nexus;

    public class PveConfig : ConfigItem
    {
        public const uint Sign = 0x99F2000E;

        public PveMapConfig Map1;
        public PveMapConfig Map2;
        public PveMonsterConfig Monsters;

        public PveConfig( LogMaker.Factory logFactory, IIoProvider ioProvider ) : base( logFactory, ConfigItemId.Pve, Sign, new ConfigSerialization<PveConfig>( ioProvider ) )
        {
        }

        /// <summary>
        /// Index 0 gives Map1 and any other value gives Map2.
        /// </summary>
        public PveMapConfig Map(int n)
        {
            return n == 0 ? Map1 : Map2;
        }
    }
}
