using System.Security.Cryptography;

namespace Common.Nexus
{
    /// <summary>
    /// Process-wide, thread-safe randomness for things that need not replay (ids, looks, keys).
    /// </summary>
    public static class Random
    {
        public static int Seed { get { return System.Random.Shared.Next(); } }

        public static int Next()
        {
            return System.Random.Shared.Next();
        }

        public static int Next(int max)
        {
            return System.Random.Shared.Next(max);
        }

        public static int Next(int min, int max)
        {
            return System.Random.Shared.Next(min, max);
        }

        /// <summary>
        /// Bytes from the cryptographic generator, fit for keys.
        /// </summary>
        public static byte[] NextBytes(int count)
        {
            return RandomNumberGenerator.GetBytes(count);
        }
    }
}
