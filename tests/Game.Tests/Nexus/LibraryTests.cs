/*
 * Checks the shared helper libraries on small inputs: MiniJSON parsing and serialising, LZF
 * packing with space reserved in front, Crypt encryption under a key and IV, and the CRC-32
 * checksum.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Common.Nexus;
using Common.Nexus.MiniJSON;
using Xunit;

namespace Game.Tests.Nexus
{
    public class LibraryTests
    {
        [Fact]
        public void JsonRoundTripsANestedObject()
        {
            var text = "{\"name\": \"a\\\"b\", \"list\": [1, 2.5, true, null, {\"x\": -3}], \"empty\": {}}";
            var root = (Dictionary<string, object>)Json.Deserialize(text);
            Assert.Equal("a\"b", root["name"]);
            var list = (List<object>)root["list"];
            // Whole numbers parse as long and fractions as double.
            Assert.Equal(new object[] { 1L, 2.5, true, null }, list.Take(4));
            Assert.Equal(-3L, ((Dictionary<string, object>)list[4])["x"]);
            // Serialising with the flag set and parsing that back gives the same text as a plain
            // serialisation.
            Assert.Equal(Json.Serialize(root), Json.Serialize(Json.Deserialize(Json.Serialize(root, true))));
            // Malformed JSON returns null instead of throwing.
            Assert.Null(Json.Deserialize("{\"a\": }"));
        }

        [Fact]
        public void LzfRestoresWhatItPacked()
        {
            var data = Encoding.UTF8.GetBytes(string.Concat(Enumerable.Repeat("config block ", 50)) + "tail");
            var packed = LzfUtils.Compress(new ByteView(data), 4, null);
            // The packed bytes start 4 bytes into the buffer, leaving room in front.
            Assert.Equal(4, packed.Offset);
            // The repeated text packs down to less than a quarter of its size.
            Assert.True(packed.Count < data.Length / 4);

            var unpacked = new ByteReader(packed.Data, packed.Offset, packed.Count).Decompress();
            Assert.Equal(data, unpacked.MakeData());
            var cut = new ByteReader(packed.Data, packed.Offset, packed.Count - 3).Decompress();
            // A stream cut short unpacks to a Count of -1 instead of throwing.
            Assert.Equal(-1, cut.Count);
        }

        [Fact]
        public void CryptDecryptsWithTheSameKeyAndIvOnly()
        {
            var key = Enumerable.Range(0, 16).Select(i => (byte)i).ToArray();
            var iv = Enumerable.Range(16, 16).Select(i => (byte)i).ToArray();
            var writer = new ByteWriter();
            writer.WriteString("credentials");
            var sealedData = Crypt.Encrypt(key, iv, writer);
            // The short written string comes out as a single 16-byte block.
            Assert.Equal(16, sealedData.Length);
            using (var reader = Crypt.Decrypt(key, iv, new ByteView(sealedData)))
                Assert.Equal("credentials", reader.ReadString());
            // Decrypting with a different key throws.
            Assert.ThrowsAny<System.Security.Cryptography.CryptographicException>(
                () => Crypt.Decrypt(iv, iv, new ByteView(sealedData)));
        }

        [Fact]
        public void Crc32MatchesTheStandardCheckValue()
        {
            // 0xCBF43926 is the standard CRC-32 check value for the ASCII digits 1 to 9.
            Assert.Equal(0xCBF43926u, Hashing.Crc32(Encoding.ASCII.GetBytes("123456789")));
        }
    }
}
