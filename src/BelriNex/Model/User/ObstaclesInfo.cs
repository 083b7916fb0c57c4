/*
 * Carries a snapshot of obstacle state: the obstacle list, each group's due time, and the
 * generator's seed and step, with value equality across all four fields.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Common.Nexus;

namespace BelriNex.Model.User
{
    [Dto]
    public struct ObstaclesInfo : IEquatable<ObstaclesInfo>
    {
        public IList<ObstacleInfo> List;
        public DateTime[] NextObstacle;
        public int RandomSeed;
        public int RandomStep;

        /// <summary>
        /// List and NextObstacle are compared element by element; SequenceEqual throws when either
        /// side's collection is null.
        /// </summary>
        public bool Equals(ObstaclesInfo other)
        {
            return 
                List.SequenceEqual(other.List) &&
                NextObstacle.SequenceEqual(other.NextObstacle) &&
                RandomSeed == other.RandomSeed &&
                RandomStep == other.RandomStep;
        }

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj)) return false;
            return obj is ObstaclesInfo && Equals((ObstaclesInfo) obj);
        }

        /// <summary>
        /// Combines the List and NextObstacle hashes with the factor 397; RandomSeed and RandomStep
        /// are not included.
        /// </summary>
        public override int GetHashCode()
        {
            return ((List != null ? List.GetHashCode() : 0) * 397) ^ (NextObstacle != null ? NextObstacle.GetHashCode() : 0);
        }

        public static bool operator ==(ObstaclesInfo left, ObstaclesInfo right)
        {
            return left.Equals(right);
        }

        public static bool operator !=(ObstaclesInfo left, ObstaclesInfo right)
        {
            return !left.Equals(right);
        }

        /// <summary>
        /// Shows the list's count rather than its items.
        /// </summary>
        public override string ToString()
        {
            return string.Format("{{List: {0}, NextObstacle: {1}, RandomSeed: {2}, RandomStep: {3}}}", 
                List.Count, Output.Enumerable(NextObstacle),
                RandomSeed, RandomStep);
        }
    }
}
