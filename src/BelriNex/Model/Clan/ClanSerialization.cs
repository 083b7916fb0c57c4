/*
 * Reads and writes a Clan as separate numbered blocks through the BlockSerialization base. The
 * constructor registers one write/read pair for each of these: info, members, help requests, war
 * status (through a versioned handler) and a range of chat blocks. Each reader gets the block's
 * stored version and branches to decode older layouts, while the writers produce only the current
 * layout. After every block has been read, CompleteRead upgrades old war data and prunes
 * interactive messages. The mangled flag given at construction changes how members are written.
 */
using System;
using System.Linq;
using Common.Nexus;
using Common.Objects;
using Model.Messages;
using BelriNex.Model.Messages;
using Random = Common.Nexus.Random;

namespace BelriNex.Model.Clan
{
    public class ClanSerialization : BlockSerialization<Clan, ClanBlock>
    {
        private const int Signature = 0x29DE0965;
        /// <summary>
        /// Readers compare the stored block version against thresholds up to this value to pick the
        /// layout to decode.
        /// </summary>
        private const int Version = 9;
        private readonly bool _mangled;

        public ClanSerialization(LogMaker.Factory logFactory, IVersionedIoProvider ioProvider, bool onlyLatest, bool mangled)
            : base(logFactory, Signature, Version, onlyLatest)
        {
            _mangled = mangled;
            BlockHandler(ClanBlock.Info, WriteInfo, ReadInfo);
            BlockHandler(ClanBlock.Members, WriteMembers, ReadMembers);
            BlockHandler(ClanBlock.HelpRequests, WriteHelpRequests, ReadHelpRequests);
            VersionedHandler(ClanBlock.War, ioProvider, clan => clan.War, false);
            // Registers every block from ChatFirst through ChatLast; WriteChat turns the block
            // number back into a chat index.
            BlockHandlers(ClanBlock.ChatFirst, ClanBlock.ChatLast, WriteChat, ReadChat);
        }

        private static void ReadInfo(Clan clan, int block, int version, ByteReader reader)
        {
            // From version 3 the options are stored as a single record; earlier versions stored
            // name, icon, description and open flag as separate fields.
            if (version >= 3)
                clan.Options = ClanOptionsUtils.ReadClanOptions(reader);
            else
            {
                var name = reader.ReadString();
                var icon = reader.Read7BitEncodedInt();
                var desc = reader.ReadString();
                var open = ByteReaderUtils.ReadBool(reader);
                // If stripping TextMeshPro tags changes a legacy name, the stripped text is used,
                // padded with "a" to at least three characters; a name that strips down to "X"
                // becomes "Xaa".
                if (!string.IsNullOrEmpty(name))
                {
                    var diff = StringUtils.RemoveTextMeshProTags(name, false);
                    if (!diff.Equals(name))
                    {
                        for (; diff.Length < 3; diff += "a") ;
                        name = diff;
                    }
                }
                clan.Options = new ClanOptions {Name = name, Icon = icon, Description = desc, Open = open, Country = 643};
            }
            // Fields absent before versions 4 and 5 default to DateTime.MinValue and 0.
            clan.LastLeaderEnterInternal = version < 4 ? DateTime.MinValue : reader.ReadDateTime();
            clan.LeaderLanguageInternal = version < 5 ? 0 : reader.Read7BitEncodedInt();
            // An icon of 0 gets a random one packed into four bytes: logo in bits 0-7, style in
            // bits 8-15, and two further random values at bits 16 and 24. Style is drawn from 0-12
            // and shifted up by one when it is at least the logo, so it never equals the logo; for
            // example, logo 5 and a drawn style of 7 give style 8.
            if (clan.Options.Icon == 0)
            {
                var logo = Random.Next(14);
                var style = Random.Next(13);
                if (style >= logo)
                    ++style;
                clan.Options.Icon = logo + (style << 8) + (Random.Next(15) << 16) + (Random.Next(6) << 24);
                // Marks the info block as changed so the generated icon is written back on the
                // next save.
                clan.Modified.Set(block);
            }
            // Read after the icon step, which consumes no bytes, so the field order still matches
            // WriteInfo.
            clan.Exp = version < 6 ? 0 : reader.Read7BitEncodedLong();
        }

        /// <summary>
        /// With a non-null name, a clone of the options carries the replacement name, so the clan's
        /// own options stay unchanged. The field order must match the version 3+ branch of
        /// ReadInfo: options, then leader enter time, leader language and Exp.
        /// </summary>
        public static bool WriteInfo(Clan clan, int block, ByteWriter writer, string name)
        {
            if (name == null)
                ClanOptionsUtils.WriteClanOptions(writer, clan.Options);
            else
            {
                var options = clan.Options.Clone();
                options.Name = name;
                ClanOptionsUtils.WriteClanOptions(writer, options);
            }
            writer.WriteDateTime(clan.LastLeaderEnter);
            writer.Write7BitEncodedInt(clan.LeaderLanguage);
            writer.Write7BitEncodedLong(clan.Exp);
            return true;
        }

        private static bool WriteInfo(Clan clan, int block, ByteWriter writer)
        {
            return WriteInfo(clan, block, writer, null);
        }

        private static void ReadMembers(Clan clan, int block, int version, ByteReader reader)
        {
            // From version 8 the war-points dictionary comes before the member records.
            if (version >= 8)
                reader.ReadDictionary(clan.WarPoints, ObjectIdUtils.ReadObjectId, ByteReaderUtils.Read7BitEncodedInt);

            var now = DateTime.UtcNow;
            // Member records run until the block has no bytes left.
            while (reader.Left > 0)
            {
                ClanMember member;

                // In version 7 the war points follow the members. Each record's first integer is
                // peeked and the reader rewound; anything other than 6 is taken as the start of
                // the dictionary and ends the member loop.
                if (version == 7)
                {
                    var pos = reader.Position;
                    var subVer = reader.Read7BitEncodedInt();
                    reader.Rewind(pos);
                    if (subVer != 6)
                        break;
                }

                if (version >= 2)
                    member = ClanMemberUtils.ReadClanMember(reader);
                else
                {
                    var playerId = ObjectIdUtils.ReadObjectId(reader);
                    var rank = reader.ReadUInt8();

                    // Version 1 records hold only the player id and rank; the member data is
                    // default and the time is the current time.
                    member = new ClanMember(playerId, (ClanRank)rank, default(MemberData), DateTime.UtcNow);
                }
                clan.AddMember(member, false, now);
            }
            if (version == 7)
                reader.ReadDictionary(clan.WarPoints, ObjectIdUtils.ReadObjectId, ByteReaderUtils.Read7BitEncodedInt);
        }

        /// <summary>
        /// Always writes the version 8+ layout, with war points before members. When mangled, a
        /// single zero is written in place of the dictionary, and the flags are passed on to each
        /// member record.
        /// </summary>
        public static bool WriteMembers(Clan clan, int block, ByteWriter writer, bool mangled, bool fake)
        {
            if (mangled)
                writer.Write7BitEncodedInt(0);
            else
                writer.WriteDictionary(clan.WarPoints, ObjectIdUtils.WriteObjectId, ByteWriterUtils.Write7BitEncodedInt);
            foreach (var member in clan.Members)
                ClanMemberUtils.WriteClanMember(writer, member, mangled, fake);
            return true;
        }

        /// <summary>
        /// The private handler uses the mangled flag from the constructor and never writes fake
        /// members.
        /// </summary>
        private bool WriteMembers(Clan clan, int block, ByteWriter writer)
        {
            return WriteMembers(clan, block, writer, _mangled, false);
        }

        private static void ReadHelpRequests(Clan clan, int block, int version, ByteReader reader)
        {
            // Before version 9, help requests are read one after another until ReadHelpRequest
            // returns null. From version 9 there are two counted lists, gifts and then help
            // requests, matching WriteHelpRequests.
            if (version < 9)
            {
                for (; ; )
                {
                    var help = HelpRequestIo.ReadHelpRequest(reader);
                    if (help == null) break;

                    clan.InteractiveMessages.Add(help);
                }
            }
            else
            {
                var count = reader.Read7BitEncodedInt();
                while (count-- > 0)
                    clan.InteractiveMessages.Add(GiftsIo.ReadGifts(reader));
                count = reader.Read7BitEncodedInt();
                while (count-- > 0)
                    clan.InteractiveMessages.Add(HelpRequestIo.ReadHelpRequest(reader));
            }
        }

        private static bool WriteHelpRequests(Clan clan, int block, ByteWriter writer)
        {
            // Each list is prefixed with its count, gifts before help requests, which is the
            // version 9 layout ReadHelpRequests expects.
            var gifts = clan.InteractiveMessages.GetGifts();
            writer.Write7BitEncodedInt(gifts.Count);
            foreach (var pair in gifts)
                GiftsIo.WriteGifts(writer, pair);
            var helps = clan.InteractiveMessages.GetHelps();
            writer.Write7BitEncodedInt(helps.Count);
            foreach (var pair in helps)
                HelpRequestIo.WriteHelpRequest(writer, pair);
            return true;
        }

        private static void ReadChat(Clan clan, int block, int version, ByteReader reader)
        {
            // A chat block holds stored messages back to back until the block is exhausted.
            while (reader.Left > 0)
            {
                var message = StoredMessageIo.ReadStoredMessage(reader);
                clan.PutChatMessage(message);
            }
        }

        private static bool WriteChat(Clan clan, int block, ByteWriter writer)
        {
            // The block number minus ChatFirst gives the chat index, so block ChatFirst+2 writes
            // chat 2. A null list writes an empty block, and messages whose Id is 0 are skipped.
            var messages = clan.ChatMessages(block - (int)ClanBlock.ChatFirst);
            if (messages != null)
            {
                foreach (var message in messages.Where(message => message.Id != 0))
                    StoredMessageIo.WriteStoredMessage(writer, message);
            }
            return true;
        }

        public override void CompleteRead(Clan value)
        {
            base.CompleteRead(value);
            // War data below version 2 is stamped as version 2 and its LeagueCounter is capped at
            // 2, which keeps it in league 0 because League is LeagueCounter / 3.
            if (value.War.Version < 2)
            {
                value.War.Version = 2;
                if (value.War.LeagueCounter > 2)
                    value.War.LeagueCounter = 2;
            }
            value.InteractiveMessages.RemoveOld(value.Message);
        }
    }
}
