/*
 * Value type holding one league member's id, rating and two victory counters; League stores it
 * keyed by Id.
 */
using Common.Nexus;

namespace BelriNex.Model {
    public struct LeagueMember {
        public ObjectId Id;
        public int Rating;
        public int AttackVictories;
        public int DefenceVictories;

        public LeagueMember(ObjectId id, int rating, int attackVictories, int defenceVictories) {
            Id = id;
            Rating = rating;
            AttackVictories = attackVictories;
            DefenceVictories = defenceVictories;
        }

        /// <summary>
        /// Reads the AttackVictories field and has no storage of its own.
        /// </summary>
        public int ClanTopOldPlace => AttackVictories;

        public override string ToString() {
            return string.Format("{{Id: {0}, Rating: {1}, AttackVictories: {2}, DefenceVictories: {3}}}", Id, Rating,
                AttackVictories, DefenceVictories);
        }
    }
}
