/*
 * Pairs a kind number with an ObjectId and compares both, so equal ids of different kinds stay
 * distinct as keys; ToString gives kind/id.
 */
using System;

namespace Common.Nexus
{
    /// <summary>
    /// An ObjectId with the kind of object it names (see ObjectKindUtils).
    /// </summary>
    public struct FullObjectId : IEquatable<FullObjectId>
    {
        public readonly int Kind;
        public readonly ObjectId Id;

        public FullObjectId(int kind, ObjectId id)
        {
            Kind = kind;
            Id = id;
        }

        public bool Equals(FullObjectId other)
        {
            return Kind == other.Kind && Id == other.Id;
        }

        public override bool Equals(object obj)
        {
            return obj is FullObjectId && Equals((FullObjectId)obj);
        }

        public override int GetHashCode()
        {
            // Multiplying Kind by 397 before the xor spreads it apart from the id's hash, and
            // unchecked lets the product wrap.
            return unchecked(Kind * 397 ^ Id.GetHashCode());
        }

        public override string ToString()
        {
            return Kind + "/" + Id;
        }
    }
}
