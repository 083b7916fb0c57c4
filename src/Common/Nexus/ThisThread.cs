using System;
using System.Collections.Generic;

namespace Common.Nexus
{
    /// <summary>
    /// Per-thread reusable buffers. Writer() and BigWriter() hand back the thread's own writer,
    /// emptied, so its data is valid only until the next call on the thread. Readers are pooled:
    /// disposing one returns it here.
    /// </summary>
    public static class ThisThread
    {
        [ThreadStatic] private static ByteWriter _writer;
        [ThreadStatic] private static ByteWriter _bigWriter;
        [ThreadStatic] private static Stack<ByteReader> _readers;

        public static ByteWriter Writer()
        {
            if (_writer == null)
                _writer = new ByteWriter(1024);
            return _writer.Reset();
        }

        public static ByteWriter BigWriter()
        {
            if (_bigWriter == null)
                _bigWriter = new ByteWriter(1 << 16);
            return _bigWriter.Reset();
        }

        public static ByteReader Reader()
        {
            return _readers != null && _readers.Count > 0 ? _readers.Pop() : new ByteReader();
        }

        public static ByteReader Reader(byte[] data)
        {
            return Reader().Rebind(data);
        }

        public static ByteReader Reader(IByteView view)
        {
            return Reader().Rebind(view);
        }

        public static void Return(ByteReader reader)
        {
            if (_readers == null)
                _readers = new Stack<ByteReader>();
            _readers.Push(reader);
        }
    }
}
