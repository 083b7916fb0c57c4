/*
 * Gives each thread its own MD5 and SHA1 instance, created on first use, and computes CRC-32 from
 * a 256-entry table built once when the class loads.
 */
using System;
using System.Security.Cryptography;

namespace Common.Nexus
{
    public static class Hashing
    {
        private static readonly uint[] Crc32Table = MakeCrc32Table();

        [ThreadStatic] private static MD5 _md5;
        /// <summary>
        /// ThreadStatic fields start null on every thread, so each property creates that thread's
        /// instance on first access.
        /// </summary>
        [ThreadStatic] private static SHA1 _sha1;

        /// <summary>
        /// The thread's own instances, as hash algorithms are not thread-safe.
        /// </summary>
        public static MD5 Md5 { get { return _md5 ?? (_md5 = MD5.Create()); } }
        public static SHA1 Sha1 { get { return _sha1 ?? (_sha1 = SHA1.Create()); } }

        /// <summary>
        /// CRC-32 (IEEE 802.3, as in zip): "123456789" gives 0xCBF43926.
        /// </summary>
        public static uint Crc32(byte[] data)
        {
            return Crc32(data, 0, data.Length);
        }

        public static uint Crc32(byte[] data, int offset, int count)
        {
            // Starts all ones and is inverted at the end, as CRC-32 requires; each byte picks a
            // table entry from the low eight bits while the register shifts right eight.
            var crc = 0xFFFFFFFFu;
            for (var i = offset; i < offset + count; ++i)
                crc = Crc32Table[(crc ^ data[i]) & 0xFF] ^ (crc >> 8);
            return ~crc;
        }

        private static uint[] MakeCrc32Table()
        {
            var table = new uint[256];
            for (uint n = 0; n < 256; ++n)
            {
                var c = n;
                for (var k = 0; k < 8; ++k)
                    c = (c & 1) != 0 ? 0xEDB88320u ^ (c >> 1) : c >> 1;
                table[n] = c;
            }
            return table;
        }
    }
}
