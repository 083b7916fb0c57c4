/*
 * Sets up block serialization of a ClanWar under a fixed signature and version. It registers
 * versioned handlers that read and write the war's Info and Battles blocks through the given IO
 * provider.
 */
using System;
using Common.Nexus;
using Common.Objects;
using Model.Types;
using BelriNex.Model.Types;
using BelriNex.Model.User;

namespace BelriNex.Model.ClanWar
{
    public class ClanWarSerialization : BlockSerialization<ClanWar, ClanWarBlock>
    {
        private const int Signature = 0x5C3A3CE8;
        public const int Version = 1;

        public ClanWarSerialization(LogMaker.Factory logFactory, IVersionedIoProvider ioProvider, bool onlyLatest) :
            base(logFactory, Signature, Version, onlyLatest)
        {
            VersionedHandler(ClanWarBlock.Info, ioProvider, clanWar => clanWar.Info, false);
            VersionedHandler(ClanWarBlock.Battles, ioProvider, clanWar => clanWar.Battles, false);
        }
    }
}
