/*
 * Event payload holding the resources taken from a treasure, with visitor dispatch and binary read
 * and write helpers that put a version number before the fields.
 */
using Common.Nexus;
using BelriNex.Model.Types;

namespace BelriNex.Model.Pve
{
    public struct PvePickedTreasure : IPveEventContent
    {
        public Resources Resources;

        public override string ToString()
        {
            return string.Format("{{Resources: {0}}}", Resources);
        }

        public void Accept(IPveEventContentVisitor visitor)
        {
            visitor.Visit(this);
        }
    }

    public static class PvePickedTreasureIo
    {
        public static void WritePvePickedTreasure(this ByteWriter writer, PvePickedTreasure value)
        {
            // A version number comes first; the reader consumes it and ignores its value.
            writer.Write7BitEncodedInt(1);
            writer.WriteResources(value.Resources);
        }

        public static PvePickedTreasure ReadPvePickedTreasure(this ByteReader reader)
        {
            reader.Read7BitEncodedInt();
            return new PvePickedTreasure
            {
                Resources = reader.ReadResources()
            };
        }
    }
}
