namespace Common.Objects
{
    public class ModifiedBlocksBase : IModifiedBlocks
    {
        /// <summary>
        /// Blocks are numbered 0..255, as a block number is one byte on the wire.
        /// </summary>
        public const int MaxBlocks = 256;

        protected readonly bool[] Flags = new bool[MaxBlocks];

        public void Set(int block)
        {
            Flags[block] = true;
        }

        public void Reset(bool modified)
        {
            for (var i = 0; i != MaxBlocks; ++i)
                Flags[i] = modified;
        }
    }
}
