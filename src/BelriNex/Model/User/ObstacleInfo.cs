/*
 * Value-type record of an obstacle's description id, index and reward. Equality, the hash code and
 * the `==`/`!=` operators all compare the three fields together.
 */
using System;
using Common.Nexus;

namespace BelriNex.Model.User
{
    [Dto]
    public struct ObstacleInfo : IEquatable<ObstacleInfo>
    {
        public int Description;
        public int Index;
        public int Reward;

        public bool Equals(ObstacleInfo other)
        {
            return Description == other.Description && Index == other.Index && Reward == other.Reward;
        }

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj))
            {
                return false;
            }
            return obj is ObstacleInfo && Equals((ObstacleInfo) obj);
        }

        /// <summary>
        /// Combines the fields with multiplier 397. `unchecked` lets the product wrap on overflow
        /// instead of throwing in a checked build.
        /// </summary>
        public override int GetHashCode()
        {
            unchecked
            {
                int hashCode = Description;
                hashCode = (hashCode*397) ^ Index;
                hashCode = (hashCode*397) ^ Reward;
                return hashCode;
            }
        }

        public static bool operator ==(ObstacleInfo left, ObstacleInfo right)
        {
            return left.Equals(right);
        }

        public static bool operator !=(ObstacleInfo left, ObstacleInfo right)
        {
            return !left.Equals(right);
        }

        public override string ToString()
        {
            return string.Format("{{Description: {0}, Index: {1}, Reward: {2}}}", Description, Index, Reward);
        }
    }
}
