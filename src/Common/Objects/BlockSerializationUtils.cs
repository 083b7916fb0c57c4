/*
 * Writes an object as a signature followed by size-prefixed blocks. On reading, each block's bytes
 * go to ReadBlock through a sub-reader and are then skipped, with the signature checked first and
 * CompleteRead called last.
 */
using System.IO;
using Common.Nexus;

namespace Common.Objects
{
    /// <summary>
    /// The whole object: Int32 signature, then [u8 block][Int32 size][block] for every block that
    /// has data.
    /// </summary>
    public static class BlockSerializationUtils
    {
        public static void WriteAll<T>(IBlockSerialization<T> serialization, T value, ByteWriter writer)
        {
            writer.WriteInt32(serialization.Signature);
            for (var block = 0; block != ModifiedBlocksBase.MaxBlocks; ++block)
            {
                var start = writer.Position;
                writer.WriteUInt8(block);
                // A zero placeholder for the size, patched once the block's length is known.
                writer.WriteInt32(0);
                if (!serialization.WriteBlock(value, block, writer))
                {
                    // A block with nothing to write leaves no bytes behind.
                    writer.Rewind(start);
                    continue;
                }
                // The size excludes the five header bytes: a block ending 25 bytes after start has
                // size 20.
                ByteWriter.WriteInt32(writer.Data, start + 1, writer.Position - start - 5);
            }
        }

        public static void ReadAll<T>(IBlockSerialization<T> serialization, T value, ByteReader reader)
        {
            var signature = reader.ReadInt32();
            if (signature != serialization.Signature)
                throw new InvalidDataException(string.Format("Wrong signature {0:x8}, expected {1:x8}", signature, serialization.Signature));
            var blockReader = new ByteReader();
            while (reader.Left > 0)
            {
                var block = reader.ReadUInt8();
                var size = reader.ReadInt32();
                serialization.ReadBlock(value, block, reader.InitSubReader(blockReader, size));
                // Skip moves the outer reader past the block's bytes to the next header.
                reader.Skip(size);
            }
            // Runs once, after every block has been read.
            serialization.CompleteRead(value);
        }
    }
}
