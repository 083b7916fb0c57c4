using System;
using System.IO;
using Common.Nexus;

namespace Common.Objects
{
    /// <summary>
    /// Block serialization built from per-block handlers. A block is written as [varint Version]
    /// [data]; its read handler gets the version it was written with. With onlyLatest, blocks of
    /// another version are refused (data that must be current, as sent by the server).
    /// </summary>
    public class BlockSerialization<T, TBlock> : IBlockSerialization<T>
        where TBlock : struct, Enum
    {
        protected readonly ILogger Log;
        private readonly int _signature;
        private readonly int _version;
        private readonly bool _onlyLatest;
        private readonly Func<T, int, ByteWriter, bool>[] _write = new Func<T, int, ByteWriter, bool>[ModifiedBlocksBase.MaxBlocks];
        private readonly Action<T, int, int, ByteReader>[] _read = new Action<T, int, int, ByteReader>[ModifiedBlocksBase.MaxBlocks];
        private Func<T, int, ByteWriter, bool> _commonWrite;
        private Action<T, int, int, ByteReader> _commonRead;

        public BlockSerialization(LogMaker.Factory logFactory, int signature, int version, bool onlyLatest)
        {
            Log = (logFactory ?? LogMaker.Console).GetClassLogger(GetType());
            _signature = signature;
            _version = version;
            _onlyLatest = onlyLatest;
        }

        public int Signature { get { return _signature; } }
        public int Version { get { return _version; } }

        protected void BlockHandler(TBlock block, Func<T, int, ByteWriter, bool> write, Action<T, int, int, ByteReader> read)
        {
            var index = Convert.ToInt32(block);
            _write[index] = write;
            _read[index] = read;
        }

        /// <summary>
        /// One pair of handlers for every block from first to last.
        /// </summary>
        protected void BlockHandlers(TBlock first, TBlock last, Func<T, int, ByteWriter, bool> write, Action<T, int, int, ByteReader> read)
        {
            for (var i = Convert.ToInt32(first); i <= Convert.ToInt32(last); ++i)
            {
                _write[i] = write;
                _read[i] = read;
            }
        }

        /// <summary>
        /// The handlers run for every block after its own ones, if any; the read one gets what the
        /// block's own handler left.
        /// </summary>
        protected void CommonHandler(Func<T, int, ByteWriter, bool> write, Action<T, int, int, ByteReader> read)
        {
            _commonWrite = write;
            _commonRead = read;
        }

        /// <summary>
        /// A block holding one value in its versioned encoding; a hidden block is never written.
        /// </summary>
        protected void VersionedHandler<TValue>(TBlock block, IVersionedIoProvider ioProvider, Func<T, TValue> get, bool hidden)
        {
            var io = new VersionedIo<T, TValue>(ioProvider, get, hidden);
            BlockHandler(block, io.Write, io.Read);
        }

        public bool WriteBlock(T value, int block, ByteWriter writer)
        {
            var write = _write[block] ?? _commonWrite;
            if (write == null)
                return false;
            var start = writer.Position;
            writer.Write7BitEncodedInt(_version);
            if (write(value, block, writer))
            {
                if (_write[block] != null && _commonWrite != null)
                    _commonWrite(value, block, writer);
                return true;
            }
            writer.Rewind(start);
            return false;
        }

        public void ReadBlock(T value, int block, ByteReader reader)
        {
            if (reader.Left == 0)
                return;
            var read = _read[block] ?? _commonRead;
            if (read == null)
            {
                Log.Warn("No handler for block {0}", block);
                return;
            }
            var version = reader.Read7BitEncodedInt();
            if (version > _version || (_onlyLatest && version != _version))
                throw new InvalidDataException(string.Format("Block {0} has version {1}, expected {2}", block, version, _version));
            read(value, block, version, reader);
            if (_read[block] != null && _commonRead != null)
                _commonRead(value, block, version, reader);
        }

        public virtual void CompleteRead(T value)
        {
        }
    }
}
