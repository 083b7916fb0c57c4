using System;

namespace Common.Nexus
{
    /// <summary>
    /// Object id: a kind-like high part and a 64-bit low part. Plain ids (users, clans) have
    /// Hi 0, so new ObjectId(v).Value == v. Zero is None (Empty); a negative low part is
    /// Invalid (Bad, or a temporary id such as a negated creation time).
    /// </summary>
    public struct ObjectId : IEquatable<ObjectId>, IComparable<ObjectId>
    {
        public static readonly ObjectId None = new ObjectId();
        public static readonly ObjectId Bad = new ObjectId(-1L);

        private const long FakeMask = 0x2545F4914F6CDD1D;

        private readonly int _hi;
        private readonly long _lo;

        public ObjectId(long value)
        {
            _hi = 0;
            _lo = value;
        }

        public ObjectId(int hi, long lo)
        {
            _hi = hi;
            _lo = lo;
        }

        public int Hi { get { return _hi; } }
        public long Lo { get { return _lo; } }
        public long Value { get { return _lo; } }

        public bool Empty { get { return _hi == 0 && _lo == 0; } }
        public bool Invalid { get { return _lo < 0; } }
        public bool Valid { get { return !Empty && !Invalid; } }

        /// <summary>
        /// A stand-in id that hides this one but stays valid and distinct per id.
        /// </summary>
        public ObjectId Fake()
        {
            return new ObjectId(_hi, _lo ^ FakeMask);
        }

        public bool Equals(ObjectId other)
        {
            return _hi == other._hi && _lo == other._lo;
        }

        public override bool Equals(object obj)
        {
            return obj is ObjectId && Equals((ObjectId)obj);
        }

        public override int GetHashCode()
        {
            return unchecked((_hi * 397) ^ _lo.GetHashCode());
        }

        public int CompareTo(ObjectId other)
        {
            return _hi != other._hi ? _hi.CompareTo(other._hi) : _lo.CompareTo(other._lo);
        }

        public static bool operator ==(ObjectId lhs, ObjectId rhs)
        {
            return lhs.Equals(rhs);
        }

        public static bool operator !=(ObjectId lhs, ObjectId rhs)
        {
            return !lhs.Equals(rhs);
        }

        /// <summary>
        /// "lo" for plain ids, "hi:lo" otherwise; ObjectIdUtils.ParseObjectId reads both.
        /// </summary>
        public override string ToString()
        {
            return _hi == 0 ? _lo.ToString() : _hi + ":" + _lo;
        }
    }
}
