using System;
using Common.Nexus;

namespace BelriNex.Model.User
{
    /// <summary>
    /// Block handler pair for a part of an owner that has a versioned encoding and is read in
    /// place, such as the PvE map or the quests of a user.
    /// </summary>
    public class VersionedIo<TOwner, TValue>
    {
        private readonly Func<TOwner, TValue> _get;
        private readonly Action<ByteWriter, TValue> _write;
        private readonly Action<ByteReader, TValue> _read;

        public VersionedIo(IVersionedIoProvider ioProvider, Func<TOwner, TValue> get, bool mangled)
        {
            _get = get;
            _write = ioProvider.GetWriteVersioned<TValue>();
            _read = ioProvider.GetReadUpdateVersioned<TValue>();
        }

        public bool Write(TOwner owner, int block, ByteWriter writer)
        {
            _write(writer, _get(owner));
            return true;
        }

        public void Read(TOwner owner, int block, int version, ByteReader reader)
        {
            _read(reader, _get(owner));
        }
    }
}
