/*
 * Reads little-endian integers, 7-bit varints and length-prefixed UTF-8 strings from a window of a
 * byte array, from _position up to _end. Every cursor read first calls CheckLeft, so a short
 * buffer throws EndOfStreamException before anything is consumed. Rebind points one instance at a
 * new array or view, and Extend, Consume and Grow let the window be refilled and compacted in
 * place. Dispose drops the array and passes the instance to ThisThread.Return, so a disposed
 * reader must not be used again.
 */
using System;
using System.IO;
using System.Text;

namespace Common.Nexus
{
    public class ByteReader : IByteView, IDisposable
    {
        /// <summary>
        /// Backing array; it can be longer than the readable window, and Capacity reports its full
        /// length.
        /// </summary>
        private byte[] _data;
        /// <summary>
        /// Next byte to read. The readable window is always from _position up to _end, and Left is
        /// their difference.
        /// </summary>
        private int _position;
        private int _end;

        /// <summary>
        /// With no array, Capacity is 0 and Left is 0, so every checked read throws until Rebind is
        /// called.
        /// </summary>
        public ByteReader()
        {
            Rebind(null, 0, 0);
        }
        /// <summary>
        /// Allocates size bytes but leaves the window empty (start 0, count 0); Extend must move
        /// End before anything can be read.
        /// </summary>
        public ByteReader(int size)
            : this(new byte[size], 0, 0)
        {
        }
        public ByteReader(byte[] data)
        {
            Rebind(data);
        }
        public ByteReader(byte[] data, int start, int count)
        {
            Rebind(data, start, count);
        }
        public ByteReader(IByteView view)
        {
            Rebind(view);
        }

        #region Properties

        public byte[] Data { get { return _data; } }

        /// <summary>
        /// Current position when reading data.
        /// </summary>
        public int Position { get { return _position; } }

        /// <summary>
        /// End of the buffer (exclusive).
        /// </summary>
        public int End { get { return _end; } }

        /// <summary>
        /// Count and Left both give the unread bytes and Offset gives the position, so as an
        /// IByteView the reader exposes only its unread part.
        /// </summary>
        public int Count { get { return Left; } }

        public int Left { get { return _end - _position; } }

        public int Offset { get { return _position; } }

        public int Capacity { get { return _data == null ? 0 : _data.Length; } }

        #endregion

        public ByteReader Rebind(byte[] data)
        {
            return Rebind(data, 0, data.Length);
        }
        /// <summary>
        /// Does no range checks; End becomes start + count, for example start 4 and count 10 give
        /// End 14.
        /// </summary>
        public ByteReader Rebind(byte[] data, int start, int count)
        {
            _data = data;
            _position = start;
            _end = start + count;
            return this;
        }
        public ByteReader Rebind(IByteView view)
        {
            return Rebind(view.Data, view.Offset, view.Count);
        }
        /// <summary>
        /// Rewind the position to the specified one.
        /// </summary>
        public void Rewind(int position)
        {
            // Lets callers put back a position saved before a read that failed partway.
            _position = position;
        }

        public void Skip(int steps)
        {
            CheckLeft(steps);
            _position += steps;
        }

        public sbyte ReadInt8()
        {
            CheckLeft(sizeof(sbyte));
            return (sbyte)_data[_position++];
        }


        /// <summary>
        /// Widens each byte into an int slot; one CheckLeft covers all count bytes before the loop
        /// begins.
        /// </summary>
        public void ReadUInt8S(int[] output, int offset, int count)
        {
            CheckLeft(count);
            count += offset;
            for (; offset < count; offset++)
                output[offset] = _data[_position++];
        }
        public byte ReadUInt8()
        {
            CheckLeft(sizeof(byte));
            return _data[_position++];
        }
        public short ReadInt16()
        {
            CheckLeft(sizeof(short));
            // Low byte first: bytes 0x34 0x12 give 0x1234.
            int res = _data[_position++];
            res |= _data[_position++] << 8;
            return (short)res;
        }

        public ushort ReadUInt16()
        {
            CheckLeft(sizeof(ushort));

            int res = _data[_position++];
            res |= _data[_position++] << 8;

            return (ushort)res;
        }

        /// <summary>
        /// Does no bounds check against the window; callers must make sure four bytes exist at
        /// position.
        /// </summary>
        public static int ReadInt32(byte[] data, int position)
        {
            int res = data[position];
            res |= data[position += 1] << 8;
            res |= data[position += 1] << 16;
            res |= data[position += 1] << 24;
            return res;
        }
        public int ReadInt32()
        {
            CheckLeft(sizeof(int));
            int res = _data[_position++];
            res |= _data[_position++] << 8;
            res |= _data[_position++] << 16;
            res |= _data[_position++] << 24;
            return res;
        }

        public uint[] ReadUInt32S(uint[] output, int offset, int count)
        {
            // A single CheckLeft covers count * 4 bytes, which is why the loop can use the
            // unchecked static ReadUInt32.
            CheckLeft(sizeof(int) * count);
            count += offset;
            for (; offset < count; offset++, _position += sizeof(int))
                output[offset] = ReadUInt32(_data, _position);
            return output;
        }
        public int[] ReadInt32S(int[] output, int offset, int count)
        {
            CheckLeft(sizeof(int) * count);
            count += offset;
            for (; offset < count; offset++, _position += sizeof(int))
                output[offset] = ReadInt32(_data, _position);
            return output;
        }
        public static uint ReadUInt32(byte[] data, int position)
        {
            int res = data[position];
            res |= data[position += 1] << 8;
            res |= data[position += 1] << 16;
            res |= data[position += 1] << 24;

            return (uint)res;
        }

        public uint ReadUInt32()
        {
            CheckLeft(sizeof(uint));
            int result = _data[_position++];
            result |= _data[_position++] << 8;
            result |= _data[_position++] << 16;
            result |= _data[_position++] << 24;
            return (uint)result;
        }

        public long ReadInt64()
        {
            CheckLeft(sizeof(int) * 2);
            int lo = _data[_position++];
            lo |= _data[_position++] << 8;
            lo |= _data[_position++] << 16;
            lo |= _data[_position++] << 24;
            int hi = _data[_position++];
            hi |= _data[_position++] << 8;
            hi |= _data[_position++] << 16;
            hi |= _data[_position++] << 24;

            // The (uint) cast keeps lo from sign-extending; without it lo = -1 would set all of
            // the upper 32 bits.
            return (uint)lo | (long)hi << 32;
        }
        /// <summary>
        /// Reads eight bytes with no window check, so the caller must make sure they exist.
        /// </summary>
        public static long ReadInt64(byte[] data, int position)
        {
            int lo = data[position++];
            lo |= data[position++] << 8;
            lo |= data[position++] << 16;
            lo |= data[position++] << 24;
            int hi = data[position++];
            hi |= data[position++] << 8;
            hi |= data[position++] << 16;
            hi |= data[position] << 24;
            return (uint)lo | (long)hi << 32;
        }

        public ulong ReadUInt64()
        {
            CheckLeft(sizeof(int) * 2);
            int lo = _data[_position++];
            lo |= _data[_position++] << 8;
            lo |= _data[_position++] << 16;
            lo |= _data[_position++] << 24;
            int hi = _data[_position++];
            hi |= _data[_position++] << 8;
            hi |= _data[_position++] << 16;
            hi |= _data[_position++] << 24;

            return (uint)lo | (ulong)hi << 32;
        }

        /// <summary>
        /// Copies count bytes into buffer at offset and advances past them; CheckLeft throws before
        /// anything is copied if fewer are left.
        /// </summary>
        public void ReadBytes(byte[] buffer, int offset, int count)
        {
            CheckLeft(count);
            Buffer.BlockCopy(_data, _position, buffer, offset, count);
            _position += count;
        }

        public void SkipString()
        {
            // The position is saved so a bad length prefix leaves the reader at the start of the
            // string.
            var oldPos = _position;
            var len = Read7BitEncodedInt();
            if (len < 0 || len > _end - _position)
            {
                _position = oldPos;
                throw new EndOfStreamException();
            }

            _position += len;
        }
        public string ReadString()
        {
            var oldPos = _position;
            var len = Read7BitEncodedInt();
            // A negative length (a five-byte prefix encoding -1) gives null, and the position is
            // left just past the prefix.
            if (len < 0)
                return null;
            if (len < 0 || len > _end - _position)
            {
                // Going back to the prefix means a string that is not fully in the buffer consumes
                // nothing.
                _position = oldPos;
                throw new EndOfStreamException();
            }

            var str = Encoding.UTF8.GetString(_data, _position, len);
            _position += len;

            return str;
        }

        #region Read7Bit*** (Encoded)

        /// <summary>
        /// Reads at most five bytes. If the data ends before the value does, it returns -1 and
        /// leaves the position where it was.
        /// </summary>
        public int TryRead7BitEncodedUInt()
        {
            var res = 0;
            var pos = _position;
            for (int i = 0; i != 5; ++i)
            {
                if (pos >= _end) return -1;

                var b = _data[pos++];
                res |= (b & 0x7f) << (7 * i);
                if ((b & 0x80) == 0)
                    break;
            }
            _position = pos;
            return res;
        }

        /// <summary>
        /// Each byte adds 7 bits, lowest group first, and a clear high bit ends the value: 0xAC
        /// 0x02 gives 0x2C + (0x02 &lt;&lt; 7) = 300. Five bytes FF FF FF FF 0F give -1. The
        /// position moves only after the whole value has been read.
        /// </summary>
        public int Read7BitEncodedInt()
        {
            var res = 0;
            var pos = _position;
            for (var i = 0; ; ++i)
            {
                if (pos >= _end) throw new EndOfStreamException();

                var b = _data[pos++];
                res |= (b & 0x7f) << (7 * i);
                if ((b & 0x80) == 0)
                    break;
            }
            _position = pos;
            return res;
        }

        /// <summary>
        /// Same decoding as Read7BitEncodedInt, but the position stays where it was, so it only
        /// looks ahead.
        /// </summary>
        public int Check7BitEncodedInt()
        {
            var res = 0;
            var pos = _position;
            for(var i = 0;;++i)
            {
                if (pos >= _end) throw new EndOfStreamException();

                var b = _data[pos++];
                res |= (b & 0x7f) << (7 * i);
                if ((b & 0x80) == 0)
                    break;
            }
            return res;
        }

        public long Read7BitEncodedLong()
        {
            long res = 0;
            var pos = _position;
            for (var i = 0; ; ++i)
            {
                if (pos >= _end) throw new EndOfStreamException();

                // Widening each byte to long before the shift lets groups reach bit 63; an int
                // shift would take its count modulo 32.
                var b = (long)_data[pos++];
                res |= (b & 0x7fL) << (7 * i);
                if ((b & 0x80L) == 0)
                    break;
            }
            _position = pos;
            return res;
        }

        /// <summary>
        /// Reads ints with length and put them into the passed target. Missing elements are filled with zeroes.
        /// </summary>
        public void ReadIntsWithLenToArray(int[] data)
        {
            // Every value in the stream is consumed even when data is shorter; for example len 5
            // with data.Length 3 reads 5 values and keeps the first 3.
            var len = Read7BitEncodedInt();
            for (var i = 0; i < len; ++i)
            {
                var value = Read7BitEncodedInt();
                if (i < data.Length)
                    data[i] = value;
            }

            // Slots past len are zeroed, so no values from an earlier call remain.
            for (var i = len; i < data.Length; ++i)
                data[i] = 0;
        }

        /// <summary>
        /// Same as <see cref="ReadIntsWithLenToArray"/> but for <see cref="Single"/>s.
        /// </summary>
        public void ReadFloatsWithLenToArray(float[] data)
        {
            // Floats are read through ByteReaderUtils.ReadFloat as four-byte words; extra values
            // are dropped and missing slots are zeroed, as in the int version.
            var len = Read7BitEncodedInt();
            for (var i = 0; i < len; ++i)
            {
                var value = ByteReaderUtils.ReadFloat(this);
                if (i < data.Length)
                    data[i] = value;
            }

            for (var i = len; i < data.Length; ++i)
                data[i] = 0;
        }

        #endregion

        #region Resizing

        /// <summary>
        /// Makes len more bytes past End readable, for example after they are written into the
        /// spare capacity that PrepareRead exposes. A negative or overflowing sum, or one past the
        /// array length, throws.
        /// </summary>
        public void Extend(int len)
        {
            var nend = _end + len;
            if (nend > _data.Length || nend < 0)
                throw new EndOfStreamException(string.Format("Overflow: {0} of {1}, by {2}", nend, _data.Length, len));

            _end = nend;
        }

        /// <summary>
        /// Move remaining data into the beginning of buffer and set _end and _position according to the new situation.
        /// </summary>
        public void Consume()
        {
            // Compacts the window: with position 3 and end 10, the 7 unread bytes move to index 0,
            // End becomes 7 and Position becomes 0.
            Buffer.BlockCopy(_data, _position, _data, 0, _end - _position);
            _end -= _position;
            _position = 0;
        }

        /// <summary>
        /// Grow the buffer, keeping <see cref="End"/> intact and re-setting the _data.
        /// </summary>
        public void Grow(int size)
        {
            // The new array's length is the old length plus size; Position and End keep their
            // values because the bytes keep their indexes.
            if (size < 0)
                throw new ArgumentOutOfRangeException("size", "Grow size cannot be negative");
            var newBuffer = new byte[_data.Length + size];
            Buffer.BlockCopy(_data, 0, newBuffer, 0, _data.Length);
            _data = newBuffer;
        }
        public override string ToString()
        {
            // Shows only the unread window, as its length and then its bytes formatted by
            // Output.Bytes.
            var len = _end - _position;
            return string.Format("[{0}, {1}]", len, Output.Bytes(_data, _position, len));
        }
        #endregion

        #region IDisposable

        public void Dispose()
        {
            // After this, any read hits a null array; a pooled instance must be rebound before
            // reuse.
            _data = null; // just to be sure
            ThisThread.Return(this);
        }

        #endregion

        /// <summary>
        /// Points dest at the next len bytes of this reader's array without copying them. This
        /// reader's position does not move, so the caller must Skip(len) itself.
        /// </summary>
        public ByteReader InitSubReader(ByteReader dest, int len)
        {
            CheckLeft(len);
            return dest.Rebind(Data, Position, len);
        }

        /// <summary>
        /// Compares the request with the unread byte count, and the exception message gives the
        /// request, End and Position for diagnosis.
        /// </summary>
        private void CheckLeft(int left)
        {
            if (left > _end - _position)
                throw new EndOfStreamException(string.Format("left {0}, end {1}, positions {2}",
                        left, _end, _position));
        }
    }
}
