/*
 * Struct of integer loot limits. ToString prints only the first four fields, leaving out MaxVictim
 * and MulVictim.
 */
namespace BelriNex.Model.Config {
    public struct LootCap {
        public int StoragePercent;
        public int Limit;
        public int RichAttacker;
        public int RichDefender;
        public int MaxVictim;
        public int MulVictim;

        public override string ToString() {
            return string.Format("{{StoragePercent: {0}, Limit: {1}, RichAttacker: {2}, RichDefender: {3}}}", StoragePercent, Limit, RichAttacker, RichDefender);
        }
    }
}
