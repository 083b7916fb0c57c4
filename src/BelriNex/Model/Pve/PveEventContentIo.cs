/*
 * Serializes polymorphic PvE event content as a leading 7-bit type code followed by the type's own
 * data. Writing dispatches through the content's Accept to a visitor, and reading switches on the
 * code.
 */
using System;
using Common.Nexus;

namespace BelriNex.Model.Pve
{
    public static class PveEventContentIo
    {
        /// <summary>
        /// Each thread keeps one reusable visitor, which is rebound to the current writer on every
        /// call.
        /// </summary>
        [ThreadStatic] private static PveEventContentWrite _write;

        public static void WriteIPveEventContent(this ByteWriter writer, IPveEventContent content)
        {
            if (content == null)
            {
                // Null content is written as code 0, which the reader turns back into null.
                writer.Write7BitEncodedInt(0);
            }
            else
            {
                var v = _write ?? (_write = new PveEventContentWrite());
                v.Bind(writer);
                content.Accept(v);
            }
        }

        public static IPveEventContent ReadIPveEventContent(this ByteReader reader)
        {
            int type = reader.Read7BitEncodedInt();
            // Codes 1 to 6 each select one content reader, and any other code throws rather than
            // guessing the layout.
            switch (type)
            {
                case 0: return null;
                case 1: return reader.ReadPveFightResult();
                case 2: return reader.ReadPvePickedTreasure();
                case 3: return reader.ReadPveWorkComplete();
                case 4: return reader.ReadQuestComplete();
                case 5: return reader.ReadQuestTaken();
                case 6: return reader.ReadArtifactGiven();
                default: throw new Exception(string.Format("Unknown pve event content code: {0}", type));
            }
        }
    }
}
