/*
 * Extension helpers on ByteReader for composite values: length-prefixed arrays, lists,
 * dictionaries, nullable values, strings, dates and floating-point numbers. Most counts are 7-bit
 * varints, where -1 means null, but ReadEnumerable reads a fixed four-byte count. Element reads
 * are passed in as Func<ByteReader, T> delegates and called in stream order. CheckCount and
 * InitialCapacity hold an untrusted count against the bytes left before any allocation, and
 * several readers put the position back on failure so the stream stays at the start of the value.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace Common.Nexus
{
    public static class ByteReaderUtils
    {
        public static sbyte ReadSByte(this ByteReader reader)
        {
            return reader.ReadInt8();
        }
        /// <summary>
        /// Returns 0 instead of throwing when the window is empty.
        /// </summary>
        public static byte ReadUInt8Optional(this ByteReader reader)
        {
            return reader.Left < 1 ? (byte)0 : reader.ReadUInt8();
        }

        public static void ReadUInt8S(this ByteReader reader, int[] output)
        {
            reader.ReadUInt8S(output, 0, output.Length);
        }

        public static uint[] ReadUInt32SWithLen(this ByteReader reader)
        {
            var len = reader.Read7BitEncodedInt();
            // A negative length gives null. CheckCount rejects any count larger than Left / 4
            // before the array is allocated.
            return len < 0 ? null : reader.ReadUInt32S(new uint[CheckCount(reader, len, sizeof(uint))]);
        }
        public static uint[] ReadUInt32S(this ByteReader reader, uint[] output)
        {
            return reader.ReadUInt32S(output, 0, output.Length);
        }

        public static int[] ReadInt32S(this ByteReader reader, int[] output)
        {
            return reader.ReadInt32S(output, 0, output.Length);
        }

        public static bool ReadBool(this ByteReader reader)
        {
            return reader.ReadUInt8() != 0;
        }

        public static string ReadString(this ByteReader reader)
        {
            return reader.ReadString();
        }

        /// <summary>
        /// Reads the 64-bit value produced by DateTime.ToBinary, which keeps the Kind bits.
        /// </summary>
        public static DateTime ReadDateTime(this ByteReader reader)
        {
            return DateTime.FromBinary(reader.ReadInt64());
        }

        /// <summary>
        /// Returns 0 when one byte or none is left; otherwise it does a checked eight-byte read.
        /// </summary>
        public static long ReadInt64Optional(this ByteReader reader)
        {
            return reader.Left <= 1 ? 0 : reader.ReadInt64();
        }

        public static void ReadBytes(this ByteReader reader, byte[] buffer)
        {
            reader.ReadBytes(buffer, 0, buffer.Length);
        }

        /// <summary>
        /// The count here is a plain four-byte little-endian int, not a varint; -1 gives null.
        /// </summary>
        public static TValue[] ReadEnumerable<TValue>(this ByteReader reader, Func<ByteReader, TValue> read)
        {
            var len = reader.ReadInt32();
            if (len == -1)
                return null;

            // Preallocation is capped at the bytes left, so a count of 1,000,000 with 40 bytes
            // left reserves 40 slots; the loop still runs count times.
            var res = new List<TValue>(InitialCapacity(reader, len));

            for (var i = 0; i != len; ++i)
                res.Add(read(reader));

            return res.ToArray();
        }

        public static void ReadEnumerable<TValue>(this ByteReader reader, ICollection<TValue> col, Func<ByteReader, TValue> read)
        {
            // The collection is cleared first, so a -1 count leaves it empty, not unchanged.
            col.Clear();

            var len = reader.ReadInt32();
            if (len == -1)
                return;

            for (var i = 0; i != len; ++i)
                col.Add(read(reader));
        }

        /// <summary>
        /// Duplicate keys make Dictionary.Add throw, and the position stays wherever that entry's
        /// reads stopped.
        /// </summary>
        public static IDictionary<TKey, TValue> ReadDictionary<TKey, TValue>(this ByteReader reader, Func<ByteReader, TKey> readKey, Func<ByteReader, TValue> readValue)
        {
            var count = reader.Read7BitEncodedInt();
            if (count == -1)
                return null;

            var res = new Dictionary<TKey, TValue>(InitialCapacity(reader, count));
            for (var i = 0; i != count; ++i)
            {
                var key = readKey(reader);
                var val = readValue(reader);
                res.Add(key, val);
            }

            return res;
        }

        public static void ReadDictionary<TKey, TValue>(this ByteReader reader, IDictionary<TKey, TValue> result, Func<ByteReader, TKey> readKey, Func<ByteReader, TValue> readValue)
        {
            result.Clear();

            var count = reader.Read7BitEncodedInt();
            if (count == -1)
                return;

            for (var i = 0; i != count; ++i)
            {
                var key = readKey(reader);
                var val = readValue(reader);
                result.Add(key, val);
            }
        }

        /// <summary>
        /// A one-byte flag, nonzero meaning present, comes before the value; with flag 0 nothing
        /// more is read.
        /// </summary>
        public static TValue? ReadNullable<TValue>(this ByteReader reader, Func<ByteReader, TValue> read)
            where TValue: struct
        {
            return ReadBool(reader) ? read(reader) : (TValue?)null;
        }

        public static IList<TValue> ReadList<TValue>(this ByteReader reader, Func<ByteReader, TValue> read)
        {
            var len = reader.Read7BitEncodedInt();
            if (len == -1)
                return null;

            var res = new List<TValue>(InitialCapacity(reader, len));

            for (var i = 0; i != len; ++i)
                res.Add(read(reader));

            return res;
        }

        public static void ReadList<TValue>(this ByteReader reader, ICollection<TValue> list, Func<ByteReader, TValue> read)
        {
            list.Clear();

            var len = reader.Read7BitEncodedInt();
            if (len == -1)
                return;

            for (var i = 0; i != len; ++i)
                list.Add(read(reader));
        }

        public static TValue[] ReadArray<TValue>(this ByteReader reader, Func<ByteReader, TValue> read)
        {
            var len = reader.Read7BitEncodedInt();
            if (len == -1)
                return null;

            var res = new List<TValue>(InitialCapacity(reader, len));

            for (var i = 0; i != len; ++i)
                res.Add(read(reader));

            return res.ToArray();
        }

        /// <summary>
        /// Clears after reading the count, and treats 0 and any negative count alike as empty.
        /// </summary>
        public static void ReadCollection<TValue>(this ByteReader reader, ICollection<TValue> collection, Func<ByteReader, TValue> read)
        {
            var count = reader.Read7BitEncodedInt();
            collection.Clear();
            if (count <= 0)
                return;

            for (var i = 0; i != count; ++i)
                collection.Add(read(reader));
        }

        /// <summary>
        /// Key and value are each a 7-bit varint, key first.
        /// </summary>
        public static KeyValuePair<int, int> ReadIntInt(this ByteReader reader)
        {
            var key = reader.Read7BitEncodedInt();
            var val = reader.Read7BitEncodedInt();
            return new KeyValuePair<int, int>(key, val);
        }

        public static string[] ReadStringsWithLen(this ByteReader reader)
        {
            var len = reader.Read7BitEncodedInt();
            // A minimum element size of 1 holds because every string needs at least a one-byte
            // length prefix. A negative count throws OverflowException.
            var result = new string[CheckCount(reader, len, 1)];
            for (int i = 0; i != len; ++i)
                result[i] = reader.ReadString();
            return result;
        }

        public static TimeSpan ReadTimeSpan(this ByteReader reader)
        {
            return TimeSpan.FromTicks(reader.ReadInt64());
        }

        /// <summary>
        /// A negative length gives null. A length longer than Left puts the position back at the
        /// prefix before throwing, so nothing is consumed.
        /// </summary>
        public static byte[] ReadBytesWithLen(this ByteReader reader)
        {
            var oldPos = reader.Position;

            var len = reader.Read7BitEncodedInt();
            if (len < 0)
                return null;
            if (len > reader.Left)
            {
                reader.Rewind(oldPos);
                throw new EndOfStreamException();
            }

            var buf = new byte[len];
            ReadBytes(reader, buf);
            return buf;
        }
        public static int[] ReadInt32SWithLen(this ByteReader reader)
        {
            var oldPos = reader.Position;

            try
            {
                var len = reader.Read7BitEncodedInt();
                if (len == -1)
                    return null;

                // If any element read fails, the catch puts the position back to oldPos and
                // rethrows.
                var result = new int[CheckCount(reader, len, 1)];
                for (var i = 0; i != len; ++i)
                    result[i] = reader.Read7BitEncodedInt();

                return result;
            }
            catch (Exception)
            {
                reader.Rewind(oldPos);
                throw;
            }
        }
        public static long[] ReadInt64SWithLen(this ByteReader reader)
        {
            var oldPos = reader.Position;

            try
            {
                var len = reader.Read7BitEncodedInt();
                if (len == -1)
                    return null;

                var result = new long[CheckCount(reader, len, 1)];
                for (var i = 0; i != len; ++i)
                    result[i] = reader.Read7BitEncodedLong();

                return result;
            }
            catch (Exception)
            {
                reader.Rewind(oldPos);
                throw;
            }
        }

        /// <summary>
        /// Appends to list without clearing it; on failure the position is put back, but values
        /// already appended remain.
        /// </summary>
        public static void ReadInt64SWithLen(this ByteReader reader, IList<long> list)
        {
            var oldPos = reader.Position;

            try
            {
                var len = reader.Read7BitEncodedInt();
                if (len == -1)
                    return;

                for (var i = 0; i != len; ++i)
                    list.Add(reader.Read7BitEncodedLong());
            }
            catch (Exception)
            {
                reader.Rewind(oldPos);
                throw;
            }
        }

        public static void ReadInt32SWithLen(this ByteReader reader, IList<int> output)
        {
            var oldPos = reader.Position;

            try
            {
                output.Clear();
                var len = reader.Read7BitEncodedInt();
                if (len == -1)
                    return;

                for (var i = 0; i != len; ++i)
                    output.Add(reader.Read7BitEncodedInt());
            }
            catch (Exception)
            {
                reader.Rewind(oldPos);
                throw;
            }
        }

        /// <summary>
        /// Takes the raw bytes in the machine's byte order with BlockCopy, with no per-element
        /// decoding. A negative count throws from CheckCount, and the catch puts the position back;
        /// the -1 null form is not accepted here.
        /// </summary>
        public static float[] ReadFloatsWithLen(this ByteReader reader)
        {
            var oldPos = reader.Position;
            try
            {
                var len = reader.Read7BitEncodedInt();
                var res = new float[CheckCount(reader, len, 4)];
                Buffer.BlockCopy(reader.Data, reader.Position, res, 0, len * 4);
                reader.Skip(len * 4);

                return res;
            }
            catch (Exception)
            {
                reader.Rewind(oldPos);
                throw;
            }
        }

        public static double ReadDouble(this ByteReader reader)
        {
            return BitConverter.Int64BitsToDouble(reader.ReadInt64());
        }
        /// <summary>
        /// The single comes from the four-byte int bit pattern through IntFloatConverter.ToSingle.
        /// </summary>
        public static float ReadFloat(this ByteReader reader)
        {
            return IntFloatConverter.ToSingle(reader.ReadInt32());
        }

        /// <summary>
        /// Returns a writable view of the spare capacity after End, with at least min bytes.
        /// Example: capacity 16, End 10, min 20 gives space 6, so the new size doubles to 32, which
        /// leaves 22. The buffer then grows by 16 and the view covers indexes 10 to 31. Those bytes
        /// become readable only after Extend.
        /// </summary>
        public static ByteView PrepareRead(this ByteReader reader, int min)
        {
            var len = reader.End;
            var space = reader.Capacity - len;
            if (space < min)
            {
                // Math.Max with 1 lets a zero-capacity buffer still double its way up.
                var newSize = Math.Max(reader.Capacity * 2, 1);
                // trying to find a good size for buffer
                while (newSize - len < min)
                    newSize = newSize << 1;
                reader.Grow(newSize - reader.Capacity);

                space = reader.Capacity - len;
            }

            return new ByteView(reader.Data, len, space);
        }

        public static KeyValuePair<TKey, TValue> ReadKeyValuePair<TKey, TValue>(this ByteReader reader,
            Func<ByteReader, TKey> readKey, Func<ByteReader, TValue> readValue)
        {
            var key = readKey(reader);
            var value = readValue(reader);
            return new KeyValuePair<TKey, TValue>(key, value);
        }

        /// <summary>
        /// A plain static method group that fits Func&lt;ByteReader, int&gt;, for passing as
        /// readKey, readValue or read.
        /// </summary>
        public static int Read7BitEncodedInt(ByteReader reader)
        {
            return reader.Read7BitEncodedInt();
        }

        public static uint ReadUInt32(ByteReader reader)
        {
            return reader.ReadUInt32();
        }

        /// <summary>
        /// Dividing Left instead of multiplying count keeps the check from overflowing, for example
        /// a count of 2^30 with element size 4.
        /// </summary>
        private static int CheckCount(ByteReader reader, int count, int minElementSize)
        {
            if (count < 0)
                throw new OverflowException();
            if (count > reader.Left / minElementSize)
                throw new EndOfStreamException();
            return count;
        }

        /// <summary>
        /// Capacity hint only: a negative count throws, and a positive one is capped at the bytes
        /// left.
        /// </summary>
        private static int InitialCapacity(ByteReader reader, int count)
        {
            if (count < 0)
                throw new OverflowException();
            return Math.Min(count, reader.Left);
        }
    }
}
