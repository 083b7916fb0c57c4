using Common.Nexus;

namespace Common.Objects
{
    /// <summary>
    /// Stores an object as numbered blocks, each [varint version][data], so one part can be
    /// saved, hashed or sent alone.
    /// </summary>
    public interface IBlockSerialization<T>
    {
        int Signature { get; }
        int Version { get; }

        /// <summary>
        /// Writes the block; false when the object has nothing for it.
        /// </summary>
        bool WriteBlock(T value, int block, ByteWriter writer);

        /// <summary>
        /// Reads a block written by WriteBlock; an empty block is skipped.
        /// </summary>
        void ReadBlock(T value, int block, ByteReader reader);

        /// <summary>
        /// Runs once after the blocks of a load are read.
        /// </summary>
        void CompleteRead(T value);
    }
}
