/*
 * Tests block-based object serialization on a small Item type. ItemSerialization registers a
 * handler for the Name block and a common handler for numbered extra blocks, and it marks the item
 * completed after a full read. The tests cover a whole-object round trip, tracking which blocks
 * changed, and reading a single block written at an older version.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Common.Nexus;
using Common.Objects;
using Xunit;

namespace Game.Tests.Objects
{
    public class BlockSerializationTests
    {
        private enum Block { Name = 1, Extra = 2 }

        private class Item
        {
            public string Name;
            public Dictionary<int, int> Extras = new Dictionary<int, int>();
            public int ReadVersion;
            public bool Completed;
        }

        private class ItemSerialization : BlockSerialization<Item, Block>
        {
            /// <summary>
            /// onlyLatest makes reading refuse blocks written at an older version, as the last test
            /// shows.
            /// </summary>
            public ItemSerialization(int version, bool onlyLatest) : base(LogMaker.Console, 0x1234, version, onlyLatest)
            {
                BlockHandler(Block.Name, (item, block, w) => { w.WriteString(item.Name); return true; },
                    (item, block, version, r) => { item.Name = r.ReadString(); item.ReadVersion = version; });
                // Covers every block number that has no handler of its own. Returning false on
                // write skips blocks for which the item holds no extra.
                CommonHandler((item, block, w) =>
                    {
                        if (!item.Extras.ContainsKey(block)) return false;
                        w.Write7BitEncodedInt(item.Extras[block]);
                        return true;
                    },
                    (item, block, version, r) => { if (r.Left > 0) item.Extras[block] = r.Read7BitEncodedInt(); });
            }

            public override void CompleteRead(Item value)
            {
                value.Completed = true;
            }
        }

        [Fact]
        public void WholeObjectRoundTripsWithCommonBlocks()
        {
            var serialization = new ItemSerialization(3, true);
            var item = new Item { Name = "city" };
            item.Extras[40] = 7;
            var writer = new ByteWriter();
            BlockSerializationUtils.WriteAll(serialization, item, writer);

            var copy = new Item();
            BlockSerializationUtils.ReadAll(serialization, copy, new ByteReader(writer.MakeData()));
            Assert.Equal("city", copy.Name);
            Assert.Equal(7, copy.Extras[40]);
            // ReadVersion records the version the Name block was read at.
            Assert.Equal(3, copy.ReadVersion);
            Assert.True(copy.Completed);
            // Four zero bytes are not a valid stream and throw InvalidDataException.
            Assert.Throws<InvalidDataException>(() =>
                BlockSerializationUtils.ReadAll(serialization, new Item(), new ByteReader(new byte[4])));
        }

        [Fact]
        public void ModifiedBlocksYieldOnlyChangedBlocksOnce()
        {
            var item = new Item { Name = "a" };
            var modified = new ModifiedBlocks<Item>(item, new ItemSerialization(3, true));
            modified.Set(Block.Name);
            // Block 40 is marked, but the item has no extra 40, so its writer returns false and
            // nothing is yielded for it.
            modified.Set(40);
            var blocks = modified.ToList();
            Assert.Equal(new[] { (int)Block.Name }, blocks.Select(b => b.Key));
            // Enumerating cleared the marks, so a second pass yields nothing.
            Assert.Empty(modified);

            modified.Reset(true);
            // After Reset(true), one block is yielded again.
            Assert.Single(modified);
        }

        [Fact]
        public void OldBlocksAreReadWithTheirVersionUnlessOnlyLatest()
        {
            var item = new Item { Name = "old" };
            var writer = new ByteWriter();
            // The block is written at version 2.
            new ItemSerialization(2, false).WriteBlock(item, (int)Block.Name, writer);

            var copy = new Item();
            new ItemSerialization(3, false).ReadBlock(copy, (int)Block.Name, new ByteReader(writer.MakeData()));
            Assert.Equal(2, copy.ReadVersion);
            // With onlyLatest set, the same version-2 block is refused.
            Assert.Throws<InvalidDataException>(() =>
                new ItemSerialization(3, true).ReadBlock(new Item(), (int)Block.Name, new ByteReader(writer.MakeData())));
        }
    }
}
