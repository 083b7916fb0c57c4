/*
 * Config item for hero descriptions, identified by ConfigItemId.Hero and the Sign constant.
 * FindByUnit returns the first hero whose UnitDescription equals the unit id, or null when none
 * matches.
 */
using System.Linq;
using Common.Nexus;

namespace BelriNex.Model.Config {
    public class HeroConfig : ConfigItemBase<HeroDescription> {
        public const uint Sign = 0x86C30005;

        public HeroConfig(LogMaker.Factory logFactory, IIoProvider ioProvider)
            : base(logFactory, ConfigItemId.Hero, Sign, new ConfigSerialization<HeroConfig>(ioProvider)) {
        }

        public HeroDescription FindByUnit(int unitId) {
            return Descriptions.FirstOrDefault(hd => hd.UnitDescription == unitId);
        }
    }
}
