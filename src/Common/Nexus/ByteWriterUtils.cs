/*
 * Extension helpers that build richer encodings on top of ByteWriter's primitive writes: dates,
 * time spans, floats, unsigned and 64-bit arrays, string lists, dictionaries, nullables and pairs.
 * The last two members are plain static methods shaped like Action<ByteWriter, T>, so they can be
 * passed as the element writer of the generic list and dictionary helpers.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Common.Nexus
{
    /// <summary>
    /// Writes what ByteReaderUtils reads, in the same layouts: List, Array, Dictionary and
    /// Collection counts are varints and Enumerable counts a fixed Int32, -1 standing for null.
    /// </summary>
    public static class ByteWriterUtils
    {
        public static void WriteSByte(this ByteWriter writer, sbyte value)
        {
            // Stored as one byte in two's complement, so -1 becomes 0xFF.
            writer.WriteInt8(value);
        }

        public static void WriteBool(this ByteWriter writer, bool value)
        {
            // writer.WriteBool binds to the instance method, which C# prefers over an extension,
            // so this does not call itself; WriteString works the same way.
            writer.WriteBool(value);
        }

        public static void WriteString(this ByteWriter writer, string value)
        {
            writer.WriteString(value);
        }

        public static void WriteDateTime(this ByteWriter writer, DateTime value)
        {
            // ToBinary packs the ticks and the DateTime kind into one long, written as eight
            // bytes.
            writer.WriteInt64(value.ToBinary());
        }

        public static void WriteTimeSpan(this ByteWriter writer, TimeSpan value)
        {
            writer.WriteInt64(value.Ticks);
        }

        public static void WriteFloat(this ByteWriter writer, float value)
        {
            // Raw IEEE bits, so NaN payloads and negative zero come back unchanged.
            writer.WriteInt32(BitConverter.SingleToInt32Bits(value));
        }

        public static void WriteUInt32S(this ByteWriter writer, uint[] values)
        {
            // No count and no null check: a null array throws, and each value takes a fixed four
            // bytes.
            foreach (var value in values)
                writer.WriteUInt32(value);
        }

        public static void WriteUInt32SWithLen(this ByteWriter writer, uint[] values)
        {
            if (values == null)
            {
                writer.Write7BitEncodedInt(-1);
                return;
            }
            // Varint count, then fixed four-byte values, whereas ByteWriter.WriteInt32SWithLen
            // varint-encodes every element.
            writer.Write7BitEncodedInt(values.Length);
            WriteUInt32S(writer, values);
        }

        public static void WriteInt64SWithLen(this ByteWriter writer, IList<long> values)
        {
            if (values == null)
            {
                writer.Write7BitEncodedInt(-1);
                return;
            }
            writer.Write7BitEncodedInt(values.Count);
            // Each long is a varint, so small values take one byte and negatives take ten.
            for (var i = 0; i != values.Count; ++i)
                writer.Write7BitEncodedLong(values[i]);
        }

        public static void WriteStringsWithLen(this ByteWriter writer, IList<string> values)
        {
            // No null marker for the list itself, so null throws; null elements are still written
            // as -1 by WriteString.
            writer.Write7BitEncodedInt(values.Count);
            for (var i = 0; i != values.Count; ++i)
                writer.WriteString(values[i]);
        }

        public static void WriteDictionary<TKey, TValue>(this ByteWriter writer, IEnumerable<KeyValuePair<TKey, TValue>> values,
            Action<ByteWriter, TKey> writeKey, Action<ByteWriter, TValue> writeValue)
        {
            if (values == null)
            {
                writer.Write7BitEncodedInt(-1);
                return;
            }
            // values is enumerated twice, by Count and by the loop.
            writer.Write7BitEncodedInt(values.Count());
            foreach (var pair in values)
            {
                writeKey(writer, pair.Key);
                writeValue(writer, pair.Value);
            }
        }

        public static void WriteNullable<TValue>(this ByteWriter writer, TValue? value, Action<ByteWriter, TValue> write)
            where TValue : struct
        {
            // One flag byte, then the value only when present, so a null takes a single byte.
            writer.WriteBool(value.HasValue);
            if (value.HasValue)
                write(writer, value.Value);
        }

        public static void WriteCollection<TValue>(this ByteWriter writer, IEnumerable<TValue> values, Action<ByteWriter, TValue> write)
        {
            writer.WriteList(values, write);
        }

        public static void WriteIntInt(this ByteWriter writer, KeyValuePair<int, int> value)
        {
            writer.Write7BitEncodedInt(value.Key);
            writer.Write7BitEncodedInt(value.Value);
        }

        public static void WriteKeyValuePair<TKey, TValue>(this ByteWriter writer, KeyValuePair<TKey, TValue> value,
            Action<ByteWriter, TKey> writeKey, Action<ByteWriter, TValue> writeValue)
        {
            writeKey(writer, value.Key);
            writeValue(writer, value.Value);
        }

        public static void Write7BitEncodedInt(ByteWriter writer, int value)
        {
            // e.g. writer.WriteList(ids, ByteWriterUtils.Write7BitEncodedInt) writes a varint
            // count and then each id as a varint.
            writer.Write7BitEncodedInt(value);
        }

        public static void WriteUInt32(ByteWriter writer, uint value)
        {
            writer.WriteUInt32(value);
        }
    }
}
