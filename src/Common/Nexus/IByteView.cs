namespace Common.Nexus
{
    /// <summary>
    /// A window [Offset, Offset + Count) of a byte array.
    /// </summary>
    public interface IByteView
    {
        byte[] Data { get; }
        int Offset { get; }
        int Count { get; }
    }
}
