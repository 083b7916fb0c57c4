using System.Collections;
using System.Collections.Generic;
using Common.Nexus;

namespace Common.Objects
{
    /// <summary>
    /// The modified blocks of one object. Enumerating writes each modified block through the
    /// serialization, yields (block, bytes) for those that have data, and clears the flags.
    /// </summary>
    public class ModifiedBlocks<T> : ModifiedBlocksBase, IEnumerable<KeyValuePair<int, byte[]>>
    {
        private readonly T _owner;

        public ModifiedBlocks(T owner, IBlockSerialization<T> serialization)
        {
            _owner = owner;
            Serialization = serialization;
        }

        public IBlockSerialization<T> Serialization { get; private set; }

        public IEnumerator<KeyValuePair<int, byte[]>> GetEnumerator()
        {
            var blocks = new List<int>();
            for (var i = 0; i != MaxBlocks; ++i)
            {
                if (Flags[i])
                    blocks.Add(i);
                Flags[i] = false;
            }
            var writer = new ByteWriter();
            foreach (var block in blocks)
            {
                writer.Reset();
                if (Serialization.WriteBlock(_owner, block, writer))
                    yield return new KeyValuePair<int, byte[]>(block, writer.MakeData());
            }
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
