/*
 * Serializes values into a byte array that grows on demand by doubling, up to an optional maximum
 * size. Each write first calls Ensure, then writes at Position and advances it. Reset can leave a
 * head gap below Offset so a prefix can be filled in later, for example with
 * PreWrite7BitEncodedInt. MakeData copies bytes out, whereas Data is the live buffer, which Ensure
 * replaces whenever it grows.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Text;

namespace Common.Nexus
{
    /// <summary>
    /// Growing writer, the counterpart of ByteReader: little-endian numbers, LEB128 varints,
    /// strings as a varint UTF-8 length (negative = null). The written window is
    /// [Offset, Position), where Offset is the head reserved by Reset.
    /// </summary>
    public class ByteWriter : IByteView
    {
        /// <summary>
        /// Replaced by a larger copy in Ensure, so an array taken from Data earlier no longer sees
        /// later writes once the buffer grows.
        /// </summary>
        private byte[] _data;
        private int _position;
        private int _offset;
        /// <summary>
        /// Hard cap on the buffer length; int.MaxValue unless a caller sets one.
        /// </summary>
        private readonly int _maxSize;

        public ByteWriter()
            : this(256)
        {
        }
        public ByteWriter(int size)
            : this(size, int.MaxValue)
        {
        }
        public ByteWriter(int size, int maxSize)
        {
            // At least one byte, so doubling in Ensure always grows the buffer; a zero length
            // would never grow.
            _data = new byte[Math.Max(size, 1)];
            _maxSize = maxSize;
        }

        public byte[] Data { get { return _data; } }
        public int Position { get { return _position; } }
        public int Offset { get { return _offset; } }
        public int Count { get { return _position - _offset; } }
        public int Capacity { get { return _data.Length; } }

        public ByteWriter Reset()
        {
            return Reset(0);
        }
        /// <summary>
        /// Empties the writer and reserves head bytes before the data, so prefixes can later be
        /// written in front of it (see PacketUtils).
        /// </summary>
        public ByteWriter Reset(int head)
        {
            Ensure(head);
            // Older bytes stay in the array but fall outside the window; e.g. Reset(5) leaves
            // Offset = Position = 5 and Count = 0.
            _offset = _position = head;
            return this;
        }

        public byte[] MakeData()
        {
            return MakeData(_offset);
        }
        /// <summary>
        /// Copies the bytes from start (an index into Data) up to Position.
        /// </summary>
        public byte[] MakeData(int start)
        {
            // start may sit below Offset to include a prefix written into the head: after
            // Reset(5), three payload bytes and a one-byte length pre-written before index 5,
            // MakeData(4) returns four bytes.
            var res = new byte[_position - start];
            Buffer.BlockCopy(_data, start, res, 0, res.Length);
            return res;
        }

        /// <summary>
        /// Moves back to a position saved earlier, dropping what was written after it.
        /// </summary>
        public void Rewind(int position)
        {
            // Bytes past the new position stay in the buffer until overwritten.
            _position = position;
        }

        /// <summary>
        /// Reserves count bytes without setting them, so a value can be patched in later through
        /// the static WriteInt32 on Data.
        /// </summary>
        public void Skip(int count)
        {
            Ensure(count);
            _position += count;
        }

        public void WriteInt8(int value)
        {
            Ensure(1);
            // Only the low eight bits are kept, e.g. 300 is stored as 44; WriteUInt8 does exactly
            // the same.
            _data[_position++] = unchecked((byte)value);
        }
        public void WriteUInt8(int value)
        {
            Ensure(1);
            _data[_position++] = unchecked((byte)value);
        }
        public void WriteInt16(int value)
        {
            Ensure(2);
            _data[_position++] = unchecked((byte)value);
            _data[_position++] = unchecked((byte)(value >> 8));
        }
        public void WriteInt32(int value)
        {
            Ensure(4);
            WriteInt32(_data, _position, value);
            _position += 4;
        }
        public void WriteUInt32(uint value)
        {
            WriteInt32(unchecked((int)value));
        }
        public void WriteInt64(long value)
        {
            Ensure(8);
            // Low 32 bits first, then the high 32, matching little-endian order for the whole
            // long.
            WriteInt32(_data, _position, unchecked((int)value));
            WriteInt32(_data, _position + 4, unchecked((int)(value >> 32)));
            _position += 8;
        }

        /// <summary>
        /// Patches four bytes in place and does not grow the array, so position + 3 must already
        /// lie inside it.
        /// </summary>
        public static void WriteInt32(byte[] data, int position, int value)
        {
            data[position] = unchecked((byte)value);
            data[position + 1] = unchecked((byte)(value >> 8));
            data[position + 2] = unchecked((byte)(value >> 16));
            data[position + 3] = unchecked((byte)(value >> 24));
        }
        public static void WriteUInt32(byte[] data, int position, uint value)
        {
            WriteInt32(data, position, unchecked((int)value));
        }

        public void WriteBytes(byte[] data)
        {
            // A null array throws here, unlike WriteBytesWithLen, which writes -1 for null.
            WriteBytes(data, 0, data.Length);
        }
        public void WriteBytes(IByteView view)
        {
            WriteBytes(view.Data, view.Offset, view.Count);
        }

        public void WriteBytes(byte[] data, int offset, int count)
        {
            Ensure(count);
            Buffer.BlockCopy(data, offset, _data, _position, count);
            _position += count;
        }

        public void WriteString(string value)
        {
            if (value == null)
            {
                Write7BitEncodedInt(-1);
                return;
            }
            // The byte count comes first so the varint length can precede the text and Ensure can
            // reserve exactly that much; "é" counts as two bytes.
            var len = Encoding.UTF8.GetByteCount(value);
            Write7BitEncodedInt(len);
            Ensure(len);
            _position += Encoding.UTF8.GetBytes(value, 0, value.Length, _data, _position);
        }

        /// <summary>
        /// UTF-8 bytes followed by a zero byte, for formats read by native code.
        /// </summary>
        public void WriteNullTerminatedString(string value)
        {
            // Null is written like an empty string, so readers cannot tell the two apart.
            var bytes = Encoding.UTF8.GetBytes(value ?? string.Empty);
            WriteBytes(bytes);
            WriteUInt8(0);
        }

        public void WriteBool(bool value)
        {
            WriteUInt8(value ? 1 : 0);
        }

        public void WriteBytesWithLen(byte[] data)
        {
            if (data == null)
                Write7BitEncodedInt(-1);
            else
                WriteBytesWithLen(data, 0, data.Length);
        }

        public void WriteBytesWithLen(byte[] data, int offset, int count)
        {
            Write7BitEncodedInt(count);
            WriteBytes(data, offset, count);
        }

        public void WriteInt32SWithLen(IList<int> values)
        {
            if (values == null)
            {
                Write7BitEncodedInt(-1);
                return;
            }
            Write7BitEncodedInt(values.Count);
            for (var i = 0; i != values.Count; ++i)
                Write7BitEncodedInt(values[i]);
        }

        public void WriteEnumerable<TValue>(IEnumerable<TValue> values, Action<ByteWriter, TValue> write)
        {
            if (values == null)
            {
                // Fixed four-byte count, unlike the varint count of WriteList, so readers must use
                // the matching call.
                WriteInt32(-1);
                return;
            }
            // values is enumerated twice, once by Count and once by the loop, so it must yield the
            // same items both times.
            WriteInt32(values.Count());
            foreach (var value in values)
                write(this, value);
        }

        public void WriteList<TValue>(IEnumerable<TValue> values, Action<ByteWriter, TValue> write)
        {
            if (values == null)
            {
                Write7BitEncodedInt(-1);
                return;
            }
            Write7BitEncodedInt(values.Count());
            foreach (var value in values)
                write(this, value);
        }

        public void WriteArray<TValue>(IList<TValue> values, Action<ByteWriter, TValue> write)
        {
            WriteList(values, write);
        }

        #region Write7Bit*** (Encoded)

        public void Write7BitEncodedInt(int value)
        {
            // Five bytes is the most a 32-bit varint can take.
            Ensure(5);
            _position += Write7BitEncodedInt(_data, _position, value);
        }

        public void Write7BitEncodedLong(long value)
        {
            // Up to ten bytes for a 64-bit value; negative values always take all ten.
            Ensure(10);
            var v = unchecked((ulong)value);
            while (v >= 0x80)
            {
                _data[_position++] = (byte)(v | 0x80);
                v >>= 7;
            }
            _data[_position++] = (byte)v;
        }

        /// <summary>
        /// Writes value at position and returns the number of bytes taken; negative values take
        /// five bytes.
        /// </summary>
        public static int Write7BitEncodedInt(byte[] data, int position, int value)
        {
            var v = unchecked((uint)value);
            var start = position;
            while (v >= 0x80)
            {
                // Seven bits per byte, low group first, with the high bit set while more follow:
                // 300 becomes 0xAC, 0x02, and -1 becomes 0xFF four times, then 0x0F.
                data[position++] = (byte)(v | 0x80);
                v >>= 7;
            }
            data[position++] = (byte)v;
            return position - start;
        }

        /// <summary>
        /// Writes value so that it ends just before position and returns its size.
        /// </summary>
        public static int PreWrite7BitEncodedInt(byte[] data, int position, int value)
        {
            // Size is measured first so the value ends exactly at position; the bytes before it
            // must already exist, e.g. the head from Reset, and 300 lands at position - 2.
            var size = SizeOf7BitEncodedInt(value);
            Write7BitEncodedInt(data, position - size, value);
            return size;
        }

        /// <summary>
        /// 127 takes one byte, 128 takes two, and any negative takes five.
        /// </summary>
        public static int SizeOf7BitEncodedInt(int value)
        {
            var v = unchecked((uint)value);
            var size = 1;
            while (v >= 0x80)
            {
                v >>= 7;
                ++size;
            }
            return size;
        }

        #endregion

        private void Ensure(int count)
        {
            var need = _position + count;
            if (need <= _data.Length)
                return;
            // A negative need means the int sum overflowed; either case throws before anything is
            // written.
            if (need > _maxSize || need < 0)
                throw new EndOfStreamException(string.Format("Overflow: {0} of {1}", need, _maxSize));
            var size = _data.Length;
            while (size < need)
                size = size > int.MaxValue / 2 ? int.MaxValue : size * 2;
            // Capped at _maxSize, which still fits need because need was checked against it.
            var buffer = new byte[Math.Min(size, _maxSize)];
            // Only bytes below Position are copied, so anything left past it by Rewind is lost on
            // growth.
            Buffer.BlockCopy(_data, 0, buffer, 0, _position);
            _data = buffer;
        }

        public override string ToString()
        {
            return string.Format("[{0}, {1}]", Count, Output.Bytes(_data, _offset, Count));
        }
    }
}
