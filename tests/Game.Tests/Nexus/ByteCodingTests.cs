/*
 * Pins down the byte encoding shared by ByteWriter and ByteReader. It covers LEB128 varints,
 * little-endian fixed-width numbers, null-aware strings, byte arrays and collections, times and
 * object ids, each written and then read back in the same order. It also checks that a truncated
 * read throws without moving the position. Finally, it checks that a writer reset with a reserved
 * head lets a length prefix be written in front of data that is already written.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Common.Nexus;
using Xunit;

namespace Game.Tests.Nexus
{
    public class ByteCodingTests
    {
        private static ByteReader Read(ByteWriter writer)
        {
            // The reader starts at position 0 over the bytes written so far.
            return new ByteReader(writer.MakeData());
        }

        [Fact]
        public void VarintsAreLeb128AndNegativesRoundTrip()
        {
            var writer = new ByteWriter(2);
            writer.Write7BitEncodedInt(300);
            writer.Write7BitEncodedInt(-5);
            writer.Write7BitEncodedLong(-1L);
            writer.Write7BitEncodedLong(long.MaxValue);
            var data = writer.MakeData();
            // 300 is binary 100101100. Its low seven bits, 0x2C, with the continuation bit set
            // give 0xAC, and the remaining bits give 0x02.
            Assert.Equal(new byte[] { 0xAC, 0x02 }, new[] { data[0], data[1] });
            // 300 takes 2 bytes. -5 takes 5 because it is sent as a full 32-bit value, -1L takes
            // 10 because it is sent as a full 64-bit value, and long.MaxValue's 63 bits take 9.
            Assert.Equal(2 + 5 + 10 + 9, data.Length);

            var reader = new ByteReader(data);
            Assert.Equal(300, reader.Read7BitEncodedInt());
            Assert.Equal(-5, reader.Read7BitEncodedInt());
            Assert.Equal(-1L, reader.Read7BitEncodedLong());
            Assert.Equal(long.MaxValue, reader.Read7BitEncodedLong());
            Assert.Equal(0, reader.Left);
        }

        [Fact]
        public void FixedWidthNumbersAreLittleEndian()
        {
            var writer = new ByteWriter();
            writer.WriteInt16(0x1234);
            writer.WriteUInt32(0xDEADBEEF);
            writer.WriteInt64(-2);
            writer.WriteFloat(1.5f);
            var data = writer.MakeData();
            // Only the first six bytes are checked: the 16-bit and 32-bit values, each written low
            // byte first.
            Assert.Equal(new byte[] { 0x34, 0x12, 0xEF, 0xBE, 0xAD, 0xDE }, data[..6]);

            var reader = new ByteReader(data);
            Assert.Equal(0x1234, reader.ReadInt16());
            Assert.Equal(0xDEADBEEF, reader.ReadUInt32());
            Assert.Equal(-2L, reader.ReadInt64());
            Assert.Equal(1.5f, reader.ReadFloat());
        }

        [Fact]
        public void StringsAndBytesKeepNullApartFromEmpty()
        {
            var writer = new ByteWriter();
            // Null and empty are encoded differently, so each reads back as itself.
            writer.WriteString(null);
            writer.WriteString("");
            writer.WriteString("héllo");
            // A null byte array is likewise kept apart from an empty one.
            writer.WriteBytesWithLen(null);
            writer.WriteBytesWithLen(new byte[] { 1, 2 });

            var reader = Read(writer);
            Assert.Null(reader.ReadString());
            Assert.Equal("", reader.ReadString());
            Assert.Equal("héllo", reader.ReadString());
            Assert.Null(reader.ReadBytesWithLen());
            Assert.Equal(new byte[] { 1, 2 }, reader.ReadBytesWithLen());
        }

        [Fact]
        public void CollectionsUseTheReaderCountsAndNullMarkers()
        {
            var writer = new ByteWriter();
            writer.WriteArray(new[] { 7, -1 }, ByteWriterUtils.Write7BitEncodedInt);
            // A null array writes only a null marker, and ReadArray returns null for it.
            writer.WriteArray<int>(null, ByteWriterUtils.Write7BitEncodedInt);
            writer.WriteList(new List<string> { "a", null }, ByteWriterUtils.WriteString);
            writer.WriteEnumerable(new HashSet<int> { 4 }, (w, v) => w.WriteInt32(v));
            writer.WriteDictionary(new Dictionary<int, bool> { { 3, true } }, ByteWriterUtils.Write7BitEncodedInt, ByteWriterUtils.WriteBool);
            writer.WriteNullable<int>(null, ByteWriterUtils.Write7BitEncodedInt);
            writer.WriteNullable<int>(9, ByteWriterUtils.Write7BitEncodedInt);
            writer.WriteInt32SWithLen(new[] { 1, 300 });
            writer.WriteStringsWithLen(new[] { "x" });

            var reader = Read(writer);
            Assert.Equal(new[] { 7, -1 }, reader.ReadArray(ByteReaderUtils.Read7BitEncodedInt));
            Assert.Null(reader.ReadArray(ByteReaderUtils.Read7BitEncodedInt));
            // A null element inside a list survives too.
            Assert.Equal(new[] { "a", null }, reader.ReadList(r => r.ReadString()));
            Assert.Equal(new[] { 4 }, reader.ReadEnumerable(r => r.ReadInt32()));
            Assert.True(reader.ReadDictionary(ByteReaderUtils.Read7BitEncodedInt, ByteReaderUtils.ReadBool)[3]);
            // A nullable is read back as null or as its value, depending on its marker.
            Assert.Null(reader.ReadNullable(ByteReaderUtils.Read7BitEncodedInt));
            Assert.Equal(9, reader.ReadNullable(ByteReaderUtils.Read7BitEncodedInt));
            Assert.Equal(new[] { 1, 300 }, reader.ReadInt32SWithLen());
            Assert.Equal(new[] { "x" }, reader.ReadStringsWithLen());
            Assert.Equal(0, reader.Left);
        }

        [Fact]
        public void TimesAndIdsRoundTrip()
        {
            var when = new DateTime(2020, 5, 6, 7, 8, 9, DateTimeKind.Utc);
            // A two-part id and both special ids must all survive the round trip.
            var ids = new[] { new ObjectId(42), new ObjectId(513, 7), ObjectId.Bad, ObjectId.None };
            var writer = new ByteWriter();
            writer.WriteDateTime(when);
            writer.WriteTimeSpan(TimeSpan.FromMinutes(90));
            foreach (var id in ids)
                writer.WriteObjectId(id);

            var reader = Read(writer);
            Assert.Equal(when, reader.ReadDateTime());
            Assert.Equal(TimeSpan.FromMinutes(90), reader.ReadTimeSpan());
            foreach (var id in ids)
                Assert.Equal(id, reader.ReadObjectId());
            Assert.Equal(42L, new ObjectId(42).Value);
            // The rendered text form parses back to the same id.
            Assert.Equal(new ObjectId(513, 7), new ObjectId(513, 7).RenderObjectId().ParseObjectId());
            Assert.True(ObjectId.Bad.Invalid && !ObjectId.Bad.Valid && ObjectId.None.Empty && new ObjectId(5).Valid);
        }

        [Fact]
        public void TruncatedInputThrowsWithoutMovingTheReader()
        {
            var writer = new ByteWriter();
            writer.WriteString("hello");
            var data = writer.MakeData();
            // The reader ends one byte short of the string.
            var reader = new ByteReader(data, 0, data.Length - 1);
            Assert.Throws<EndOfStreamException>(() => reader.ReadString());
            // The position is unchanged after the throw, so the same read can be attempted again
            // from the start.
            Assert.Equal(0, reader.Position);
        }

        [Fact]
        public void ResetReservesAHeadForPrefixesWrittenBackwards()
        {
            // Reset(32) leaves 32 free bytes ahead of where the data starts.
            var writer = ThisThread.Writer().Reset(32);
            writer.WriteBytes(new byte[300]);
            // PreWrite places the varint for 300 so that it ends at offset 32 and returns its
            // size, 2. That puts the prefix at offsets 30 and 31, directly before the data.
            var size = ByteWriter.PreWrite7BitEncodedInt(writer.Data, 32, 300);
            Assert.Equal(2, size);
            Assert.Equal(300, new ByteReader(writer.Data, 30, 2).Read7BitEncodedInt());
            // Count still covers only the 300 data bytes, not the prefix.
            Assert.Equal(300, writer.Count);
        }
    }
}
