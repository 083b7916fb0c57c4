/*
 * Base for one loadable config item: keeps the item's compressed binary form in DataSource with a
 * CRC32 of it in DataHash, and fills the item through an injected serializer. UpdateDataSource
 * goes from the in-memory item to bytes, InitFromBinary from bytes to the item, and both refresh
 * the hash the same way.
 */
using System.IO;
using Common.Nexus;

namespace BelriNex.Model.Config
{
    public abstract class ConfigItem
    {
        public readonly ConfigItemId Id;
        protected readonly ILogger Log;
        public readonly uint Sign;

        private readonly IConfigSerialization _serialization;

        protected ConfigItem(LogMaker.Factory logFactory, ConfigItemId id, uint sign, IConfigSerialization serialization)
        {
            Log = LogMaker.GetCurrentClassLogger(logFactory);
            Id = id; Sign = sign;
            _serialization = serialization;

            // Starts with an empty DataSource and its hash, so both properties are set before any
            // load.
            DataSource = new byte[0];
            DataHash = Hashing.Crc32(DataSource);
        }

        public int Index
        {
            get { return (int) Id; }
        }

        public byte[] DataSource { get; private set; }
        public uint DataHash { get; private set; }

        public void UpdateDataSource()
        {
            var writer = ThisThread.BigWriter();
            _serialization.Write(writer, this);
            var compressed = LzfUtils.Compress(writer, 4, null);
            // Sign is stamped into the first four bytes of the compressed buffer, and the span
            // copied runs from 0 to Count + Offset, so that prefix stays in DataSource.
            ByteWriter.WriteUInt32(compressed.Data, 0, Sign);
            DataSource = ByteViewInterfaceUtils.MakeData(compressed.Data, 0, compressed.Count + compressed.Offset);
            DataHash = Hashing.Crc32(DataSource);
        }

        public bool InitFromBinary(ByteReader reader)
        {
            // Fewer than four bytes left is treated as sign 0 instead of reading past the end.
            var sign = reader.Left < 4 ? 0 : reader.ReadUInt32();
            if (sign != Sign)
                return false;
            // Steps back over the sign just read, so DataSource begins with it as
            // UpdateDataSource's output does.
            DataSource = reader.MakeData(-4);
            DataHash = Hashing.Crc32(DataSource);
            var data = reader.Decompress();
            if (data.Count == -1)
            {
                Log.Error(string.Format("Decompress config failure: {0}, {1}", Id, reader));
                throw new System.Exception(string.Format("Decompress config failure: {0}, {1}", Id, reader));
            }
            using (var readerDecompressed = ThisThread.Reader(data))
            {
                _serialization.Read(readerDecompressed, this);
            }
            return true;
        }

        public static string PathToConfig(string home, string subpath)
        {
            return Path.Combine(Path.Combine(home, "config"), subpath);
        }
    }
}
