/*
 * Deterministic random source for IRandom. The state array is filled from the seed once and
 * regenerated in blocks of N words, and each word is tempered on the way out.
 */
using Common.Nexus;

namespace BelriNex.Model.User
{
    /// <summary>
    /// The MT19937 generator: a seed gives the same sequence everywhere, so client and server
    /// spawn the same obstacles.
    /// </summary>
    public class MersenneTwister : IRandom
    {
        private const int N = 624;
        private const int M = 397;
        private readonly uint[] _mt = new uint[N];
        private int _index;

        public MersenneTwister(uint seed)
        {
            _mt[0] = seed;
            for (var i = 1; i < N; i++)
                _mt[i] = 1812433253u * (_mt[i - 1] ^ (_mt[i - 1] >> 30)) + (uint) i;
            // Setting the index to N makes the first NextUInt call regenerate the whole state
            // before reading.
            _index = N;
        }

        public uint NextUInt()
        {
            if (_index >= N)
            {
                for (var i = 0; i < N; i++)
                {
                    // Combines the top bit of one word with the low 31 bits of the next. The
                    // modulo wraps the last word back to the first.
                    var y = (_mt[i] & 0x80000000u) | (_mt[(i + 1) % N] & 0x7fffffffu);
                    _mt[i] = _mt[(i + M) % N] ^ (y >> 1) ^ ((y & 1) != 0 ? 0x9908b0dfu : 0);
                }
                _index = 0;
            }
            var x = _mt[_index++];
            x ^= x >> 11;
            x ^= (x << 7) & 0x9d2c5680u;
            x ^= (x << 15) & 0xefc60000u;
            x ^= x >> 18;
            return x;
        }

        public int Next()
        {
            // Drops the lowest bit so the result is never negative.
            return (int) (NextUInt() >> 1);
        }

        public int Next(int max)
        {
            // A max of zero or less gives 0 without drawing, so the sequence does not advance.
            return max <= 0 ? 0 : (int) (NextUInt() % (uint) max);
        }

        public int Next(int min, int max)
        {
            // For example, min 5 and max 8 give 5 plus a draw below 3, so 5 to 7. An empty or
            // reversed range returns min.
            return min >= max ? min : min + Next(max - min);
        }
    }
}
