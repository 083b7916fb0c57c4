using Common.Nexus;
using BelriNex.Model.Pve;

namespace BelriNex.Common.Net.RPC
{
    /// <summary>
    /// A ListSet goes on the wire as an enumerable of its items in the order they were added.
    /// </summary>
    public static class ListSetIo
    {
        public static void ReadListSet(this ByteReader data, ListSet<int> result)
        {
            data.ReadEnumerable<int>(result, SerializationIo.ReadInt32Versioned);
        }

        public static void WriteListSet(this ByteWriter data, ListSet<int> value)
        {
            data.WriteEnumerable<int>(value, SerializationIo.WriteInt32Versioned);
        }
    }
}
