using System.Security.Cryptography;

namespace Common.Nexus
{
    /// <summary>
    /// AES-128-CBC with PKCS7 padding, for the session's credentials (16-byte key and iv).
    /// </summary>
    public static class Crypt
    {
        public static byte[] Encrypt(byte[] key, byte[] iv, IByteView data)
        {
            using (var aes = Aes.Create())
            {
                aes.Key = key;
                return aes.EncryptCbc(new System.ReadOnlySpan<byte>(data.Data, data.Offset, data.Count), iv);
            }
        }

        /// <summary>
        /// Decrypts the whole view into a reader of its own; a wrong key throws
        /// CryptographicException.
        /// </summary>
        public static ByteReader Decrypt(byte[] key, byte[] iv, IByteView data)
        {
            using (var aes = Aes.Create())
            {
                aes.Key = key;
                return ThisThread.Reader(aes.DecryptCbc(new System.ReadOnlySpan<byte>(data.Data, data.Offset, data.Count), iv));
            }
        }
    }
}
