using System;

namespace Common.Objects
{
    /// <summary>
    /// Marks which numbered blocks of an object changed and must be saved or sent again.
    /// </summary>
    public interface IModifiedBlocks
    {
        void Set(int block);

        /// <summary>
        /// Sets every block's flag to modified: true marks all blocks, false clears them.
        /// </summary>
        void Reset(bool modified);
    }

    public static class ModifiedBlocksUtils
    {
        public static void Set<TBlock>(this IModifiedBlocks modified, TBlock block)
            where TBlock : struct, Enum
        {
            modified.Set(Convert.ToInt32(block));
        }
    }
}
