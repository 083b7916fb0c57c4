using Common.Nexus;

namespace BelriNex.Model.User
{
    /// <summary>
    /// Passes draws to another generator and counts them, so a saved state can be compared by
    /// seed and step.
    /// </summary>
    public class RandomProxy : IRandom
    {
        private readonly IRandom _random;

        public RandomProxy(IRandom random)
        {
            _random = random;
        }

        public int Step { get; private set; }

        public int Next()
        {
            ++Step;
            return _random.Next();
        }

        public int Next(int max)
        {
            ++Step;
            return _random.Next(max);
        }

        public int Next(int min, int max)
        {
            ++Step;
            return _random.Next(min, max);
        }
    }

    /// <summary>
    /// The shared generator for draws that nothing replays.
    /// </summary>
    public static class StaticRandom
    {
        public static readonly IRandom Instance = new SimpleRandom();
    }
}
