/*
 * Unit config table holding UnitDescription entries, registered under the Unit config id and its
 * own sign for serialization.
 */
using Common.Nexus;
using BelriNex.Model.Types;

namespace BelriNex.Model.Config
{
    public class UnitConfig : ConfigItemBase<UnitDescription>
    {
        private const uint Sign = 0x1d0d0009;

        public UnitConfig(LogMaker.Factory logFactory, IIoProvider ioProvider)
            : base(logFactory, ConfigItemId.Unit, Sign, new ConfigSerialization<UnitConfig>(ioProvider))
        {
        }
    }
}
