using System;

namespace Common.Nexus
{
    /// <summary>
    /// Hands out the binary reader and writer of a type.
    /// </summary>
    public interface IIoProvider
    {
        Action<ByteReader, TValue> GetReadUpdate<TValue>();
        Action<ByteWriter, TValue> GetWrite<TValue>();
    }

    /// <summary>
    /// Like IIoProvider, for the versioned encodings of stored types.
    /// </summary>
    public interface IVersionedIoProvider
    {
        Func<ByteReader, TValue> GetReadVersioned<TValue>();
        Action<ByteReader, TValue> GetReadUpdateVersioned<TValue>();
        Action<ByteWriter, TValue> GetWriteVersioned<TValue>();
    }

    public interface IBugReporter
    {
        void Report(string message);
    }
}
