namespace Common.Nexus
{
    public static class RandomUtils
    {
        /// <summary>
        /// 0 to max - 1.
        /// </summary>
        public static int Next(IRandom random, int max)
        {
            return random.Next(max);
        }

        /// <summary>
        /// min to max, both included.
        /// </summary>
        public static int Next(IRandom random, int min, int max)
        {
            return random.Next(min, max + 1);
        }

        /// <summary>
        /// min to max, both included, built from two 31-bit draws.
        /// </summary>
        public static long Next(IRandom random, long min, long max)
        {
            var range = (ulong)(max - min) + 1;
            var r = ((ulong)(uint)random.Next() << 31) | (uint)random.Next();
            return range == 0 ? min + (long)r : min + (long)(r % range);
        }
    }
}
