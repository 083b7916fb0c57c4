/*
 * Decodes user-event values from a ByteReader, one static reader per type. The pair readers reuse
 * the single-value readers by passing them to ByteReaderUtils.ReadKeyValuePair as the key and
 * value delegates.
 */
using System;
using System.Collections.Generic;
using Common.Nexus;
using BelriNex.Model;
using BelriNex.Model.Config;
using BelriNex.Model.User;

namespace BelriNex.Common.Net.RPC
{
    public sealed class UserEventsIo
    {

        public static DateTime ReadDateTime(ByteReader data)
        {
            return global::Common.Nexus.ByteReaderUtils.ReadDateTime(data);
        }

        public static String ReadString(ByteReader data)
        {
            return data.ReadString();
        }

        public static KeyValuePair<DateTime, String> ReadKeyValuePairDateTimeString(ByteReader data)
        {
            return global::Common.Nexus.ByteReaderUtils.ReadKeyValuePair<DateTime, String>(data, ReadDateTime, ReadString);
        }

        /// <summary>
        /// Object initializers assign in textual order, so the fields are read from the stream as
        /// Type, OrderId, ItemId, then Time. Reordering these lines changes the byte layout this
        /// method expects.
        /// </summary>
        public static Payment ReadPayment(ByteReader data)
        {
            return new Payment()
            {
                Type = (global::Common.Net.UserCredentialsType)data.Read7BitEncodedInt(),
                OrderId = data.ReadString(),
                ItemId = data.ReadString(),
                Time = global::Common.Nexus.ByteReaderUtils.ReadDateTime(data),
            };
        }

        /// <summary>
        /// The 7-bit integer is cast to the enum with no range check, so a number the enum does not
        /// define passes through as an unnamed ConfigItemId value.
        /// </summary>
        public static ConfigItemId ReadConfigItemId(ByteReader data)
        {
            return (ConfigItemId)data.Read7BitEncodedInt();
        }

        public static Byte[] ReadArrayByte(ByteReader data)
        {
            return global::Common.Nexus.ByteReaderUtils.ReadBytesWithLen(data);
        }

        public static KeyValuePair<ConfigItemId, Byte[]> ReadKeyValuePairConfigItemIdArrayByte(ByteReader data)
        {
            return global::Common.Nexus.ByteReaderUtils.ReadKeyValuePair<ConfigItemId, Byte[]>(data, ReadConfigItemId, ReadArrayByte);
        }

    }
}
