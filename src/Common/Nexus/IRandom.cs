namespace Common.Nexus
{
    /// <summary>
    /// A source of random ints; max bounds are exclusive, as in System.Random.
    /// </summary>
    public interface IRandom
    {
        int Next();
        int Next(int max);
        int Next(int min, int max);
    }
}
