/*
 * Spell config table holding SpellDescription entries, registered under the Spell config id and
 * its own sign for serialization.
 */
using Common.Nexus;
using BelriNex.Model.Types;

namespace BelriNex.Model.Config
{
    public class SpellConfig : ConfigItemBase<SpellDescription>
    {
        private const uint Sign = 0xA44E0004;

        public SpellConfig(LogMaker.Factory logFactory, IIoProvider ioProvider)
            : base(logFactory, ConfigItemId.Spell, Sign, new ConfigSerialization<SpellConfig>(ioProvider))
        {
        }
    }
}
