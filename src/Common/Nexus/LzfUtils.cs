/*
 * Compresses in one greedy pass: a 14-bit hash of each three-byte window remembers the last
 * position seen there, and a close enough match becomes a back reference after the bytes before it
 * are flushed as literal runs. Decompress replays runs and references into a buffer sized by the
 * varint header. It reports corruption as a view with Count -1 instead of throwing.
 */
using System;

namespace Common.Nexus
{
    /// <summary>
    /// LZF compression. A packed block is [varint unpacked length][LZF stream]: control bytes
    /// below 32 start a run of control + 1 literals; others are back references of
    /// (control >> 5) + 2 bytes (7 adds a length byte) at distance ((control &amp; 31) &lt;&lt; 8
    /// | next byte) + 1.
    /// </summary>
    public static class LzfUtils
    {
        private const int HashBits = 14;
        /// <summary>
        /// Distances run from one to 8192, which fits the 13 bits split between the control byte's
        /// low five bits and the byte after it.
        /// </summary>
        private const int MaxOffset = 1 << 13;
        /// <summary>
        /// The longest encodable match is code 7 plus an extra byte of 255 plus 2, that is 7 + 255
        /// + 2 = 264.
        /// </summary>
        private const int MaxMatch = 264;
        private const int MaxLiterals = 32;

        /// <summary>
        /// Packs the view into output (a new writer if null) after head reserved bytes and
        /// returns the packed block, whose Offset is head.
        /// </summary>
        public static ByteView Compress(IByteView input, int head, ByteWriter output)
        {
            if (output == null)
                output = new ByteWriter(input.Count + input.Count / 16 + head + 16);
            output.Reset(head);
            output.Write7BitEncodedInt(input.Count);

            var data = input.Data;
            var start = input.Offset;
            var end = input.Offset + input.Count;
            var table = new int[1 << HashBits];
            var literals = start;
            var ip = start;
            while (ip + 2 < end)
            {
                var h = ((uint)((data[ip] << 16) | (data[ip + 1] << 8) | data[ip + 2]) * 2654435761u) >> (32 - HashBits);
                // Table entries hold position + 1, so the zero-filled table reads as candidate -1
                // and fails the candidate >= start test.
                var candidate = table[h] - 1;
                table[h] = ip + 1;
                // off is the distance minus one: a match 101 bytes back gives off 100.
                var off = ip - candidate - 1;
                if (candidate >= start && off < MaxOffset && data[candidate] == data[ip]
                    && data[candidate + 1] == data[ip + 1] && data[candidate + 2] == data[ip + 2])
                {
                    WriteLiterals(output, data, literals, ip);
                    var len = 3;
                    var max = Math.Min(MaxMatch, end - ip);
                    while (len < max && data[candidate + len] == data[ip + len])
                        ++len;
                    // Length 5 at off 100 gives code 3 and the bytes 96 then 100. Length 20 gives
                    // code 18, so the encoder writes control 7 << 5 with off's high bits, then an
                    // extra byte 11, then off.
                    var code = len - 2;
                    if (code < 7)
                    {
                        output.WriteUInt8((code << 5) | (off >> 8));
                    }
                    else
                    {
                        output.WriteUInt8((7 << 5) | (off >> 8));
                        output.WriteUInt8(code - 7);
                    }
                    output.WriteUInt8(off);
                    ip += len;
                    literals = ip;
                }
                else
                {
                    ++ip;
                }
            }
            // Flushes whatever is left, including the final two bytes that the loop never hashes.
            WriteLiterals(output, data, literals, end);
            return new ByteView(output.Data, head, output.Position - head);
        }

        /// <summary>
        /// Unpacks the rest of the reader. A corrupt block gives a view with Count -1.
        /// </summary>
        public static ByteView Decompress(this ByteReader reader)
        {
            try
            {
                var length = reader.Read7BitEncodedInt();
                var output = new byte[length];
                var op = 0;
                while (reader.Left > 0)
                {
                    int control = reader.ReadUInt8();
                    if (control < MaxLiterals)
                    {
                        reader.ReadBytes(output, op, control + 1);
                        op += control + 1;
                        continue;
                    }
                    var len = control >> 5;
                    if (len == 7)
                        len += reader.ReadUInt8();
                    len += 2;
                    // Undoes the encoder's distance minus one. Copying byte by byte lets a
                    // reference overlap its own output, so distance 1 repeats the last byte.
                    var from = op - ((control & 31) << 8) - reader.ReadUInt8() - 1;
                    if (from < 0)
                        return new ByteView(null, 0, -1);
                    for (var i = 0; i != len; ++i)
                        output[op++] = output[from++];
                }
                // A stream that fills less than the declared length is also corrupt; writing past
                // that length throws and lands in the catch.
                return op == length ? new ByteView(output) : new ByteView(null, 0, -1);
            }
            catch (Exception)
            {
                return new ByteView(null, 0, -1);
            }
        }

        private static void WriteLiterals(ByteWriter output, byte[] data, int from, int to)
        {
            while (from < to)
            {
                var count = Math.Min(MaxLiterals, to - from);
                output.WriteUInt8(count - 1);
                output.WriteBytes(data, from, count);
                from += count;
            }
        }
    }
}
