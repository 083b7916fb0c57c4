/*
 * Config item with assorted clan, ad and naming settings, registered under ConfigItemId.Misc. The
 * constructor passes that id, Sign and a ConfigSerialization<MiscConfig> bound to the given IO
 * provider to the base ConfigItem, and nothing here sets the fields.
 */
namespace BelriNex.Model.Config
{
    using System.Collections.Generic;

    using global::Common.Geometry;
    using global::Common.Nexus;

    using BelriNex.Model.Types;

    public class MiscConfig : ConfigItem
    {
        /// <summary>
        /// Signature value handed to the base constructor together with the item id.
        /// </summary>
        public const uint Sign = 0x445F000A;

        public Cost ClanCost;
        public KeyValuePair<string, string>[] NameSumAward;
        public int AdSkipSeconds;
        public int AdGems;
        public int ClanReserveImmediateCost;
        public int ClanGifts;
        public bool ShowInviteMobile;
        public int[] RichCountries;

        public MiscConfig( LogMaker.Factory logFactory, IIoProvider ioProvider ) : base( logFactory, ConfigItemId.Misc, Sign, new ConfigSerialization<MiscConfig>(ioProvider) )
        {
        }
    }
}
