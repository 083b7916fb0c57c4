/*
 * Read-only window over a byte array, made from an array, an explicit offset and count, or a copy
 * of another IByteView's three values; PrepareRead returns one.
 */
namespace Common.Nexus
{
    public struct ByteView : IByteView
    {
        private readonly byte[] _data;
        private readonly int _offset;
        private readonly int _count;

        public ByteView(byte[] data)
        {
            _data = data;
            _offset = 0;
            _count = data.Length;
        }
        public ByteView(byte[] data, int offset, int count)
        {
            _data = data;
            _offset = offset;
            _count = count;
        }
        public ByteView(IByteView source)
        {
            _data = source.Data;
            _offset = source.Offset;
            _count = source.Count;
        }

        public byte[] Data { get { return _data; } }
        public int Offset { get { return _offset; } }
        public int Count { get { return _count; } }


        public override string ToString()
        {
            // Doubled braces print literal braces around the count and the bytes formatted by
            // Output.Bytes.
            return string.Format("{{{0}, {1}}}", _count, Output.Bytes(_data, _offset, _count));
        }
    }
}
