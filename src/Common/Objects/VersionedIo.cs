/*
 * Wraps the provider's versioned writer and in-place updater for the value _get selects from T, so
 * a block handler can write or refresh it.
 */
using System;
using Common.Nexus;

namespace Common.Objects
{
    /// <summary>
    /// Block handlers for a value that the provider writes and updates in place.
    /// </summary>
    public class VersionedIo<T, TValue>
    {
        private readonly Func<T, TValue> _get;
        private readonly bool _hidden;
        private readonly Action<ByteWriter, TValue> _write;
        private readonly Action<ByteReader, TValue> _read;

        public VersionedIo(IVersionedIoProvider ioProvider, Func<T, TValue> get, bool hidden)
        {
            _get = get;
            _hidden = hidden;
            _write = ioProvider.GetWriteVersioned<TValue>();
            _read = ioProvider.GetReadUpdateVersioned<TValue>();
        }

        public bool Write(T value, int block, ByteWriter writer)
        {
            // A hidden value writes nothing and returns false.
            if (_hidden)
                return false;
            _write(writer, _get(value));
            return true;
        }

        public void Read(T value, int block, int version, ByteReader reader)
        {
            // Reads into the object _get returns instead of replacing it.
            _read(reader, _get(value));
        }
    }
}
