/*
 * Reads and writes ClanOptions in a binary format that starts with a version number. The writer
 * always emits version 4 with every field. The reader fills defaults for older data:
 * ShowDescription true and MinRating 0 before version 2, War false before version 4. Before
 * version 3 it overwrites Country with a fixed value, though the field is still read from the
 * stream.
 */
using System;
using Common.Nexus;

namespace BelriNex.Model.Clan
{
    public static class ClanOptionsUtils
    {
        public static void WriteClanOptions(this ByteWriter writer, ClanOptions options)
        {
            writer.Write7BitEncodedInt(4);
            writer.WriteString(options.Name);
            writer.Write7BitEncodedInt(options.Icon);
            writer.WriteString(options.Description);
            writer.WriteBool(options.Open);
            writer.Write7BitEncodedInt(options.Country);
            writer.WriteBool(options.ShowDescription);
            writer.Write7BitEncodedInt(options.MinRating);
            writer.WriteBool(options.War);
        }

        public static ClanOptions ReadClanOptions(this ByteReader reader)
        {
            var version = reader.Read7BitEncodedInt();
            // Initializer members run in textual order, so the reads follow the write order. The
            // short-circuit || and && skip ReadBool and ReadInt for versions that never wrote
            // those fields, which keeps the stream aligned.
            var options = new ClanOptions
                {
                    Name = reader.ReadString(),
                    Icon = reader.Read7BitEncodedInt(),
                    Description = reader.ReadString(),
                    Open = reader.ReadBool(),
                    Country = reader.Read7BitEncodedInt(),
                    ShowDescription = version < 2 || reader.ReadBool(),
                    MinRating = version < 2 ? 0 : reader.Read7BitEncodedInt(),
                    War = version >= 4 && reader.ReadBool(),
                };
            // Country was already read above, so this assignment replaces the value from the
            // stream without changing the read position.
            if (version < 3)
            {
                options.Country = 643;
            }
            return options;
        }

        public static ClanOptions ParseClanOptions(this object obj)
        {
            throw new NotSupportedException();
        }
        
        public static object RenderClanOptions(this ClanOptions value)
        {
            throw new NotSupportedException();
        }
    }
}
