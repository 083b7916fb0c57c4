namespace Common.Nexus
{
    /// <summary>
    /// Small seeded generator (a 32-bit xorshift): the same seed gives the same sequence on every
    /// platform, which battle replays rely on.
    /// </summary>
    public class SimpleRandom : IRandom
    {
        public static readonly SimpleRandom Instance = new SimpleRandom();

        private uint _state;

        public SimpleRandom()
            : this(Random.Seed)
        {
        }

        public SimpleRandom(int seed)
        {
            SetSeed(seed);
        }

        public void SetSeed(int seed)
        {
            _state = (uint)seed ^ 0x9E3779B9u;
            if (_state == 0)
                _state = 1;
        }

        public int Next()
        {
            var x = _state;
            x ^= x << 13;
            x ^= x >> 17;
            x ^= x << 5;
            _state = x;
            return (int)(x >> 1);
        }

        public int Next(int max)
        {
            return max <= 0 ? 0 : Next() % max;
        }

        public int Next(int min, int max)
        {
            return min >= max ? min : min + Next(max - min);
        }
    }
}
